/*
 * Declares the game's event types, each a class deriving from ZGameEventBase with itself as the
 * type argument, so every event type gets its own typed base. Senders build an event with a static
 * Create and hand it to an event component's Send, as the dialogs do with
 * GetEventComp().Send(GameEvents.StartLogin.Create()). Events without fields are built by the
 * base's parameterless Create alone. Query events keep no result field: the handler answers by
 * invoking the delegate the sender stored, so any code that needs the answer must sit inside that
 * delegate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZJson;
using ZMatch3;

// The game's events. Events with data have a Create(...) taking their fields in order; events
// that ask for an answer carry the callback that the answering logic calls.
namespace GameEvents
{
	// Start, login and account
	public class GameStart : ZGameEventBase<GameStart> {}
	public class LoadingFinish : ZGameEventBase<LoadingFinish> {}
	public class GroupTableReloaded : ZGameEventBase<GroupTableReloaded> {}
	/// <summary>
	/// Sent by the login dialog's StartAuth once loading has finished; it carries no data.
	/// </summary>
	public class StartLogin : ZGameEventBase<StartLogin> {}
	public class LoginFinished : ZGameEventBase<LoginFinished> {}
	public class LoadLocalUserData : ZGameEventBase<LoadLocalUserData> {}
	public class UserDataLoaded : ZGameEventBase<UserDataLoaded> {}
	public class UserProfileChosen : ZGameEventBase<UserProfileChosen> {}
	public class ProcessConflict : ZGameEventBase<ProcessConflict> {}
	public class ShowUserConflict : ZGameEventBase<ShowUserConflict> {}
	public class SocialLogout : ZGameEventBase<SocialLogout> {}
	public class FacebookVerifiedFailed : ZGameEventBase<FacebookVerifiedFailed> {}
	public class NormalDayRefresh : ZGameEventBase<NormalDayRefresh> {}
	public class NormalDayNotRefreshWhenLogin : ZGameEventBase<NormalDayNotRefreshWhenLogin> {}
	public class GameAskForQuit : ZGameEventBase<GameAskForQuit> {}
	public class GameQuit : ZGameEventBase<GameQuit> {}

	public class GameVersionUpdate : ZGameEventBase<GameVersionUpdate>
	{
		public bool force;
		/// <summary>
		/// Each data-carrying Create in this namespace follows this pattern: get an instance from
		/// the base's parameterless Create, assign the fields from the arguments, and return it.
		/// Parameters follow the field declaration order except where a later comment says
		/// otherwise.
		/// </summary>
		public static GameVersionUpdate Create(bool force) { var e = Create(); e.force = force; return e; }
	}
	public class DebugSetValue : ZGameEventBase<DebugSetValue>
	{
		public string key, value;
		/// <summary>
		/// Both key and value are plain strings stored as given, so a numeric value stays text here
		/// and only a handler can convert it.
		/// </summary>
		public static DebugSetValue Create(string key, string value) { var e = Create(); e.key = key; e.value = value; return e; }
	}
	public class CheckUserOffline : ZGameEventBase<CheckUserOffline>
	{
		public Action<bool> callback;
		/// <summary>
		/// The answer reaches the sender only through callback, invoked by whichever logic handles
		/// the event; if no handler answers, the callback never runs.
		/// </summary>
		public static CheckUserOffline Create(Action<bool> callback) { var e = Create(); e.callback = callback; return e; }
	}
	public class GetLoginStatus : ZGameEventBase<GetLoginStatus>
	{
		public Action<ZLoginLogic.LoginState> callback;
		/// <summary>
		/// Same answer-through-callback shape, but the answer is a ZLoginLogic.LoginState rather
		/// than a bool.
		/// </summary>
		public static GetLoginStatus Create(Action<ZLoginLogic.LoginState> callback) { var e = Create(); e.callback = callback; return e; }
	}
	public class LoginEnsureToken : ZGameEventBase<LoginEnsureToken>
	{
		public Action<bool> callback;
		public static LoginEnsureToken Create(Action<bool> callback) { var e = Create(); e.callback = callback; return e; }
	}
	public class SocialRetriveLogin : ZGameEventBase<SocialRetriveLogin>
	{
		public Action<bool> callback;
		public static SocialRetriveLogin Create(Action<bool> callback) { var e = Create(); e.callback = callback; return e; }
	}
	public class SocialConfirmLogIn : ZGameEventBase<SocialConfirmLogIn>
	{
		public bool confirmed;
		public string source;
		/// <summary>
		/// Create sets both fields, so a declined confirmation still carries its source string.
		/// </summary>
		public static SocialConfirmLogIn Create(bool confirmed, string source) { var e = Create(); e.confirmed = confirmed; e.source = source; return e; }
	}
	public class ServerConfigUpdated : ZGameEventBase<ServerConfigUpdated>
	{
		public JSONObject config;
		/// <summary>
		/// The JSONObject is stored by reference, so changes the sender makes to it after Send are
		/// visible to any handler that reads it later.
		/// </summary>
		public static ServerConfigUpdated Create(JSONObject config) { var e = Create(); e.config = config; return e; }
	}
	public class ServerUserDataGot : ZGameEventBase<ServerUserDataGot>
	{
		public bool isSuccess;
		public JSONObject jsonFile;
		/// <summary>
		/// Create sets isSuccess and jsonFile independently, so a false isSuccess still carries
		/// whatever jsonFile the sender passed, null included.
		/// </summary>
		public static ServerUserDataGot Create(bool isSuccess, JSONObject jsonFile) { var e = Create(); e.isSuccess = isSuccess; e.jsonFile = jsonFile; return e; }
	}
	public class UserDataStableFromServer : ZGameEventBase<UserDataStableFromServer>
	{
		public bool stable;
		public static UserDataStableFromServer Create(bool stable) { var e = Create(); e.stable = stable; return e; }
	}

	// User data and resources
	public class UserCheckAndCostItem : ZGameEventBase<UserCheckAndCostItem>
	{
		public ZUserData.ItemType itemType;
		public int count;
		public Action<bool> callback;
		public string reason;
		/// <summary>
		/// Note the argument order: the callback comes third, before reason, matching the field
		/// order above.
		/// </summary>
		public static UserCheckAndCostItem Create(ZUserData.ItemType itemType, int count, Action<bool> callback, string reason)
		{
			var e = Create(); e.itemType = itemType; e.count = count; e.callback = callback; e.reason = reason; return e;
		}
	}
	/// <summary>Either by type (itemType set, with fromPos) or by item id (itemType null, no fromPos).</summary>
	public class UserAddItemWithAnim : ZGameEventBase<UserAddItemWithAnim>
	{
		/// <summary>
		/// The nullable itemType tells the two Create overloads apart. The chest of GetMoney sends
		/// Create(COIN, amount, "get_money", claim button position): itemType is COIN, itemId stays
		/// 0 and fromPos has a value.
		/// </summary>
		public ZUserData.ItemType? itemType;
		public int itemId;
		public int count;
		public string source;
		public Vector3? fromPos;
		public static UserAddItemWithAnim Create(ZUserData.ItemType itemType, int count, string source, Vector3 fromPos)
		{
			var e = Create(); e.itemType = itemType; e.count = count; e.source = source; e.fromPos = fromPos; return e;
		}
		/// <summary>
		/// This overload leaves itemType and fromPos null, so a handler must test itemType.HasValue
		/// before using either field; count and source are set the same way in both overloads.
		/// </summary>
		public static UserAddItemWithAnim Create(int itemId, int count, string source)
		{
			var e = Create(); e.itemId = itemId; e.count = count; e.source = source; return e;
		}
	}
	public class UserResSyncAnim : ZGameEventBase<UserResSyncAnim>
	{
		public ZUserData.ItemType itemType;
		public Type animType;
		public bool force;
		/// <summary>
		/// TAnim carries no constraint, so any type compiles here; only typeof(TAnim) is kept, as a
		/// Type in animType, and no TAnim instance is created.
		/// </summary>
		public static UserResSyncAnim Create<TAnim>(ZUserData.ItemType itemType, bool force)
		{
			var e = Create(); e.itemType = itemType; e.animType = typeof(TAnim); e.force = force; return e;
		}
	}
	public class FlyUserResourceAnim : ZGameEventBase<FlyUserResourceAnim>
	{
		public int itemId;
		public Vector3 fromPos;
		public int count;
		public Action onFinish;
		public bool isReverse;
		/// <summary>
		/// Create does not set curveType, so it keeps Curve unless the sender assigns another
		/// FlyCurveType on the returned event before sending it.
		/// </summary>
		public FlyCurveType curveType = FlyCurveType.Curve;
		/// <summary>
		/// isReverse is the last parameter and has no default, so every caller must choose the
		/// direction explicitly.
		/// </summary>
		public static FlyUserResourceAnim Create(int itemId, Vector3 fromPos, int count, Action onFinish, bool isReverse)
		{
			var e = Create(); e.itemId = itemId; e.fromPos = fromPos; e.count = count; e.onFinish = onFinish; e.isReverse = isReverse; return e;
		}
	}

	// Prompts, sound and screen
	public class PromptShowTip : ZGameEventBase<PromptShowTip>
	{
		public string text;
		public static PromptShowTip Create(string text) { var e = Create(); e.text = text; return e; }
	}
	/// <summary>Queues a prompt text on ZCommonPromptLayer; callback runs once that text has shown.</summary>
	public class PromptShowText : ZGameEventBase<PromptShowText>
	{
		public string text;
		public ZCommonPromptLayer.PromptUnit.Callback callback;
		public static PromptShowText Create(string text, ZCommonPromptLayer.PromptUnit.Callback callback) { var e = Create(); e.text = text; e.callback = callback; return e; }
	}
	public class PromptShowImage : ZGameEventBase<PromptShowImage>
	{
		public string text;
		public ZCommonPromptLayer.PromptUnit.Callback callback;
		public static PromptShowImage Create(string text, ZCommonPromptLayer.PromptUnit.Callback callback) { var e = Create(); e.text = text; e.callback = callback; return e; }
	}
	public class CloseTip : ZGameEventBase<CloseTip> {}
	public class PlaySound : ZGameEventBase<PlaySound>
	{
		public string soundName;
		public float volume;
		public Action onFinish;
		public bool loop;
		/// <summary>
		/// The defaults make Create("name") equal to Create("name", 1f, null, false): full volume,
		/// no finish callback, played once.
		/// </summary>
		public static PlaySound Create(string soundName, float volume = 1f, Action onFinish = null, bool loop = false)
		{
			var e = Create(); e.soundName = soundName; e.volume = volume; e.onFinish = onFinish; e.loop = loop; return e;
		}
	}
	public class ScreenFade : ZGameEventBase<ScreenFade>
	{
		public bool fadeIn;
		public Action callBack;
		/// <summary>
		/// fadeIn picks the fade direction; callBack (note its capital B, shared with LoadingFade)
		/// lets the sender continue after the fade.
		/// </summary>
		public static ScreenFade Create(bool fadeIn, Action callBack) { var e = Create(); e.fadeIn = fadeIn; e.callBack = callBack; return e; }
	}
	public class LoadingFade : ZGameEventBase<LoadingFade>
	{
		public bool fadeIn;
		public Action callBack;
		public static LoadingFade Create(bool fadeIn, Action callBack) { var e = Create(); e.fadeIn = fadeIn; e.callBack = callBack; return e; }
	}

	// Home and rooms
	public class GameToHome : ZGameEventBase<GameToHome> {}
	public class ShowSettingDialog : ZGameEventBase<ShowSettingDialog> {}
	public class ShowEnergyDialog : ZGameEventBase<ShowEnergyDialog> {}
	public class ClearCurrentRoomData : ZGameEventBase<ClearCurrentRoomData> {}
	public class GoBackToMySweetHome : ZGameEventBase<GoBackToMySweetHome> {}
	public class HideAllRoomUis : ZGameEventBase<HideAllRoomUis> {}
	public class UpdateAllRoomUis : ZGameEventBase<UpdateAllRoomUis> {}
	public class MainDecorationSelectOpened : ZGameEventBase<MainDecorationSelectOpened> {}
	public class ObtainFurniture : ZGameEventBase<ObtainFurniture> {}
	public class ZGH_EnterPhotoMode : ZGameEventBase<ZGH_EnterPhotoMode> {}
	public class ZGH_ExitPhotoMode : ZGameEventBase<ZGH_ExitPhotoMode> {}
	public class ZGH_MainDialogDestroyed : ZGameEventBase<ZGH_MainDialogDestroyed> {}
	public class PhotoCloseButtonShowUp : ZGameEventBase<PhotoCloseButtonShowUp> {}
	public class RALVOBEX_AllMainDialogUiElementAnimationCompleted : ZGameEventBase<RALVOBEX_AllMainDialogUiElementAnimationCompleted> {}

	public class HomeSelectFurnitureGroup : ZGameEventBase<HomeSelectFurnitureGroup>
	{
		public ZFurnitureGroupView view;
		/// <summary>
		/// The selected group travels as its ZFurnitureGroupView, a scene object, so a handler gets
		/// the live view and not a table id.
		/// </summary>
		public static HomeSelectFurnitureGroup Create(ZFurnitureGroupView view) { var e = Create(); e.view = view; return e; }
	}
	public class TryBuyFurnitureGroup : ZGameEventBase<TryBuyFurnitureGroup>
	{
		public ZFurnitureGroupView furnitureGroupView;
		public bool confirmed;
		/// <summary>
		/// confirmed lets the same event carry both a first attempt and a confirmed retry for the
		/// same view.
		/// </summary>
		public static TryBuyFurnitureGroup Create(ZFurnitureGroupView furnitureGroupView, bool confirmed) { var e = Create(); e.furnitureGroupView = furnitureGroupView; e.confirmed = confirmed; return e; }
	}
	public class FinishDecorationSelect : ZGameEventBase<FinishDecorationSelect>
	{
		public bool confirmed;
		public ZFurnitureGroupView furnitureGroupView;
		public int selectShowId;
		public GameObject panel;
		public static FinishDecorationSelect Create(bool confirmed, ZFurnitureGroupView furnitureGroupView, int selectShowId, GameObject panel)
		{
			// panel is the GameObject passed by the sender, giving the handler the panel the
			// selection was made on.
			var e = Create(); e.confirmed = confirmed; e.furnitureGroupView = furnitureGroupView; e.selectShowId = selectShowId; e.panel = panel; return e;
		}
	}
	public class ObtainFurnitureGroup : ZGameEventBase<ObtainFurnitureGroup>
	{
		public int furnitureGroupId;
		public static ObtainFurnitureGroup Create(int furnitureGroupId) { var e = Create(); e.furnitureGroupId = furnitureGroupId; return e; }
	}
	public class AdjustMainDialogUiAccordingToDecorationSelectPanelVisibility : ZGameEventBase<AdjustMainDialogUiAccordingToDecorationSelectPanelVisibility>
	{
		public bool visible;
		public static AdjustMainDialogUiAccordingToDecorationSelectPanelVisibility Create(bool visible) { var e = Create(); e.visible = visible; return e; }
	}
	public class BeautyChangedDueToFurnitureGroupSelection : ZGameEventBase<BeautyChangedDueToFurnitureGroupSelection>
	{
		public int beautyDelta;
		/// <summary>
		/// beautyDelta is a signed int, so the same event can carry a rise or a fall.
		/// </summary>
		public static BeautyChangedDueToFurnitureGroupSelection Create(int beautyDelta) { var e = Create(); e.beautyDelta = beautyDelta; return e; }
	}
	public class IsInMySweetHome : ZGameEventBase<IsInMySweetHome>
	{
		/// <summary>
		/// The callback gets two values at once: the bool answer and a ZOwnedHousesData that the
		/// handler supplies with it.
		/// </summary>
		public Action<bool, ZOwnedHousesData> callback;
		public static IsInMySweetHome Create(Action<bool, ZOwnedHousesData> callback) { var e = Create(); e.callback = callback; return e; }
	}
	public class IsUIElementsHiddenByStory : ZGameEventBase<IsUIElementsHiddenByStory>
	{
		public Action<bool> callback;
		public static IsUIElementsHiddenByStory Create(Action<bool> callback) { var e = Create(); e.callback = callback; return e; }
	}
	public class EnterFriendRoom : ZGameEventBase<EnterFriendRoom>
	{
		public ZSocial.FriendInfo friendInfo;
		public static EnterFriendRoom Create(ZSocial.FriendInfo friendInfo) { var e = Create(); e.friendInfo = friendInfo; return e; }
	}
	public class PopCondition : ZGameEventBase<PopCondition>
	{
		public ZPopDialogLogic.PopCondition condition;
		public static PopCondition Create(ZPopDialogLogic.PopCondition condition) { var e = Create(); e.condition = condition; return e; }
	}
	public class ClearRoomCache : ZGameEventBase<ClearRoomCache>
	{
		public int filterId;
		public static ClearRoomCache Create(int filterId) { var e = Create(); e.filterId = filterId; return e; }
	}
	public class CheckRoomIsLoad : ZGameEventBase<CheckRoomIsLoad>
	{
		public int roomId;
		public Action<bool> callBack;
		/// <summary>
		/// Answers through callBack with a bool for the given roomId; this event never starts a
		/// load by itself.
		/// </summary>
		public static CheckRoomIsLoad Create(int roomId, Action<bool> callBack) { var e = Create(); e.roomId = roomId; e.callBack = callBack; return e; }
	}
	public class DownloadRoom : ZGameEventBase<DownloadRoom>
	{
		public int taskId;
		public ZTableRoom.Entry entry;
		public Action<int> callBack;
		/// <summary>
		/// The int-returning callBack lets the downloader report back per task, with taskId telling
		/// the sender which request it was.
		/// </summary>
		public static DownloadRoom Create(int taskId, ZTableRoom.Entry entry, Action<int> callBack) { var e = Create(); e.taskId = taskId; e.entry = entry; e.callBack = callBack; return e; }
	}
	public class InitRoomDownloadState : ZGameEventBase<InitRoomDownloadState>
	{
		public ZTableRoom.Entry entry;
		public Action<ZAssetBundleTask, bool> callBack;
		/// <summary>
		/// The callback returns the ZAssetBundleTask together with a bool, so the sender gets both
		/// the task object and a flag in one call.
		/// </summary>
		public static InitRoomDownloadState Create(ZTableRoom.Entry entry, Action<ZAssetBundleTask, bool> callBack) { var e = Create(); e.entry = entry; e.callBack = callBack; return e; }
	}
	public class ZGH_ProtectMainDialogFromInterrupting : ZGameEventBase<ZGH_ProtectMainDialogFromInterrupting>
	{
		public bool protect;
		public static ZGH_ProtectMainDialogFromInterrupting Create(bool protect) { var e = Create(); e.protect = protect; return e; }
	}
	public class ZGH_ChangeFurniture : ZGameEventBase<ZGH_ChangeFurniture>
	{
		/// <summary>
		/// Two furniture entries share one declaration: originalEntry is the one replaced and
		/// newEntry the one put in its place, with the resulting roomBeautyValue alongside.
		/// </summary>
		public ZTableFurniture.Entry originalEntry, newEntry;
		public int roomBeautyValue;
		public static ZGH_ChangeFurniture Create(ZTableFurniture.Entry originalEntry, ZTableFurniture.Entry newEntry, int roomBeautyValue)
		{
			var e = Create(); e.originalEntry = originalEntry; e.newEntry = newEntry; e.roomBeautyValue = roomBeautyValue; return e;
		}
	}
	public class ZGH_FirstFurnitureSetInFurnitureGroup : ZGameEventBase<ZGH_FirstFurnitureSetInFurnitureGroup>
	{
		public ZTableFurniture.Entry furnitureEntry;
		public static ZGH_FirstFurnitureSetInFurnitureGroup Create(ZTableFurniture.Entry furnitureEntry) { var e = Create(); e.furnitureEntry = furnitureEntry; return e; }
	}
	public class ZGH_NewRoomHintChanged : ZGameEventBase<ZGH_NewRoomHintChanged>
	{
		public ZGameHomeLogic.NewRoomHint hint;
		public static ZGH_NewRoomHintChanged Create(ZGameHomeLogic.NewRoomHint hint) { var e = Create(); e.hint = hint; return e; }
	}
	public class ZGH_CheckNewRoomHint : ZGameEventBase<ZGH_CheckNewRoomHint>
	{
		public Action<ZGameHomeLogic.NewRoomHint> callback;
		public static ZGH_CheckNewRoomHint Create(Action<ZGameHomeLogic.NewRoomHint> callback) { var e = Create(); e.callback = callback; return e; }
	}
	public class ZGH_IsInPhotoMode : ZGameEventBase<ZGH_IsInPhotoMode>
	{
		/// <summary>
		/// Despite its name, isInPhotoMode is the answer callback and not a flag; the handler
		/// invokes it with the current state.
		/// </summary>
		public Action<bool> isInPhotoMode;
		public static ZGH_IsInPhotoMode Create(Action<bool> isInPhotoMode) { var e = Create(); e.isInPhotoMode = isInPhotoMode; return e; }
	}
	public class ZGH_EnterHomeAndOpenFurniturePanel : ZGameEventBase<ZGH_EnterHomeAndOpenFurniturePanel>
	{
		public int itemId;
		public static ZGH_EnterHomeAndOpenFurniturePanel Create(int itemId) { var e = Create(); e.itemId = itemId; return e; }
	}
	public class ZGH_EnterMainRoomChapterDialog : ZGameEventBase<ZGH_EnterMainRoomChapterDialog>
	{
		public int roomId;
		public static ZGH_EnterMainRoomChapterDialog Create(int roomId) { var e = Create(); e.roomId = roomId; return e; }
	}
	public class ZGH_TryClearNewRoomHintWhenEnterRoom : ZGameEventBase<ZGH_TryClearNewRoomHintWhenEnterRoom>
	{
		public int roomId;
		public static ZGH_TryClearNewRoomHintWhenEnterRoom Create(int roomId) { var e = Create(); e.roomId = roomId; return e; }
	}
	public class ZGH_UnlockANewRoom : ZGameEventBase<ZGH_UnlockANewRoom>
	{
		public int roomId;
		public static ZGH_UnlockANewRoom Create(int roomId) { var e = Create(); e.roomId = roomId; return e; }
	}

	// Match-3
	public class EraseStartGame : ZGameEventBase<EraseStartGame> {}
	public class EraseBoosterItemExpanded : ZGameEventBase<EraseBoosterItemExpanded> {}
	public class ErasePrepare : ZGameEventBase<ErasePrepare>
	{
		public int level;
		public static ErasePrepare Create(int level) { var e = Create(); e.level = level; return e; }
	}
	public class ErasePlayLevel : ZGameEventBase<ErasePlayLevel>
	{
		public int levelId;
		public ZEraseMapData[] mapDatas;
		public string[] boosters;
		/// <summary>
		/// The mapDatas and boosters arrays are stored by reference, so the sender must not reuse
		/// or change them after sending.
		/// </summary>
		public static ErasePlayLevel Create(int levelId, ZEraseMapData[] mapDatas, string[] boosters) { var e = Create(); e.levelId = levelId; e.mapDatas = mapDatas; e.boosters = boosters; return e; }
	}
	/// <summary>
	/// This event has no data Create: a sender fills levelPageId on the instance returned by the
	/// base's parameterless Create.
	/// </summary>
	public class GameLevelPageStarted : ZGameEventBase<GameLevelPageStarted>
	{
		public int levelPageId;
	}

	// Intro
	public class FteForceFinishAll : ZGameEventBase<FteForceFinishAll> {}
	public class IntroResume : ZGameEventBase<IntroResume> {}
	public class IntroPause : ZGameEventBase<IntroPause>
	{
		/// <summary>
		/// clear travels with the pause request and is left for the handler to act on; this class
		/// gives it no meaning of its own.
		/// </summary>
		public bool clear;
		public static IntroPause Create(bool clear) { var e = Create(); e.clear = clear; return e; }
	}
	public class IntroLoad : ZGameEventBase<IntroLoad>
	{
		public ZIntroManager.Group group;
		public bool enable;
		public static IntroLoad Create(ZIntroManager.Group group, bool enable) { var e = Create(); e.group = group; e.enable = enable; return e; }
	}
	public class IntroEnable : ZGameEventBase<IntroEnable>
	{
		public ZIntroManager.Group group;
		public bool enable;
		public static IntroEnable Create(ZIntroManager.Group group, bool enable) { var e = Create(); e.group = group; e.enable = enable; return e; }
	}
	public class FteEnd : ZGameEventBase<FteEnd>
	{
		public ZIntroManager.Group fteId;
		public static FteEnd Create(ZIntroManager.Group fteId) { var e = Create(); e.fteId = fteId; return e; }
	}
	public class FteTriggerNextOne : ZGameEventBase<FteTriggerNextOne>
	{
		/// <summary>
		/// Like GameLevelPageStarted, fteName has no Create overload and must be set on the
		/// instance after the base Create.
		/// </summary>
		public string fteName;
	}
	public class IntroClickTarget : ZGameEventBase<IntroClickTarget>
	{
		public string[] targets;
		public bool fromDialog;
		/// <summary>
		/// fromDialog records whether the click targets belong to a dialog; the targets array is
		/// kept by reference.
		/// </summary>
		public static IntroClickTarget Create(string[] targets, bool fromDialog) { var e = Create(); e.targets = targets; e.fromDialog = fromDialog; return e; }
	}
	public class IsCoordValidInFTE : ZGameEventBase<IsCoordValidInFTE>
	{
		public ZCoordinate coord;
		public Action<bool> validCallback;
		/// <summary>
		/// The single-coordinate form; IsCoordsValidInFTE below asks the same for a list and still
		/// answers with one bool.
		/// </summary>
		public static IsCoordValidInFTE Create(ZCoordinate coord, Action<bool> validCallback) { var e = Create(); e.coord = coord; e.validCallback = validCallback; return e; }
	}
	public class IsCoordsValidInFTE : ZGameEventBase<IsCoordsValidInFTE>
	{
		public List<ZCoordinate> coords;
		public Action<bool> validCallback;
		public static IsCoordsValidInFTE Create(List<ZCoordinate> coords, Action<bool> validCallback) { var e = Create(); e.coords = coords; e.validCallback = validCallback; return e; }
	}
	/// <summary>What an intro step waits for: trigger, with the dialog/step name or page id in info.</summary>
	public class IntroTrigger : ZGameEventBase<IntroTrigger>
	{
		public ZIntroManager.Trigger trigger;
		public ZIntroManager.Group group;
		public string info;
		/// <summary>
		/// This general Create leaves group at its default, so only StepFinished and GroupFinished
		/// set a group; the other helpers carry just a trigger and an info string.
		/// </summary>
		public static IntroTrigger Create(ZIntroManager.Trigger trigger, string info) { var e = Create(); e.trigger = trigger; e.info = info; return e; }
		/// <summary>
		/// Builds through Create, then sets group; for example StepFinished(g, "stepA") gives
		/// trigger StepFinished, info "stepA", group g.
		/// </summary>
		public static IntroTrigger StepFinished(ZIntroManager.Group group, string stepName) { var e = Create(ZIntroManager.Trigger.StepFinished, stepName); e.group = group; return e; }
		/// <summary>
		/// info is null here; the finished group is identified by group alone.
		/// </summary>
		public static IntroTrigger GroupFinished(ZIntroManager.Group fteId) { var e = Create(ZIntroManager.Trigger.GroupFinished, null); e.group = fteId; return e; }
		public static IntroTrigger DialogPush(string dialogName) { return Create(ZIntroManager.Trigger.DialogPush, dialogName); }
		public static IntroTrigger BridgeTriggered(string fteName) { return Create(ZIntroManager.Trigger.BridgeTriggered, fteName); }
		/// <summary>
		/// The page id is turned into text, so GamePageEntered(12) produces info "12"; a listener
		/// comparing it must compare strings.
		/// </summary>
		public static IntroTrigger GamePageEntered(int levelPageId) { return Create(ZIntroManager.Trigger.GamePageEntered, levelPageId.ToString()); }
		/// <summary>
		/// From here on each helper passes null info, so only the trigger value tells these events
		/// apart.
		/// </summary>
		public static IntroTrigger RoomLoaded() { return Create(ZIntroManager.Trigger.RoomLoaded, null); }
		public static IntroTrigger PhotoButtonShown() { return Create(ZIntroManager.Trigger.PhotoButtonShown, null); }
		public static IntroTrigger BoosterItemExpanded() { return Create(ZIntroManager.Trigger.BoosterItemExpanded, null); }
		public static IntroTrigger HomeAnimDone() { return Create(ZIntroManager.Trigger.HomeAnimDone, null); }
		public static IntroTrigger BeautyValueAchieved() { return Create(ZIntroManager.Trigger.BeautyValueAchieved, null); }
		public static IntroTrigger FurnitureUpdated() { return Create(ZIntroManager.Trigger.FurnitureUpdated, null); }
		public static IntroTrigger MainDecorationSelectOpened() { return Create(ZIntroManager.Trigger.MainDecorationSelectOpened, null); }
	}

	// Mail
	public class MailFetchFromServer : ZGameEventBase<MailFetchFromServer> {}
	public class MailShowDialog : ZGameEventBase<MailShowDialog> {}
	public class MailCount : ZGameEventBase<MailCount>
	{
		public int count;
		/// <summary>
		/// count is a plain int set by the sender; nothing here clamps it, so zero or a negative
		/// value passes through unchanged.
		/// </summary>
		public static MailCount Create(int count) { var e = Create(); e.count = count; return e; }
	}
	public class MailRead : ZGameEventBase<MailRead>
	{
		public List<string> ids;
		/// <summary>
		/// The id list is kept by reference, so it must not be changed after sending; MailConsume
		/// below follows the same rule.
		/// </summary>
		public static MailRead Create(List<string> ids) { var e = Create(); e.ids = ids; return e; }
	}
	public class MailConsume : ZGameEventBase<MailConsume>
	{
		public List<string> ids;
		public static MailConsume Create(List<string> ids) { var e = Create(); e.ids = ids; return e; }
	}
	public class MailConsumeOne : ZGameEventBase<MailConsumeOne>
	{
		public string id;
		/// <summary>
		/// The single-id form, for one mail, next to MailConsume, which takes a list.
		/// </summary>
		public static MailConsumeOne Create(string id) { var e = Create(); e.id = id; return e; }
	}
	public class MailSend : ZGameEventBase<MailSend>
	{
		public MailContent mailContent;
		public string to;
		/// <summary>
		/// to is a single recipient string; MailSendMultiple takes a list of recipients for the
		/// same MailContent.
		/// </summary>
		public static MailSend Create(MailContent mailContent, string to) { var e = Create(); e.mailContent = mailContent; e.to = to; return e; }
	}
	public class MailSendMultiple : ZGameEventBase<MailSendMultiple>
	{
		public MailContent mailContent;
		public List<string> to;
		public static MailSendMultiple Create(MailContent mailContent, List<string> to) { var e = Create(); e.mailContent = mailContent; e.to = to; return e; }
	}
	public class MailSendEnergy : ZGameEventBase<MailSendEnergy>
	{
		public List<string> to;
		/// <summary>
		/// Only the recipients are sent; the content of an energy mail is not carried by this
		/// event.
		/// </summary>
		public static MailSendEnergy Create(List<string> to) { var e = Create(); e.to = to; return e; }
	}

	// Daily quests and chests
	public class DailyTaskActivityRefreshed : ZGameEventBase<DailyTaskActivityRefreshed> {}
	public class DailyTaskListRefreshAll : ZGameEventBase<DailyTaskListRefreshAll> {}
	public class DailyQuestDialogClose : ZGameEventBase<DailyQuestDialogClose> {}
	public class DailyChestSetOpen : ZGameEventBase<DailyChestSetOpen> {}
	public class DailyChestIsOpen : ZGameEventBase<DailyChestIsOpen>
	{
		public Action<bool> callback;
		public static DailyChestIsOpen Create(Action<bool> callback) { var e = Create(); e.callback = callback; return e; }
	}
	public class DailyTaskFilter : ZGameEventBase<DailyTaskFilter>
	{
		public ZTableDailyQuest.Entry cfg;
		/// <summary>
		/// The daily quest row sends this from its go button with its own table entry, and only
		/// while the task is not accomplished.
		/// </summary>
		public static DailyTaskFilter Create(ZTableDailyQuest.Entry cfg) { var e = Create(); e.cfg = cfg; return e; }
	}
	public class DailyTaskGo : ZGameEventBase<DailyTaskGo>
	{
		public ZTableDailyQuest.Entry cfg;
		public static DailyTaskGo Create(ZTableDailyQuest.Entry cfg) { var e = Create(); e.cfg = cfg; return e; }
	}
	public class ClaimDailyTask : ZGameEventBase<ClaimDailyTask>
	{
		public int taskId;
		/// <summary>
		/// The daily quest row sends this with its entry's Id when the claim button is pressed; the
		/// button is shown only when the task is done and not yet claimed.
		/// </summary>
		public static ClaimDailyTask Create(int taskId) { var e = Create(); e.taskId = taskId; return e; }
	}
	public class ClaimDailyTaskChest : ZGameEventBase<ClaimDailyTaskChest>
	{
		public int chestId;
		public static ClaimDailyTaskChest Create(int chestId) { var e = Create(); e.chestId = chestId; return e; }
	}
	public class ClaimLevelChest : ZGameEventBase<ClaimLevelChest>
	{
		public int chestId;
		public Dictionary<int, int> rewards;
		/// <summary>
		/// rewards is a Dictionary&lt;int, int&gt; kept by reference, passed along with the chest
		/// id for the handler.
		/// </summary>
		public static ClaimLevelChest Create(int chestId, Dictionary<int, int> rewards) { var e = Create(); e.chestId = chestId; e.rewards = rewards; return e; }
	}
	public class PickAllChestByGem : ZGameEventBase<PickAllChestByGem>
	{
		public int chestId;
		public static PickAllChestByGem Create(int chestId) { var e = Create(); e.chestId = chestId; return e; }
	}
	public class DoPickAll : ZGameEventBase<DoPickAll>
	{
		public string type;
		public static DoPickAll Create(string type) { var e = Create(); e.type = type; return e; }
	}
	public class ChestReardPicked : ZGameEventBase<ChestReardPicked>
	{
		/// <summary>
		/// A chest card sends rewardIdx as Math.Min(2, (int)(random * 3)), so it is always 0, 1 or
		/// 2, together with the index of the card tapped; NextDouble at 0.7 gives (int)2.1, which
		/// is 2.
		/// </summary>
		public int rewardIdx, cardIndex;
		public static ChestReardPicked Create(int rewardIdx, int cardIndex) { var e = Create(); e.rewardIdx = rewardIdx; e.cardIndex = cardIndex; return e; }
	}
	public class ZGB_SendChestOpenBi : ZGameEventBase<ZGB_SendChestOpenBi>
	{
		public string chestType, openType;
		public int chestId, gemCost;
		public long gemsAfter;
		public Dictionary<int, int> rewards;
		/// <summary>
		/// The parameter order differs from the field order: chestType, chestId, openType, gemCost,
		/// gemsAfter, rewards; gemsAfter is a long while gemCost is an int.
		/// </summary>
		public static ZGB_SendChestOpenBi Create(string chestType, int chestId, string openType, int gemCost, long gemsAfter, Dictionary<int, int> rewards)
		{
			var e = Create(); e.chestType = chestType; e.chestId = chestId; e.openType = openType; e.gemCost = gemCost; e.gemsAfter = gemsAfter; e.rewards = rewards; return e;
		}
	}

	// In-app purchases
	public class BeginnerPackDialogClosed : ZGameEventBase<BeginnerPackDialogClosed> {}
	public class IAP_PurchaseVerifyFail : ZGameEventBase<IAP_PurchaseVerifyFail> {}
	public class IAP_RestoreTransaction_Success : ZGameEventBase<IAP_RestoreTransaction_Success> {}
	public class IAP_Init : ZGameEventBase<IAP_Init>
	{
		public string userId;
		/// <summary>
		/// userId is the only data sent here; the handler decides what to do with it.
		/// </summary>
		public static IAP_Init Create(string userId) { var e = Create(); e.userId = userId; return e; }
	}
	public class IAP_Purchase : ZGameEventBase<IAP_Purchase>
	{
		public string productId, source;
		/// <summary>
		/// The beginner pack item fills productId from its entry's GetPlatformIdentifier and passes
		/// its source string through unchanged.
		/// </summary>
		public static IAP_Purchase Create(string productId, string source) { var e = Create(); e.productId = productId; e.source = source; return e; }
	}
	public class IAP_PurchaseVerifyPending : ZGameEventBase<IAP_PurchaseVerifyPending>
	{
		public string productId, transactionId, error;
		/// <summary>
		/// All three values are strings; error travels with the product and transaction ids, so the
		/// handler gets them together.
		/// </summary>
		public static IAP_PurchaseVerifyPending Create(string productId, string transactionId, string error)
		{
			var e = Create(); e.productId = productId; e.transactionId = transactionId; e.error = error; return e;
		}
	}
	public class IAP_PurchaseVerified : ZGameEventBase<IAP_PurchaseVerified>
	{
		public string productId;
		public Action<bool> onExecuted;
		/// <summary>
		/// onExecuted lets the verifier learn, through a bool, whether the handler carried out the
		/// verified purchase.
		/// </summary>
		public static IAP_PurchaseVerified Create(string productId, Action<bool> onExecuted) { var e = Create(); e.productId = productId; e.onExecuted = onExecuted; return e; }
	}
}
