/*
 * Drives the home screen: registerEvents subscribes to game events that enter rooms, open the buy
 * and style-select panels for furniture groups, charge the player, and answer state queries
 * through callbacks. Which houses data is read depends on _isInMyHome and _friendsOwnedHouseData,
 * through GetRoomData and GetOwnedHousesData. Decoration panels are created on first use, cached
 * in fields, and reattached under the current main dialog's uiDecorationParent. When that dialog
 * is destroyed they are moved to the UI manager's content transform. The nested NewRoomHint tracks
 * one newly unlocked room across sessions in PlayerPrefs and is restored in Awake.
 */
using DG.Tweening;
using System;
using UnityEngine;

public class ZGameHomeLogic : ZLogicBase
{
    /// <summary>
    /// Sizes the select-panel cache with one slot per possible count of available styles, 1 to 4.
    /// The panel for n styles lives at index n - 1.
    /// </summary>
    private const int NUMBER_OF_SELECT_SHOW_IDS = 4;

    private const string kMainDialog = "Main_Dialog";

    /// <summary>
    /// Replaced on every LoadEnterRoom. The decoration panels are parented under this dialog's
    /// uiDecorationParent while they are in use.
    /// </summary>
    private ZMainDialog _mainDialog;

    private ZDecorationBuyPanel _decorationBuyPanel;

    private ZDecorationBuyPanel _decorationBuyPanelSpecial;

    /// <summary>
    /// Slot i caches the select panel built from the prefab for i + 1 styles. Slots start empty and
    /// are filled lazily through the ref parameter of SelectDecoratedFurnitureGroup.
    /// </summary>
    private ZDecorationSelectPanel[] _decorationSelectPanels = new ZDecorationSelectPanel[NUMBER_OF_SELECT_SHOW_IDS];

    /// <summary>
    /// Read only while _isInMyHome is false. GetRoomData dereferences it, so it must be non-null
    /// before that flag is cleared.
    /// </summary>
    private ZOwnedHousesData _friendsOwnedHouseData;

    private bool _isInMyHome = true;

    /// <summary>
    /// Its persisted state is restored in Awake, before any hint event can query or change it.
    /// </summary>
    private ZGameHomeLogic.NewRoomHint _newRoomHint = new ZGameHomeLogic.NewRoomHint();

    /// <summary>
    /// Toggled only by the enter and exit photo-mode events, and reported through the
    /// ZGH_IsInPhotoMode callback.
    /// </summary>
    private bool m_inPhotoMode;

    public ZMainDialog GetMainDialog()
    {
        return _mainDialog;
    }

    protected override void Awake()
    {
        base.Awake();
        // Restores the saved room id and state; if nothing was saved, the hint stays in its
        // default empty state.
        _newRoomHint.load();
    }

    protected override void registerEvents()
    {
        ZGameEventComponent ec = GetEventComp();
        ec.Listen<GameEvents.LoadingFinish>(delegate (GameEvents.LoadingFinish evt)
        {
        });
        ec.Listen<GameEvents.GameToHome>(delegate (GameEvents.GameToHome evt)
        {
            EnterHome(null);
        });
        ec.Listen<GameEvents.EraseStartGame>(delegate (GameEvents.EraseStartGame evt)
        {
        });
        ec.Listen<GameEvents.ShowSettingDialog>(delegate (GameEvents.ShowSettingDialog evt)
        {
            // Init is called on the pushed dialog right away, so the cast must match the prefab's
            // component.
            var dialog = Singleton<ZUIManager>.Instance.PushDialog("Main_Settings_Dialog") as ZMainSettingDialog;
            dialog.Init();
        });
        ec.Listen<GameEvents.ShowEnergyDialog>(delegate (GameEvents.ShowEnergyDialog e)
        {
            var userData = Singleton<ZGameRuntime>.Instance.userData;
            var energyData = userData.energyData;
            // Three outcomes: unlimited energy opens its own dialog. Full energy shows a message
            // whose button sends ErasePrepare for the user's current level. Anything else opens
            // the energy details dialog.
            if (energyData.hasUnlimitedEnergy)
            {
                Singleton<ZUIManager>.Instance.PushDialog("Main_Energy_Unlimited_Dialog");
            }
            else
            {
                if (energyData.hasFullEnergy)
                {
                    ZCommonMessageImageDialog.Show()
                        .SetTitle("TID_CODE_ENERGY")
                        .SetDesc("TID_CODE_ENERGY_FULL")
                        .SetButtonText("TID_CODE_ENERGY_GO")
                        .SetImage("Icon/common/icon_energy", false)
                        .SetDoneAction(() => {
                            GetEventComp().Send(GameEvents.ErasePrepare.Create(Singleton<ZGameRuntime>.Instance.userData.GetLevel()));
                        });
                }
                else
                {
                    var dialog = Singleton<ZUIManager>.Instance.PushDialog("Main_Energy_Details_Dailog") as ZMainEnergyDetailsDialog;
                    dialog.Init();
                }
            }
        });
        ec.Listen<GameEvents.HomeSelectFurnitureGroup>(delegate (GameEvents.HomeSelectFurnitureGroup evt)
        {
            Debug.LogFormat("select group: {0}", evt.view.GetData().entry.PositionParam);
            // A null furniture entry opens the panel without preselecting any furniture.
            SelectFurnitureGroup(evt.view, null);
        });
        ec.Listen<GameEvents.TryBuyFurnitureGroup>(delegate (GameEvents.TryBuyFurnitureGroup evt)
        {
            var furnitureGroupView = evt.furnitureGroupView;
            // Deselects before the confirmed check, so a cancelled purchase also clears the
            // highlight.
            furnitureGroupView.SetSelected(false);
            if (!evt.confirmed)
            {
                return;
            }
            var furnitureGroupEntry = furnitureGroupView.GetData().entry;
            // A PriceType of 0 charges coins; every other value charges gems.
            var itemType = (furnitureGroupEntry.PriceType == 0) ? ZUserData.ItemType.COIN : ZUserData.ItemType.GEM;
            // Protection is turned on before charging. Both outcomes turn it off again: after the
            // fly animation on success, or right away on failure.
            ec.Send(GameEvents.ZGH_ProtectMainDialogFromInterrupting.Create(true));
            ec.Send(GameEvents.UserCheckAndCostItem.Create(itemType, furnitureGroupEntry.PriceNum, delegate (bool success)
            {
                if (success)
                {
                    var itemId = ZGameTableTools.GetItemIdOfType(itemType);
                    // When the resource animation completes, the view is refreshed and
                    // SelectFurnitureGroup runs again. By then decorate() below has already run
                    // synchronously, so the group is no longer in its unlocked state.
                    ec.Send(GameEvents.FlyUserResourceAnim.Create(itemId, furnitureGroupView.GetIconWorldPos(), furnitureGroupEntry.PriceNum, () => {
                        furnitureGroupView.UpdateUI();
                        SelectFurnitureGroup(furnitureGroupView, null);
                        ec.Send(GameEvents.ZGH_ProtectMainDialogFromInterrupting.Create(false));
                    }, true));

                    Debug.LogFormat("show decoration select dialog: {0}", furnitureGroupView.GetData().entry.PositionParam);
                    furnitureGroupView.GetData().decorate();
                    GetEventComp().Send(GameEvents.PlaySound.Create("ui_furniture_group_buy", 1, null));
                }
                else {
                    ec.Send(GameEvents.ZGH_ProtectMainDialogFromInterrupting.Create(false));
                }
            }, "furniture_group"));
        });
        // Resets the current room of the current house, broadcasts the data change, then rebuilds
        // the room view through EnterHome.
        ec.Listen<GameEvents.ClearCurrentRoomData>(delegate (GameEvents.ClearCurrentRoomData evt)
        {
            Singleton<ZGameRuntime>.Instance.userData.ownedHouses.currentHouse.resetCurrentRoom();
            Singleton<ZGameRuntime>.Instance.userData.NotifyDataChange();
            EnterHome(null);
        });
        ec.Listen<GameEvents.FinishDecorationSelect>(delegate (GameEvents.FinishDecorationSelect evt)
        {
            // Processes the selection first. The room view is refreshed only when the story
            // reports UI elements as not hidden.
            this.FinishDecorationSelect(evt.confirmed, evt.furnitureGroupView, evt.selectShowId, evt.panel);
            ec.Send(GameEvents.IsUIElementsHiddenByStory.Create(delegate (bool hidden)
            {
                if (!hidden)
                {
                    evt.furnitureGroupView.UpdateRoomView();
                }
            }));
        });
        ec.Listen<GameEvents.UserDataLoaded>(delegate (GameEvents.UserDataLoaded evt)
        {
            var roomData = GetRoomData();
            // Looks the bundle up by roomData.id here; EnterHome uses roomData.entry.Id. If the
            // room's bundle is remote and that version is not cached, the current room falls back
            // to the first room.
            var bundleDesc = Singleton<ZAssetBundleManager>.Instance.GetBundleDescForRoomEntrty(roomData.id);
            if (bundleDesc != null && bundleDesc.isRemote && !Singleton<ZAssetBundleManager>.Instance.IsVersionCached(bundleDesc))
            {
                Singleton<ZGameRuntime>.Instance.userData.ownedHouses.setFirstRoomAsCurrentOne();
            }

            // 有可能正在走友情 merge，所以 Merge 没结束之前，不能 EnterHome。
            // 结束本地赢，可以 EnterHome。
            if (Singleton<ZAccountManager>.Instance.lastTimeMergeResult != ZUserVersionMap.RecordMergeResult.UseLocal) {
                EnterHome();
            }

        });
        ec.Listen<GameEvents.EnterFriendRoom>(e =>
        {
            this.EnterFriendHome(e.friendInfo);
        });
        ec.Listen<GameEvents.IsInMySweetHome>(e =>
        {
            if (e.callback != null)
            {
                // Replies with the home flag and whichever houses data is active, own or friend's.
                e.callback(this._isInMyHome, this.GetOwnedHousesData());
            }
        });
        ec.Listen<GameEvents.GoBackToMySweetHome>(e =>
        {
            // Clears the friend data and flag before EnterHome, so GetRoomData reads the player's
            // own current room.
            this._isInMyHome = true;
            this._friendsOwnedHouseData = null;
            EnterHome();
        });
        ec.Listen<GameEvents.ZGH_UnlockANewRoom>(e =>
        {
            // Marks the room as just unlocked, replacing any earlier pending room.
            this._newRoomHint.unlockANewRoom(e.roomId);
        });
        ec.Listen<GameEvents.ZGH_EnterMainRoomChapterDialog>(e =>
        {
            // Moves the hint to the room-list stage before the chapter dialog is pushed, so the
            // dialog's Init can see the updated state.
            this._newRoomHint.enterRoomList();
            var dialog = Singleton<ZUIManager>.Instance.PushDialog("Main_Room_Chapter_Dialog") as ZMainRoomChapterDialog;
            dialog.Init(e.roomId);
        });
        ec.Listen<GameEvents.ZGH_TryClearNewRoomHintWhenEnterRoom>(e =>
        {
            // Clears the hint only if this is the room that was pending.
            this._newRoomHint.enterRoom(e.roomId);
        });
        ec.Listen<GameEvents.ZGH_CheckNewRoomHint>(e =>
        {
            if (e.callback != null)
            {
                e.callback(this._newRoomHint);
            }
        });
        ec.Listen<GameEvents.ZGH_EnterPhotoMode>(e =>
        {
            this.m_inPhotoMode = true;
        });
        ec.Listen<GameEvents.ZGH_ExitPhotoMode>(e =>
        {
            this.m_inPhotoMode = false;
        });
        ec.Listen<GameEvents.ZGH_IsInPhotoMode>(e =>
        {
            if (e.isInPhotoMode != null)
            {
                e.isInPhotoMode(this.m_inPhotoMode);
            }
        });
        ec.Listen<GameEvents.ZGH_EnterHomeAndOpenFurniturePanel>(e =>
        {            
            this.EnterHomeAndOpenFurniturePanel(e.itemId);
        });
        ec.Listen<GameEvents.ZGH_MainDialogDestroyed>(e =>
        {
            this.OnMainDialogDestroyed();
        });
    }

    /// <summary>
    /// Closes any tip and clears all DOTween tweens, then loads the current room only if its bundle
    /// description exists and its loader is ready. Otherwise it shows the waiting dialog and never
    /// invokes callBack.
    /// </summary>
    private void EnterHome(System.Action<ZRoomView> callBack = null)
    {
        var roomData = GetRoomData();
        GetEventComp().Send(ZGameEventBase<GameEvents.CloseTip>.Create());
        // Clears every active tween globally, not only tweens belonging to this home screen.
        DOTween.Clear(false);
        var bundleDesc = Singleton<ZAssetBundleManager>.Instance.GetBundleDescForRoomEntrty(roomData.entry.Id);
        var loader = bundleDesc != null ? Singleton<ZAssetBundleManager>.Instance.GetBaseBundleByName(bundleDesc.bundle) : null;
        var isLoaderReady = loader != null && loader.IsReady();

        // With OTA disabled, loader readiness is ignored, but a bundle description is still
        // required.
        if (!ZOTAConfig.useOTA) {
            isLoaderReady = true;
        }

        if (bundleDesc != null && isLoaderReady != false)
        {
            LoadEnterRoom(roomData, callBack);
        }
        else
        {
            ZMainWaitingDialog.ShowWaiting(null);
        }
    }

    private void LoadEnterRoom(ZRoomData roomData, System.Action<ZRoomView> callBack = null)
    {
        // Clears every dialog, then pushes a fresh main dialog, builds the room in it, and sends
        // the enter_home pop condition and the cache-clear request for this room. The callback
        // gets the new room view last, after all of that is set up.
        Singleton<ZUIManager>.Instance.ClearDialogs();
        _mainDialog = Singleton<ZUIManager>.Instance.PushDialog(kMainDialog) as ZMainDialog;
        ZRoomView roomView = _mainDialog.SetRoom(roomData);
        GetEventComp().Send(GameEvents.PopCondition.Create(ZPopDialogLogic.PopCondition.enter_home));
        GetEventComp().Send(GameEvents.ClearRoomCache.Create(roomData.id));

        if (callBack != null)
        {
            callBack(roomView);
        }
    }

    /// <summary>
    /// Own house when _isInMyHome is true, otherwise the friend's house; either way it returns that
    /// house's current room.
    /// </summary>
    private ZRoomData GetRoomData()
    {
        if (_isInMyHome)
        {
            return Singleton<ZGameRuntime>.Instance.userData.ownedHouses.currentHouse.currentRoom;
        }
        return this._friendsOwnedHouseData.currentHouse.currentRoom;
    }

    /// <summary>
    /// Does nothing for a null friend. Otherwise it only shows the waiting dialog and changes
    /// neither _isInMyHome nor _friendsOwnedHouseData.
    /// </summary>
    private void EnterFriendHome(ZSocial.FriendInfo friendInfo)
    {
        if (friendInfo == null)
        {
            return;
        }

        ZMainWaitingDialog.ShowWaiting(null);
    }

    // 打开 buy dialog 或者 select dialog。buy dialog 购买完之后会调用 select dialog
    private void SelectFurnitureGroup(ZFurnitureGroupView furnitureGroupView, ZTableFurniture.Entry furnitureEntry)
    {
        // States are checked in this order: locked does nothing, unlocked opens a buy panel,
        // decorated opens the style select panel. Data with none of these flags set does nothing.
        var data = furnitureGroupView.GetData();
        if (data.locked)
        {
            return;
        }
        if (data.unlocked)
        {
            // Special price types use their own prefab and cached panel, separate from the normal
            // buy panel.
            if (ZGameTableTools.IsSpecialPriceType(data.entry))
            {
                SelectUnlockedFurnitureGroupSpecial(furnitureGroupView);
            }
            else
            {
                SelectUnlockedFurnitureGroup(furnitureGroupView);
            }
        }
        else if (data.decorated)
        {
            // A group with no valid selected style is opened as a first set.
            var firstSet = furnitureGroupView.GetData().selectShowIdInvalid;
            // Tells the main dialog a select panel is showing; FinishDecorationSelect sends false
            // again on every path that closes it.
            GetEventComp().Send(GameEvents.AdjustMainDialogUiAccordingToDecorationSelectPanelVisibility.Create(true));
            var panel = SelectDecoratedFurnitureGroup(furnitureGroupView, firstSet);
            // Preselects the requested furniture only when a panel was actually obtained.
            if (panel != null && furnitureEntry != null)
            {
                panel.selectFurniture(furnitureEntry);
            }
        }
    }

    // 购买界面
    private void SelectUnlockedFurnitureGroup(ZFurnitureGroupView furnitureGroupView)
    {
        // The panel is created once and reused on later calls.
        if (_decorationBuyPanel == null)
        {
            var panelObject = Singleton<ZResourceManager>.Instance.CreateSync<GameObject>("Dialogs/Main_Decoration_Buy_Dialog", true);
            panelObject.transform.SetParent(_mainDialog.uiDecorationParent.transform, false);
            _decorationBuyPanel = panelObject.GetComponent<ZDecorationBuyPanel>();
        }
        if (_decorationBuyPanel != null)
        {
            // After OnMainDialogDestroyed or a new LoadEnterRoom, the cached panel can sit under
            // another parent, so it is moved back under the current main dialog. This SetParent
            // call keeps world position, unlike the creation call above.
            if (_decorationBuyPanel.transform.parent != _mainDialog.uiDecorationParent.transform)
            {
                _decorationBuyPanel.transform.SetParent(_mainDialog.uiDecorationParent.transform);
            }
            _decorationBuyPanel.gameObject.SetActive(true);
            _decorationBuyPanel.initialize(furnitureGroupView);
            _decorationBuyPanel.PlayShowAnimation();
        }
    }

    /// <summary>
    /// Same lifecycle as SelectUnlockedFurnitureGroup, but with the special-price prefab and its
    /// own cached field.
    /// </summary>
    private void SelectUnlockedFurnitureGroupSpecial(ZFurnitureGroupView furnitureGroupView)
    {
        if (_decorationBuyPanelSpecial == null)
        {
            var panelObject = Singleton<ZResourceManager>.Instance.CreateSync<GameObject>("Dialogs/Main_Decoration_Buy_Special_Dialog", true);
            panelObject.transform.SetParent(_mainDialog.uiDecorationParent.transform, false);
            _decorationBuyPanelSpecial = panelObject.GetComponent<ZDecorationBuyPanel>();
        }
        if (_decorationBuyPanelSpecial != null)
        {
            if (_decorationBuyPanelSpecial.transform.parent != _mainDialog.uiDecorationParent.transform)
            {
                _decorationBuyPanelSpecial.transform.SetParent(_mainDialog.uiDecorationParent.transform);
            }
            _decorationBuyPanelSpecial.gameObject.SetActive(true);
            _decorationBuyPanelSpecial.initialize(furnitureGroupView);
            _decorationBuyPanelSpecial.PlayShowAnimation();
        }
    }

    // 选择风格
    private ZDecorationSelectPanel SelectDecoratedFurnitureGroup(ZFurnitureGroupView furnitureGroupView, bool firstSet)
    {
        var data = furnitureGroupView.GetData();
        // The style count picks both the prefab and the cache slot. For example, 3 styles load
        // Main_Decoration_Select_Dialog_3 into slot 2. A count of 0, or more than 4, falls outside
        // the array.
        var numberOfSelectShowIds = data.availableSelectShowIds.Count;
        var panel = this.SelectDecoratedFurnitureGroup(furnitureGroupView, string.Format("Dialogs/Main_Decoration_Select_Dialog_{0}", numberOfSelectShowIds), firstSet, ref this._decorationSelectPanels[numberOfSelectShowIds - 1]);
        // MainDecorationSelectOpened is sent half a second later, whether or not a panel was
        // produced.
        this.Delay(0.5f, () => {
            this.GetEventComp().Send(ZGameEventBase<GameEvents.MainDecorationSelectOpened>.Create());
        });
        return panel;
    }

    /// <summary>
    /// The ref parameter lets a newly created panel be written straight into its array slot, so
    /// later calls reuse it.
    /// </summary>
    private ZDecorationSelectPanel SelectDecoratedFurnitureGroup(ZFurnitureGroupView furnitureGroupView, string prefabPath, bool firstSet, ref ZDecorationSelectPanel panel)
    {
        if (panel == null)
        {
            var panelObject = Singleton<ZResourceManager>.Instance.CreateSync<GameObject>(prefabPath, true);
            panelObject.transform.SetParent(_mainDialog.uiDecorationParent.transform, false);
            panel = panelObject.GetComponent<ZDecorationSelectPanel>();
        }
        if (panel != null)
        {
            if (panel.transform.parent != _mainDialog.uiDecorationParent.transform)
            {
                panel.transform.SetParent(_mainDialog.uiDecorationParent.transform);
            }
            panel.gameObject.SetActive(true);
            // firstSet is passed through to the panel's initialize.
            panel.initialize(furnitureGroupView, firstSet);
            panel.PlayShowAnimation();
            GetEventComp().Send(GameEvents.PlaySound.Create("ui_furniture", 1, null));
        }
        return panel;
    }

    private void FinishDecorationSelect(bool confirmed, ZFurnitureGroupView furnitureGroupView, int selectShowId, GameObject panel)
    {
        // When hiding, a panel with a ZDecorationPanelBase plays its hide animation; otherwise it
        // is deactivated. When showing, only a panel without that component is touched, via
        // SetActive(true). Every hide also deselects the group view.
        Action<bool> setPanelActive = (bool active) =>
        {
            var animator = panel.GetComponent<ZDecorationPanelBase>();
            if (animator != null)
            {
                if (!active)
                {
                    animator.PlayHideAnimation(null);
                }
            }
            else
            {
                panel.SetActive(active);
            }
            if (!active)
            {
                furnitureGroupView.SetSelected(false);
            }
        };
        if (confirmed)
        {
            var furnitureGroupData = furnitureGroupView.GetData();
            // If the chosen style is already the current one, this only releases protection and
            // restores the main dialog UI. Otherwise it applies the style, updates the view, may
            // animate the beauty gain, and sends ZGH_ChangeFurniture. The appear effect plays in
            // both cases.
            Action tryChangeFurnitureGroup = delegate
            {
                if (furnitureGroupView.GetData().selectShowId == selectShowId)
                {
                    GetEventComp().Send(GameEvents.ZGH_ProtectMainDialogFromInterrupting.Create(false));
                    GetEventComp().Send(GameEvents.AdjustMainDialogUiAccordingToDecorationSelectPanelVisibility.Create(false));
                }
                else
                {
                    // Both entries are read before decorateWith changes selectShowId, so
                    // originalEntry is the style being replaced.
                    var originalEntry = furnitureGroupData.getDecoratedFurnitureEntry(furnitureGroupData.selectShowId);
                    var newEntry = furnitureGroupData.getDecoratedFurnitureEntry(selectShowId);
                    if (furnitureGroupData.selectShowIdInvalid)
                    {
                        GetEventComp().Send(GameEvents.ZGH_FirstFurnitureSetInFurnitureGroup.Create(newEntry));
                    }
                    // The effect shows for a first set, or for a style not owned before this call;
                    // both are evaluated before decorateWith.
                    var showEffect = furnitureGroupData.selectShowIdInvalid || !furnitureGroupData.hasOwnedSelectShowId(selectShowId);
                    furnitureGroupData.decorateWith(selectShowId);
                    furnitureGroupView.UpdateDecoratedFurniture(null);
                    var beautyValueDelta = furnitureGroupData.beautyValueDelta;

                    // With a visible beauty gain, releasing protection waits 1.5 seconds so the
                    // reward animation is not interrupted. Without one, it is released
                    // immediately.
                    if (beautyValueDelta > 0 && showEffect != false)
                    {
                        GetEventComp().Send(GameEvents.UserAddItemWithAnim.Create(ZUserData.ItemType.BEAUTY, beautyValueDelta, "select", furnitureGroupView.GetIconWorldPos()));
                        this.Delay(1.5f, delegate
                        {
                            GetEventComp().Send(GameEvents.ZGH_ProtectMainDialogFromInterrupting.Create(false));
                            GetEventComp().Send(GameEvents.AdjustMainDialogUiAccordingToDecorationSelectPanelVisibility.Create(false));
                        });
                    }
                    else
                    {
                        GetEventComp().Send(GameEvents.ZGH_ProtectMainDialogFromInterrupting.Create(false));
                        GetEventComp().Send(GameEvents.AdjustMainDialogUiAccordingToDecorationSelectPanelVisibility.Create(false));
                    }
                    // The room beauty value is read after decorateWith, so it includes this
                    // change.
                    GetEventComp().Send(GameEvents.ZGH_ChangeFurniture.Create(originalEntry, newEntry, furnitureGroupData.roomData.beautyValue));
                }
                furnitureGroupView.PlayAppearFx();
            };
            // Protection is set before branching. It is released on the same-style path, after the
            // change path, or on a failed payment.
            GetEventComp().Send(GameEvents.ZGH_ProtectMainDialogFromInterrupting.Create(true));
            // An owned style costs nothing, so the panel closes and the change applies
            // immediately.
            if (furnitureGroupData.hasOwnedSelectShowId(selectShowId))
            {
                setPanelActive(false);
                tryChangeFurnitureGroup();
            }
            else
            {
                var priceType = ZUserData.ItemType.COIN;
                var entry = furnitureGroupData.entry;
                // selectShowId is 1-based, so style 2 reads price index 1. A show price type of 1
                // means gems and any other value means coins, unlike the group price rule in the
                // TryBuyFurnitureGroup listener.
                if (entry.GetShowPriceTypeByIndex(selectShowId - 1) == 1)
                {
                    priceType = ZUserData.ItemType.GEM;
                }                
                var price = entry.GetShowPriceNumByIndex(selectShowId - 1);
                GetEventComp().Send(GameEvents.UserCheckAndCostItem.Create(priceType, price, delegate(bool success)
                {
                    if (success)
                    {
                        var itemId = ZGameTableTools.GetItemIdOfType(priceType);
                        // The panel closes and the style is applied only after the coin or gem fly
                        // animation finishes.
                        GetEventComp().Send(GameEvents.FlyUserResourceAnim.Create(itemId, furnitureGroupView.GetIconWorldPos(), price, delegate ()
                        {
                            setPanelActive(false);
                            tryChangeFurnitureGroup();
                        }, true));
                    }
                    else
                    {
                        // On a failed payment the panel is not hidden and the group stays
                        // selected. Only protection is released.
                        setPanelActive(true);
                        GetEventComp().Send(GameEvents.ZGH_ProtectMainDialogFromInterrupting.Create(false));
                    }
                }, "furniture"));
            }
        }
        else
        {
            // On cancel, beauty change is reset to 0 and the main dialog UI is restored. If the
            // previewed style differs from the stored one, the view is redrawn from the stored
            // data. No protection was set on this path, so none is released.
            GetEventComp().Send(GameEvents.BeautyChangedDueToFurnitureGroupSelection.Create(0));
            GetEventComp().Send(GameEvents.AdjustMainDialogUiAccordingToDecorationSelectPanelVisibility.Create(false));
            setPanelActive(false);
            if (furnitureGroupView.GetData().selectShowId != selectShowId)
            {
                furnitureGroupView.UpdateDecoratedFurniture(null);
            }
        }
    }

    private void EnterHomeAndOpenFurniturePanel(int itemId)
    {
        // Resolves item, furniture, group, and room in turn; any lookup returning null ends the
        // call silently.
        var furnitureEntry = ZGameTableTools.GetFurnitureEntryFromItemId(itemId);
        if (furnitureEntry == null)
        {
            return;
        }
        var furnitureGroupEntry = ZGameTableTools.FindGroupForFurniture(furnitureEntry.Id);
        if (furnitureGroupEntry == null)
        {
            return;
        }
        var roomEntry = ZTableManager.Instance.GetRoomByID(furnitureGroupEntry.RoomId);
        if (roomEntry == null)
        {
            return;
        }
        var ownedHousesData = GetOwnedHousesData();
        // Sets the current room on whichever houses data is active before EnterHome reads it back
        // through GetRoomData.
        ownedHousesData.setCurrentRoom(roomEntry);
        // The callback runs only if EnterHome could load the room at once. If the waiting dialog
        // is shown instead, no panel is opened.
        EnterHome((ZRoomView roomView) => {
            var furnitureGroupView = roomView.GetGroupView(furnitureGroupEntry.PositionParam);
            // A zero-second Delay defers opening the panel instead of running it inside
            // EnterHome's callback.
            this.Delay(0f, () => {
                this.SelectFurnitureGroup(furnitureGroupView, furnitureEntry);
            });
        });
    }

    private ZOwnedHousesData GetOwnedHousesData()
    {
        return _isInMyHome ? Singleton<ZGameRuntime>.Instance.userData.ownedHouses : _friendsOwnedHouseData;
    }

    private void OnMainDialogDestroyed()
    {
        // If no UI manager instance exists, the panels are left where they are.
        if (Singleton<ZUIManager>.Instance == null)
        {
            return;
        }
        // Moves every cached panel under the content transform and deactivates it, so panels are
        // not destroyed with the main dialog's hierarchy. The Select methods reattach them later.
        var contentTrans = Singleton<ZUIManager>.Instance.contentTrans;
        if (_decorationBuyPanel != null)
        {
            _decorationBuyPanel.transform.SetParent(contentTrans);
            _decorationBuyPanel.gameObject.SetActive(false);
        }
        if (_decorationBuyPanelSpecial != null)
        {
            _decorationBuyPanelSpecial.transform.SetParent(contentTrans);
            _decorationBuyPanelSpecial.gameObject.SetActive(false);

        }
        foreach (var panel in _decorationSelectPanels)
        {
            if (panel != null)
            {
                panel.transform.SetParent(contentTrans);
                panel.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Holds at most one pending room. unlockANewRoom sets justUnlocked, enterRoomList moves it to
    /// enteredRoomList, and enterRoom with the same id clears it back to none. Each of those
    /// changes broadcasts ZGH_NewRoomHintChanged and then saves.
    /// </summary>
    public class NewRoomHint
    {
        public enum State
        {
            none,
            justUnlocked,
            enteredRoomList,
        }

        private const string KEY_LOCAL_STORAGE = "zlgh.ls.new.room.id";
        private const int INVALID_ROOM_ID = -1;
        private const string KEY_ROOM_ID = "roomId";
        private const string KEY_STATE = "state";

        /// <summary>
        /// Defaults to none until load or a transition changes it.
        /// </summary>
        private State m_state;
        private int m_roomId = INVALID_ROOM_ID;

        public bool shouldShowHintInMainDialog()
        {
            return this.m_roomId != INVALID_ROOM_ID && this.m_state == State.justUnlocked;
        }

        public bool shouldShowHintInRoomListDialog()
        {
            return this.m_roomId != INVALID_ROOM_ID && this.m_state == State.enteredRoomList;
        }

        /// <summary>
        /// Returns the room id in both the justUnlocked and enteredRoomList states, so it is
        /// broader than shouldShowHintInRoomListDialog.
        /// </summary>
        public int getNewRoomIdInRoomListDialog()
        {
            if (this.m_state == State.none)
            {
                return INVALID_ROOM_ID;
            }
            return this.m_roomId;
        }

        public void unlockANewRoom(int roomId)
        {
            this.m_roomId = roomId;
            this.m_state = State.justUnlocked;
            Singleton<ZEventManager>.Instance.Send(GameEvents.ZGH_NewRoomHintChanged.Create(this));
            this.save();
        }

        public void enterRoomList()
        {
            // Without a pending room this is a no-op. With one, it sets enteredRoomList from
            // either non-empty state.
            if (this.m_roomId == INVALID_ROOM_ID)
            {
                return;
            }
            this.m_state = State.enteredRoomList;
            Singleton<ZEventManager>.Instance.Send(GameEvents.ZGH_NewRoomHintChanged.Create(this));
            this.save();
        }

        public void enterRoom(int roomId)
        {
            // Entering any other room leaves the hint untouched.
            if (this.m_roomId != roomId)
            {
                return;
            }
            this.m_roomId = INVALID_ROOM_ID;
            this.m_state = State.none;
            Singleton<ZEventManager>.Instance.Send(GameEvents.ZGH_NewRoomHintChanged.Create(this));
            this.save();
        }

        public void load()
        {
            if (!PlayerPrefs.HasKey(KEY_LOCAL_STORAGE))
            {
                return;
            }
            // Reads back the JSON written by save.
            var rawJSON = PlayerPrefs.GetString(KEY_LOCAL_STORAGE);
            var json = JSONObject.Create(rawJSON);
            json.GetField(ref m_roomId, KEY_ROOM_ID);
            string state = null;
            json.GetField(ref state, KEY_STATE);
            // The stored state must be one of the enum names written by save. Enum.Parse throws if
            // it is missing or unrecognized.
            this.m_state = (State)Enum.Parse(typeof(State), state);
        }

        private void save()
        {
            // Stores the room id as a number and the state as its enum name, the two fields load
            // reads back.
            var json = JSONObject.Create(JSONObject.Type.OBJECT);
            json.SetField(KEY_ROOM_ID, this.m_roomId);
            json.SetField(KEY_STATE, this.m_state.ToString());
            PlayerPrefs.SetString(KEY_LOCAL_STORAGE, json.ToString());
        }
    }
}
