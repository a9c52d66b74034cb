// Game code missing from the first commit: device platform and language.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class ZPlatformUtils
{
    private static readonly ZPlatformUtils s_instance = new ZPlatformUtils();

    public static ZPlatformUtils Instance { get { return s_instance; } }

    /// <summary>
    /// Device language (two-letter ISO code, also a culture name) to the game's language code.
    /// </summary>
    public static readonly Dictionary<string, string> LangMap = new Dictionary<string, string>
    {
        { "en", "EN" },
        { "zh", "CH" },
        { "de", "DE" },
        { "fr", "FR" },
        { "it", "IT" },
        { "ja", "JP" },
        { "ko", "KR" },
    };

    /// <summary>
    /// The game's code for the device language; EN for any other language.
    /// </summary>
    public static string DefaultLanguage
    {
        get
        {
            string lang;
            return LangMap.TryGetValue(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, out lang) ? lang : "EN";
        }
    }

    public string GetPlatform()
    {
        return Application.platform == RuntimePlatform.IPhonePlayer ? "iOS" : "Android";
    }
}
