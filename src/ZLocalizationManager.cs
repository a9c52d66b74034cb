/*
 * A singleton that owns the current language. Init builds the font, column, validity and culture
 * tables from ZPlatformUtils.LangMap and the string table. CurrentLang's setter then picks a
 * column index, culture and font and raises LanguangeChangeEvent. Translate reads the string-table
 * column for that index and falls back to the text code; the format overloads fill placeholders
 * with string.Format. The setter must not run before Init, since its fallbacks index "EN" entries
 * that Init adds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class ZLocalizationManager : Singleton<ZLocalizationManager>
{
	// Properties --------------------------------------------------------

	public static readonly string TEXT_INTEGER_FORMAT_SPECIFIER = "F0";

	public static readonly string TEXT_DICIMAL_FORMAT_SPECIFIER = "F2";

	// Status
	Dictionary<string, string> reverseLangMap = new Dictionary<string, string> ();
	string _currentLang = "EN";
	/// <summary>
	/// The defaults point at the EN column, so Translate works before any language is chosen.
	/// </summary>
	int _currentLangIndex = (int)ZTableString._ID.TX_EN;
	/// <summary>
	/// Subscribers receive the resolved code, which is "EN" whenever the requested language was
	/// unsupported.
	/// </summary>
	public Action<string> LanguangeChangeEvent;
	Font _currentFont;

	/// <summary>
	/// Until Init runs, number formatting uses the process's current culture.
	/// </summary>
	CultureInfo _currentCultureInfo = CultureInfo.CurrentCulture;

	// Languages
	Dictionary<string, CultureInfo> _specificCultures = new Dictionary<string, CultureInfo> ();
	Dictionary<string, int> _langCols = new Dictionary<string, int> ();
	Dictionary<string, bool> _langValid = new Dictionary<string, bool> ();
	Dictionary<string, Font> _langFont = new Dictionary<string, Font> ();

	static bool _isInited = false;
	public static bool IsInited { get { return _isInited; } }

	public bool IsLanguageSupported (string lang)
	{
		// A language is supported only when Init gave it a column and the TID_LANGUAGE_AVAILABLE
		// row did not mark it "0".
		return _langCols.ContainsKey (lang) && _langValid [lang];
	}

	public Font CurrentFont { get { return _currentFont; } }

	public string CurrentLang {
		get {
			return _currentLang;
		}
		set {
			if (IsLanguageSupported (value)) {
				_currentLangIndex = _langCols [value];
				_currentLang = value;
			} else {
				_currentLang = "EN";
				_currentLangIndex = (int)ZTableString._ID.TX_EN;
			}

			// The culture is looked up with the requested value, not the resolved one. Only "EN"
			// ever gets a culture (see InitSpecificCultures), so any language ends up with the EN
			// culture.
			UpdateCurrentCulture (value);

			UpdateCurrentFont ();

			if (LanguangeChangeEvent != null) {
				LanguangeChangeEvent (_currentLang);
			}
		}
	}

	public CultureInfo CurrentCulture { get { return _currentCultureInfo; } }

	void UpdateCurrentFont ()
	{
		// A language with no font registered in Init uses the EN font.
		if (!_langFont.TryGetValue (_currentLang, out _currentFont)) {
			_currentFont = _langFont ["EN"];
		}
	}

	bool UpdateCurrentCulture (string lang)
	{
		if (_specificCultures.ContainsKey(lang))
		{
			_currentCultureInfo = _specificCultures [lang];
			return true;
		}

		_currentCultureInfo = _specificCultures ["EN"];
		return false;
	}

	void InitSpecificCultures ()
	{
		if (_langCols.Count == 0) {
			return;
		}

		// Every key except "EN" is skipped, so at most one culture is created.
		foreach (string key in _langCols.Keys) {
			if (!key.Equals ("EN")) {
				continue;
			}

			if (_langValid [key]) {
				try {
					// reverseLangMap turns "EN" back into the LangMap key whose value is "EN". If
					// several keys map to "EN", the last one enumerated wins.
					string locale = reverseLangMap[key];
					_specificCultures [key] = CultureInfo.CreateSpecificCulture (locale);
				} catch (Exception ex) {
					Debug.LogError (ex.Message);
				}
			}
		}

		// 代码避免默认Language报错
		_currentCultureInfo = _specificCultures ["EN"];
	}

	public void Init ()
	{
		foreach (string keyStr in ZPlatformUtils.LangMap.Keys) {
			// Inverts LangMap so that a language code can be turned back into its locale key.
			reverseLangMap [ZPlatformUtils.LangMap [keyStr]] = keyStr;
		}

		// CH and JP use a dynamic OS font at size 36, while the others load from Resources.
		// Because Add throws on existing keys, Init can only run once.
		_langFont.Add ("CH", Font.CreateDynamicFontFromOSFont ("Arial Black", 36));
		_langFont.Add ("EN", Resources.Load<Font> ("Fonts/Signika-Bold"));
		_langFont.Add ("DE", Resources.Load<Font> ("Fonts/Signika-Bold"));
		_langFont.Add ("FR", Resources.Load<Font> ("Fonts/Signika-Bold"));
		_langFont.Add ("IT", Resources.Load<Font> ("Fonts/Signika-Bold"));
		_langFont.Add ("JP", Font.CreateDynamicFontFromOSFont ("Arial Black", 36));
		_langFont.Add ("KR", Resources.Load<Font> ("Fonts/GodoB"));

		// _currentLang is still "EN" here, and the adds above give it a font entry.
		UpdateCurrentFont ();

		// 替换换行符
		{
			List<ZTableString.Entry> strEntries = ZTableManager.Instance.GetString ().entries;
			for (int i = 0; i < strEntries.Count; ++i) {
				string[] strArray = strEntries [i].strCol;
				// Columns 0 and 1 are skipped. From column 2 on, the literal two-character
				// sequence backslash-n becomes a real newline, and the table entries are changed
				// in place.
				for (int j = 2; j < strArray.Length; ++j) {
					strArray [j] = strArray [j].Replace ("\\n", "\n");
				}
			}
		}

		// 加载语言表
		{
			ZTableString.Entry langEntry = ZTableManager.Instance.GetStringByID ("TID_LANGUAGE_AVAILABLE");

			// Each _ID enum name from value 2 upward names a language column; MAX_RECORD is
			// excluded below.
			string[] colNames = Enum.GetNames (typeof(ZTableString._ID));
			foreach (string colName in colNames) {
				// skip id
				int col = (int)Enum.Parse (typeof(ZTableString._ID), colName);
				if (col < 2) {
					continue;
				}
				if (colName == "MAX_RECORD") {
					continue;
				}

				// Substring(3) drops a three-character prefix, so TX_EN becomes "EN" with column
				// (int)TX_EN.
				string language = colName.Substring (3);


				// Add throws if two enum names reduce to the same code.
				_langCols.Add (language, col);

				bool valid = true;
				// Without a TID_LANGUAGE_AVAILABLE row every language counts as valid; otherwise a
				// "0" in its column disables that language.
				if (langEntry != null) {
					if (langEntry.strCol [col] == "0") {
						valid = false;
					}
				}

				if (valid) {
					_langValid.Add (language, true);
				} else {
					_langValid.Add (language, false);
				}

				Debug.Log (language + ": " + col + ": " + _langValid [language]);

			}
		}

		InitSpecificCultures ();

		// IsInited is static, so once Init finishes it stays true for the life of the process.
		_isInited = true;
	}

	public string Translate (string textCode)
	{
		ZTableString.Entry entry = ZTableManager.Instance.GetStringByID (textCode);
		// An unknown code, or an empty cell in the current column, returns the code itself, so a
		// missing translation shows the key.
		if (entry == null) {
			return textCode;
		}
		string text = entry.strCol [_currentLangIndex];
		if (string.IsNullOrEmpty (text)) {
			text = textCode;
		}
		return text;
	}

	public string Translate<T> (string textCode, T param)
	{
		string msg = Translate (textCode);

		string ret;
		try {
			// A malformed format string, such as an unmatched brace, returns the translated
			// message without placeholders filled instead of throwing.
			ret = string.Format (msg, param);
		} catch (FormatException) {
			ret = msg;
		}

		if (string.IsNullOrEmpty (ret)) {
			ret = textCode;
		}

		return ret;
	}

	public string Translate (string textCode, object[] param)
	{
		string msg = Translate (textCode);
		string ret;
		try {
			// The array is passed as the params array, so its elements fill {0}, {1} and so on in
			// order. A null array throws ArgumentNullException, which the catch does not handle.
			ret = string.Format (msg, param);
		} catch (FormatException) {
			ret = msg;
		}

		if (string.IsNullOrEmpty (ret)) {
			ret = textCode;
		}
		return ret;
	}

	public static string FormatInt (int num)
	{
		// "F0" prints no decimal places, using the current culture's digit grouping rules.
		return num.ToString (TEXT_INTEGER_FORMAT_SPECIFIER, Singleton<ZLocalizationManager>.Instance.CurrentCulture);
	}

	public static string FormatInt (float num)
	{
		return num.ToString (TEXT_INTEGER_FORMAT_SPECIFIER, Singleton<ZLocalizationManager>.Instance.CurrentCulture);
	}

	public static string FormatDecimal (float num)
	{
		// Prints two decimals; for example 3.14159f becomes 3.14, with the culture's decimal
		// separator.
		return num.ToString (TEXT_DICIMAL_FORMAT_SPECIFIER, Singleton<ZLocalizationManager>.Instance.CurrentCulture);
	}
}
