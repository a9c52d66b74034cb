/*
 * Holds the user's sound, music, notification, quality and language settings and keeps them in
 * PlayerPrefs. Init must run first. It loads the saved values, with the flags defaulting to on,
 * applies the language, and defines an event property provider for each setting. Each setter
 * stores the new value, writes it to PlayerPrefs and notifies the matching property, which is how
 * ZGameLogic learns of quality changes and sets the frame rate.
 */
using UnityEngine;
using ZFramework;
using ZGame;
using ZGame.Message;

public class ZGameSettings : Singleton<ZGameSettings>
{
    bool    _soundEnabled;
    bool    _musicEnabled;
    bool    _notificationEnabled;
    bool _highQualityEnabled;
    string  _currLanguage;

    /// <summary>
    /// Changing any key string loses the value already saved under the old key.
    /// </summary>
    const string KEY_SOUND      = "settings.sound";
    const string KEY_MUSIC      = "settings.music";
    const string KEY_LANGUAGE   = "settings.lang";
    const string KEY_NOTIFICSATION = "settings.notification";
    const string KEY_HIGH_QUALITY = "settings.highQuality";

    public bool soundEnabled
    {
        get { return _soundEnabled; }
        set
        {
            // Every set writes and notifies, even when the value is unchanged.
            _soundEnabled = value;
            PlayerPrefs.SetInt(KEY_SOUND, Bool2Int(_soundEnabled));

            GetEventComp().NotifyProperty<ZSettingEvents.SoundEnabled>();
        }
    }

    public bool musicEnabled
    {
        get { return _musicEnabled; }
        set
        {
            _musicEnabled = value;
            PlayerPrefs.SetInt(KEY_MUSIC, Bool2Int(_musicEnabled));

            GetEventComp().NotifyProperty<ZSettingEvents.MusicEnabled>();
        }
    }

    public bool notificationEnabled
    {
        get { return _notificationEnabled; }
        set
        {
            _notificationEnabled = value;
            PlayerPrefs.SetInt(KEY_NOTIFICSATION, Bool2Int(_notificationEnabled));

            GetEventComp().NotifyProperty<ZSettingEvents.NotificationEnabled>();
        }
    }

    public string currentLanguage
    {
        get { return _currLanguage; } 
        set
        {
            // The value is read back from the localization manager, so the stored and saved
            // language is whatever the manager kept, which may differ from the input.
            ZLocalizationManager.Instance.CurrentLang = value;
            _currLanguage = ZLocalizationManager.Instance.CurrentLang;
            PlayerPrefs.SetString(KEY_LANGUAGE, _currLanguage);

            GetEventComp().NotifyProperty<ZSettingEvents.CurrentLanguage>();
        }
    }

    public bool highQualityEnabled
    {
        get { return _highQualityEnabled; }
        set
        {
            _highQualityEnabled = value;
            PlayerPrefs.SetInt(KEY_HIGH_QUALITY, Bool2Int(_highQualityEnabled));

            GetEventComp().NotifyProperty<ZSettingEvents.HighQualityEnabled>();
        }
    }

    int Bool2Int(bool b)
    {
        return b ? 1 : 0;
    }
    bool Int2Bool(int i)
    {
        // Any non-zero value counts as true, so a stored 2 reads as enabled.
        return i == 0 ? false : true;
    }

    /// <summary>
    /// Static, so the saved language can be read before Init runs.
    /// </summary>
    public static string GetSavedLanguage()
    {
        // The language saved under KEY_LANGUAGE, else the platform default.
        return PlayerPrefs.GetString(KEY_LANGUAGE, ZPlatformUtils.DefaultLanguage);
    }

    public void Init()
    {
        // Defaults of 1 mean every flag is enabled on first run.
        _soundEnabled = Int2Bool(PlayerPrefs.GetInt(KEY_SOUND, 1));
        _musicEnabled = Int2Bool(PlayerPrefs.GetInt(KEY_MUSIC, 1));
        _notificationEnabled = Int2Bool(PlayerPrefs.GetInt(KEY_NOTIFICSATION, 1));
        _highQualityEnabled = Int2Bool(PlayerPrefs.GetInt(KEY_HIGH_QUALITY, 1));
        string lang = GetSavedLanguage();
        Debug.Log("system language is " + lang);

        // Init sets fields and the language directly rather than through the setters, so loading
        // writes nothing to PlayerPrefs and sends no notifications.
        ZLocalizationManager.Instance.CurrentLang = lang;
        _currLanguage = ZLocalizationManager.Instance.CurrentLang;
        var eventComp = GetEventComp();
        // Each provider builds a new event from the field's value when it is called, not from the
        // value it had at registration.
        eventComp.DefineProperty<ZSettingEvents.SoundEnabled>(() =>
        {
            return ZSettingEvents.SoundEnabled.Create(_soundEnabled);
        });

        eventComp.DefineProperty<ZSettingEvents.MusicEnabled>(() =>
        {
            return ZSettingEvents.MusicEnabled.Create(_musicEnabled);
        });

        eventComp.DefineProperty<ZSettingEvents.NotificationEnabled>(() =>
        {
            return ZSettingEvents.NotificationEnabled.Create(_notificationEnabled);
        });

        eventComp.DefineProperty<ZSettingEvents.CurrentLanguage>(() =>
        {
            return ZSettingEvents.CurrentLanguage.Create(_currLanguage);
        });

        eventComp.DefineProperty<ZSettingEvents.HighQualityEnabled>(() =>
        {
            return ZSettingEvents.HighQualityEnabled.Create(_highQualityEnabled);
        });
    }
}
