// Events of the UI manager, the settings and the user data properties.
namespace ZUIEvents
{
	/// <summary>
	/// Sent by ZUIManager.PushDialog right after the dialog joins the stack. Create fills
	/// dialogName on a fresh instance from the parameterless Create.
	/// </summary>
	public class DialogPush : ZGameEventBase<DialogPush>
	{
		public string dialogName;
		public static DialogPush Create(string dialogName) { var e = Create(); e.dialogName = dialogName; return e; }
	}
	/// <summary>
	/// Sent on the frame after DialogPush, and only if the dialog is still on the stack.
	/// </summary>
	public class DialogPushFinish : ZGameEventBase<DialogPushFinish>
	{
		public string dialogName;
		public static DialogPushFinish Create(string dialogName) { var e = Create(); e.dialogName = dialogName; return e; }
	}
	public class DialogPop : ZGameEventBase<DialogPop>
	{
		/// <summary>
		/// Read from the GameObject's name before destruction. PushDialog set that name to the
		/// pushed dialogName.
		/// </summary>
		public string dialogName;
		/// <summary>
		/// Sent after the dialog's OnPop finishes and its object is destroyed, and before onPopped
		/// runs.
		/// </summary>
		public static DialogPop Create(string dialogName) { var e = Create(); e.dialogName = dialogName; return e; }
	}
}

namespace ZSettingEvents
{
	public class SoundEnabled : ZGameEventBase<SoundEnabled>
	{
		public bool enabled;
		public static SoundEnabled Create(bool enabled) { var e = Create(); e.enabled = enabled; return e; }
	}
	public class MusicEnabled : ZGameEventBase<MusicEnabled>
	{
		public bool enabled;
		public static MusicEnabled Create(bool enabled) { var e = Create(); e.enabled = enabled; return e; }
	}
	public class NotificationEnabled : ZGameEventBase<NotificationEnabled>
	{
		public bool enabled;
		public static NotificationEnabled Create(bool enabled) { var e = Create(); e.enabled = enabled; return e; }
	}
	public class HighQualityEnabled : ZGameEventBase<HighQualityEnabled>
	{
		public bool enabled;
		public static HighQualityEnabled Create(bool enabled) { var e = Create(); e.enabled = enabled; return e; }
	}
	public class CurrentLanguage : ZGameEventBase<CurrentLanguage>
	{
		public string language;
		public static CurrentLanguage Create(string language) { var e = Create(); e.language = language; return e; }
	}
}

namespace UserDataProps
{
	/// <summary>
	/// ZBeautyValueComp listens for this event to refresh its label and hide the style-preview
	/// label.
	/// </summary>
	public class Beauty : ZGameEventBase<Beauty>
	{
		public int beauty;
		public static Beauty Create(int beauty) { var e = Create(); e.beauty = beauty; return e; }
	}
}
