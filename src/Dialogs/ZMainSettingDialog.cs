// Missing game code: the settings dialog (Main_Settings_Dialog): toggles and the language, set through ZGameSettings.
using UnityEngine;
using UnityEngine.UI;

public class ZMainSettingDialog : ZGameDialogBase
{
	public Toggle soundToggle;
	public Toggle musicToggle;
	public Toggle notificationToggle;
	public Toggle highQualityToggle;
	/// <summary>One toggle per language, languageCodes[i] naming the language of languageToggles[i].</summary>
	public Toggle[] languageToggles;
	public string[] languageCodes;
	public Button btnClose;

	bool _updating;

	void Awake()
	{
		btnClose.onClick.AddListener(OnClose);
	}

	/// <summary>Shows the settings (languages turned off hidden); a change of a toggle sets it in ZGameSettings.</summary>
	public void Init()
	{
		Refresh();
		var settings = ZGameSettings.Instance;
		soundToggle.onValueChanged.AddListener(on => { if (!_updating) settings.soundEnabled = on; });
		musicToggle.onValueChanged.AddListener(on => { if (!_updating) settings.musicEnabled = on; });
		notificationToggle.onValueChanged.AddListener(on => { if (!_updating) settings.notificationEnabled = on; });
		highQualityToggle.onValueChanged.AddListener(on => { if (!_updating) settings.highQualityEnabled = on; });
		for (int i = 0; i < languageToggles.Length; ++i)
		{
			string code = languageCodes[i];
			languageToggles[i].gameObject.SetActive(ZLocalizationManager.Instance.IsLanguageSupported(code));
			languageToggles[i].onValueChanged.AddListener(on =>
			{
				if (!_updating)
				{
					if (on)
					{
						settings.currentLanguage = code;
					}
					// Keeps the toggle of the language in use on.
					Refresh();
				}
			});
		}
	}

	void Refresh()
	{
		var settings = ZGameSettings.Instance;
		_updating = true;
		soundToggle.isOn = settings.soundEnabled;
		musicToggle.isOn = settings.musicEnabled;
		notificationToggle.isOn = settings.notificationEnabled;
		highQualityToggle.isOn = settings.highQualityEnabled;
		for (int i = 0; i < languageToggles.Length; ++i)
		{
			languageToggles[i].isOn = languageCodes[i] == settings.currentLanguage;
		}
		_updating = false;
	}
}
