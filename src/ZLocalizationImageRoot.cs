/*
 * Shows only the first child whose upper-cased name starts with the language code and hides every
 * other child, on Start and on each language change.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZLocalizationImageRoot : ZComponentBase
{
	/// <summary>
	/// Subscribes first, then applies a language once; before the manager is initialised, the saved
	/// language setting is used instead of CurrentLang.
	/// </summary>
	void Start ()
	{
		Singleton<ZLocalizationManager>.Instance.LanguangeChangeEvent += OnLanguageChange;

		if(ZLocalizationManager.IsInited)
		{
			OnLanguageChange (Singleton<ZLocalizationManager>.Instance.CurrentLang);
		}
		else
		{
			OnLanguageChange (ZGameSettings.GetSavedLanguage ());
		}
	}

	void OnDestroy ()
	{
		if (Singleton<ZLocalizationManager>.Instance != null) {
			Singleton<ZLocalizationManager>.Instance.LanguangeChangeEvent -= OnLanguageChange;
		}
	}

	void OnLanguageChange (string lang)
	{
		Transform trans = this.transform;
		GameObject targetObj = null;
		for (int i = 0; i < trans.childCount; i++) {
			GameObject obj = trans.GetChild (i).gameObject;
			// Only the child name is upper-cased, so matching works only for upper-case codes such
			// as "EN".
			string upperName = obj.name.ToUpper ();
			if(upperName.StartsWith(lang))
			{
				// "CHS" also starts with "CH", so for CH a child named like "CHS_x" is skipped and
				// one like "CH_x" is chosen.
				if (lang == "CH") {
					if (upperName.StartsWith ("CHS")) {
						continue;
					}
				}

				targetObj = obj;
				break;
			}
		}
		// When no child matches, visibility is left as it was.
		if (!targetObj) {
			return;
		}

		for (int i = 0; i < trans.childCount; i++) {
			GameObject obj = trans.GetChild (i).gameObject;
			obj.SetActive (obj == targetObj);
		}
	}
}
