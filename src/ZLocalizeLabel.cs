/*
 * Keeps a UI Text showing the translation of orgText and re-renders it on every language change.
 * One stored parameter, tagged by _paramType, is formatted into the text. The static SetText
 * overloads attach the component if needed, set the key and parameter, and refresh at once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ZLocalizeLabel : MonoBehaviour
{
	// Properties --------------------------------------------------------
	public enum ParamType
	{
		NONE,
		INT,
		FLOAT,
		STRING,
		OBJECTS
	}

	public string orgText;

	Text _label;

	int _intParam;
	float _floatParam;
	string _stringParam;
	object[] _objectsParam;

	[HideInInspector]
	ParamType _paramType = ParamType.NONE;

	void Awake ()
	{
		if (orgText != null) {
			// Trimming removes surrounding whitespace from the key before any table lookup.
			orgText = orgText.Trim ();
		}

		// _label is read once, so without a Text component UpdateText does nothing.
		_label = this.GetComponent<Text> ();

		Singleton<ZLocalizationManager>.Instance.LanguangeChangeEvent += OnLanguageChange;
		// When the component is added through SetText on an active object, Awake runs inside
		// AddComponent while orgText is still null. This call then does nothing, and SetText
		// refreshes afterwards.
		UpdateText ();
	}

	void OnDestroy ()
	{
		if (Singleton<ZLocalizationManager>.Instance != null) {
			Singleton<ZLocalizationManager>.Instance.LanguangeChangeEvent -= OnLanguageChange;
		}
	}

	void OnLanguageChange (string lang)
	{
		UpdateText ();
	}

	void UpdateText ()
	{
		if (_label == null) {
			return;
		}
		if (orgText == null) {
			return;
		}

		Font currentFont = Singleton<ZLocalizationManager>.Instance.CurrentFont;
		// The font is only swapped when it differs, and the style is then forced to Normal. A null
		// CurrentFont leaves the label's font alone.
		if (currentFont != null && _label.font != currentFont) {
			_label.font = currentFont;

			_label.fontStyle = FontStyle.Normal;
		}

		string text = orgText;

		// Only the parameter matching _paramType is used; values stored by an earlier SetText stay
		// in their fields but are ignored.
		switch (_paramType) {

		case ParamType.INT:
			// The INT, FLOAT and STRING cases go through the generic Translate, which formats one
			// placeholder.
			text = Singleton<ZLocalizationManager>.Instance.Translate (orgText, _intParam);
			break;

		case ParamType.FLOAT:
			text = Singleton<ZLocalizationManager>.Instance.Translate (orgText, _floatParam);
			break;

		case ParamType.STRING:
			text = Singleton<ZLocalizationManager>.Instance.Translate (orgText, _stringParam);
			break;

		case ParamType.OBJECTS:
			text = Singleton<ZLocalizationManager>.Instance.Translate (orgText, _objectsParam);
			break;

		default:
			text = Singleton<ZLocalizationManager>.Instance.Translate (orgText);
			break;
		}

		_label.text = text;
	}

	private static ZLocalizeLabel GetOrCreate (Component comp, string text)
	{
		// A null component makes every SetText overload return null.
		if (comp == null) {
			return null;
		}

		ZLocalizeLabel zlabel = comp.GetComponent<ZLocalizeLabel> ();
		if (zlabel == null) {
			zlabel = comp.gameObject.AddComponent<ZLocalizeLabel> ();
		}
		// Unlike in Awake, the key set here is not trimmed.
		zlabel.orgText = text;
		return zlabel;
	}

	public static ZLocalizeLabel SetText (Component comp, string text)
	{
		ZLocalizeLabel zlabel = GetOrCreate (comp, text);
		if (zlabel == null) {
			return null;
		}

		// Resetting to NONE means any earlier parameter is ignored and the key is translated
		// plainly.
		zlabel._paramType = ParamType.NONE;
		zlabel.UpdateText ();

		return zlabel;
	}

	public static ZLocalizeLabel SetText (Component comp, string text, int param)
	{
		ZLocalizeLabel zlabel = GetOrCreate (comp, text);
		if (zlabel == null) {
			return null;
		}

		zlabel._paramType = ParamType.INT;
		zlabel._intParam = param;
		zlabel.UpdateText ();

		return zlabel;
	}

	public static ZLocalizeLabel SetText (Component comp, string text, float param)
	{
		ZLocalizeLabel zlabel = GetOrCreate (comp, text);
		if (zlabel == null) {
			return null;
		}

		zlabel._paramType = ParamType.FLOAT;
		zlabel._floatParam = param;
		zlabel.UpdateText ();

		return zlabel;
	}

	public static ZLocalizeLabel SetText (Component comp, string text, string param)
	{
		ZLocalizeLabel zlabel = GetOrCreate (comp, text);
		if (zlabel == null) {
			return null;
		}

		zlabel._paramType = ParamType.STRING;
		zlabel._stringParam = param;
		zlabel.UpdateText ();

		return zlabel;
	}

	public static ZLocalizeLabel SetText (Component comp, string text, object[] param)
	{
		ZLocalizeLabel zlabel = GetOrCreate (comp, text);
		if (zlabel == null) {
			return null;
		}

		zlabel._paramType = ParamType.OBJECTS;
		zlabel._objectsParam = param;
		zlabel.UpdateText ();

		return zlabel;
	}
}
