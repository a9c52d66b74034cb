/*
 * Checks the settings dialog and localization. Toggles and the chosen language are saved and read
 * back by a restart that reuses the directory from Boot.Fresh. A language switch retranslates live
 * labels, images and image roots. Translate, FormatInt, FormatDecimal and ToLocalizedString are
 * checked for their output. Tests that depend on the device culture run inside InCulture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SettingsTests
{
    static ZLocalizationManager Loc => ZLocalizationManager.Instance;

    /// <summary>
    /// Saves both current cultures, sets both to name, and restores them in finally, so a failing
    /// assertion does not leak the culture into other tests.
    /// </summary>
    static void InCulture(string name, Action test)
    {
        var (culture, ui) = (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture);
        CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo(name);
        try { test(); }
        finally { (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture) = (culture, ui); }
    }

    static ZMainSettingDialog OpenSettings()
    {
        UnityEngine.Object.FindObjectOfType<ZMainDialog>().btnSettings.Press();
        return UnityEngine.Object.FindObjectOfType<ZMainSettingDialog>();
    }

    static Text NewText() => new GameObject("label").AddComponent<Text>();

    /// <summary>
    /// Sound, music and high quality are switched off. With high quality off, targetFrameRate is 30
    /// both at once and after a restart, and the toggles read back as saved.
    /// </summary>
    [Fact]
    public void TogglesSetTheSettingsWhichAreSavedAndReadAfterRestart()
    {
        string dir = Boot.Fresh();
        Boot.Game();
        var dlg = OpenSettings();
        // The order is sound, music, notification, high quality, matching the expected arrays.
        bool[] Shown() => new[] { dlg.soundToggle, dlg.musicToggle, dlg.notificationToggle, dlg.highQualityToggle }.Select(t => t.isOn).ToArray();
        // Missing keys read as on.
        Assert.Equal(new[] { true, true, true, true }, Shown());
        dlg.soundToggle.isOn = false;
        dlg.musicToggle.isOn = false;
        dlg.highQualityToggle.isOn = false;
        Assert.Equal(30, Application.targetFrameRate);
        dlg.btnClose.Press();
        EngineHost.Step();
        Assert.Null(UnityEngine.Object.FindObjectOfType<ZMainSettingDialog>());

        // Boot.Fresh(dir) reuses the first start's directory, so the saved settings are read.
        Boot.Fresh(dir);
        Boot.Game();
        Assert.Equal(30, Application.targetFrameRate);
        dlg = OpenSettings();
        Assert.Equal(new[] { false, false, true, false }, Shown());
        // The notification toggle writes ZGameSettings.notificationEnabled at once, without
        // closing the dialog.
        dlg.notificationToggle.isOn = false;
        Assert.False(ZGameSettings.Instance.notificationEnabled);
        Assert.Empty(EngineHost.exceptions);
    }

    /// <summary>
    /// Under en-US the first language toggle is on. Turning the second one on switches to DE, saves
    /// it, and retranslates the dialog, the labels made with parameters, localized images and image
    /// roots. A restart keeps DE.
    /// </summary>
    [Fact]
    public void ChangingTheLanguageRetranslatesLabelsImagesAndIsSaved()
    {
        InCulture("en-US", () =>
        {
            string dir = Boot.Fresh();
            Boot.Game();
            var dlg = OpenSettings();
            var title = dlg.transform.Find("Title").GetComponent<Text>();
            Assert.Equal("Settings", title.text);
            Assert.True(dlg.languageToggles[0].isOn);
            Assert.False(dlg.languageToggles[2].gameObject.activeSelf);

            // Labels are set from a key and parameters: an int, a float, a string, and an object
            // array that fills two placeholders. They are reformatted on each language change.
            var labels = new[] { NewText(), NewText(), NewText(), NewText() };
            ZLocalizeLabel.SetText(labels[0], "TID_CODE_LEVEL", 3);
            ZLocalizeLabel.SetText(labels[1], "TID_CODE_LEVEL", 2.5f);
            ZLocalizeLabel.SetText(labels[2], "TID_CODE_WEEKLY_QUEST_RESET_DAY", "x");
            ZLocalizeLabel.SetText(labels[3], "TID_CODE_HOUR_MIN", new object[] { 1, 5 });
            // The bold style and null font on the first label are replaced on the switch by
            // Signika-Bold and Normal.
            labels[0].fontStyle = FontStyle.Bold;
            labels[0].font = null;
            var image = new GameObject("logo").AddComponent<Image>();
            // SetPath inserts the language folder, so Icon/title/logo becomes Icon/title/en/logo.
            ZLocalizationImage.SetPath(image, "Icon/title/logo");
            Assert.Equal("Icon/title/en/logo", image.overrideSprite.name);
            var root = new GameObject("root").AddComponent<ZLocalizationImageRoot>();
            foreach (string n in new[] { "en_logo", "de_logo", "chs_logo", "ch_logo" })
                new GameObject(n).transform.SetParent(root.transform, false);
            EngineHost.Step();

            dlg.languageToggles[1].isOn = true;
            Assert.Equal("DE", PlayerPrefs.GetString("settings.lang"));
            Assert.Equal("Einstellungen", title.text);
            // 2.5 keeps a dot in German, matching the EN number formatting checked in the next
            // test.
            Assert.Equal(new[] { "Stufe 3", "Stufe 2.5", "Neustart am x", "1 Std. 5 Min." }, Array.ConvertAll(labels, l => l.text));
            Assert.Equal("Fonts/Signika-Bold", labels[0].font.name);
            Assert.Equal(FontStyle.Normal, labels[0].fontStyle);
            Assert.Equal("Icon/title/de/logo", image.overrideSprite.name);
            // Skip(1) drops the root's own transform and leaves the four children in creation
            // order.
            bool[] Shown() => root.GetComponentsInChildren<Transform>(true).Skip(1).Select(t => t.gameObject.activeSelf).ToArray();
            Assert.Equal(new[] { false, true, false, false }, Shown());
            // CH does not match CHS.
            Loc.LanguangeChangeEvent("CH");
            Assert.Equal(new[] { false, false, false, true }, Shown());

            // Switching the language in use off keeps it on.
            dlg.languageToggles[1].isOn = false;
            Assert.True(dlg.languageToggles[1].isOn);
            Assert.Equal("DE", ZGameSettings.Instance.currentLanguage);
            Assert.Empty(EngineHost.exceptions);

            // The next start shows the language chosen.
            Boot.Fresh(dir);
            Boot.Game();
            dlg = OpenSettings();
            Assert.True(dlg.languageToggles[1].isOn);
            Assert.Equal("Einstellungen", dlg.transform.Find("Title").GetComponent<Text>().text);
        });
    }

    /// <summary>
    /// Under de-DE the game starts in DE. Translate returns the key when the key is unknown or its
    /// column is empty. A text needing more parameters than given is shown unformatted.
    /// </summary>
    [Fact]
    public void TranslateUsesTheCurrentColumnAndShowsWhatItCannotTranslate()
    {
        InCulture("de-DE", () =>
        {
            Boot.Fresh();
            Boot.Game();
            Assert.Equal("DE", Loc.CurrentLang);
            Assert.Equal("Ja", Loc.Translate("TID_UI_YES"));
            Assert.Equal("TID_NO_SUCH_TEXT", Loc.Translate("TID_NO_SUCH_TEXT"));
            Assert.Equal("Wir haben unsere Datenschutzerklärung aktualisiert.\nBitte lies sie.", Loc.Translate("TID_UI_PRIVACY_UPDATA"));
            Assert.Equal("2 Std. 30 Min.", Loc.Translate("TID_CODE_HOUR_MIN", new object[] { 2, 30 }));
            // A text asking for more parameters than given is shown unformatted.
            Assert.Equal("{0} Std. {1} Min.", Loc.Translate("TID_CODE_HOUR_MIN", 2));
            var yes = ZTableManager.Instance.GetStringByID("TID_UI_YES");
            // Blanking strCol[3] changes DE's output, so the test treats index 3 as the column in
            // use.
            yes.strCol[3] = "";
            Assert.Equal("TID_UI_YES", Loc.Translate("TID_UI_YES"));

            // Numbers follow the game's culture (EN formatting for every language), not the device's.
            Assert.Equal("1235", ZLocalizationManager.FormatInt(1234.6f));
            Assert.Equal("3.14", ZLocalizationManager.FormatDecimal(3.14159f));
            Assert.Equal("1,234,567.50", 1234567.5.ToLocalizedString("N2"));
        });
    }

    /// <summary>
    /// Under fr-FR the start falls back to EN. Setting currentLanguage raises LanguangeChangeEvent
    /// with the code actually applied, and the last one is saved.
    /// </summary>
    [Fact]
    public void CurrentLangFallsBackToEnglishForUnknownOrTurnedOffLanguages()
    {
        // FR is mapped from the device but turned off by TID_LANGUAGE_AVAILABLE.
        InCulture("fr-FR", () =>
        {
            Boot.Fresh();
            Boot.Game();
        });
        // The game state outlives InCulture, so the settings are read after the culture has been
        // restored.
        Assert.Equal("EN", ZGameSettings.Instance.currentLanguage);
        Assert.Equal("No", Loc.Translate("TID_UI_NO"));

        // JP maps from the device but has no column; "de" is not a code.
        var told = new List<string>();
        // += subscribes told to every later language change.
        Loc.LanguangeChangeEvent += told.Add;
        foreach (string code in new[] { "DE", "FR", "JP", "XX", "de" })
            ZGameSettings.Instance.currentLanguage = code;
        // Only DE is taken. FR, JP, XX and lowercase de each become EN, and EN is what is left
        // saved.
        Assert.Equal(new[] { "DE", "EN", "EN", "EN", "EN" }, told);
        Assert.Equal("EN", PlayerPrefs.GetString("settings.lang"));
    }
}
