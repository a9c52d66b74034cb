/*
 * Keeps an Image showing the per-language variant of a resource path. On Awake, on SetImagePath
 * and on every language change, it inserts the lowercase language code as a folder before the file
 * name and loads that path through GameUtils.SetResourceByPath. The static SetPath attaches the
 * component when it is missing and sets the base path.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ZLocalizationImage : ZComponentBase
{
	public string orgImagePath;

	void Awake ()
	{
		Singleton<ZLocalizationManager>.Instance.LanguangeChangeEvent += OnLanguageChange;
		OnLanguageChange (Singleton<ZLocalizationManager>.Instance.CurrentLang);
	}

	public void SetImagePath (string imagePath)
	{
		orgImagePath = imagePath;

		OnLanguageChange (Singleton<ZLocalizationManager>.Instance.CurrentLang);
	}

	void OnDestroy ()
	{
		// The unsubscribe is skipped when the manager instance is already null.
		if (Singleton<ZLocalizationManager>.Instance != null) {
			Singleton<ZLocalizationManager>.Instance.LanguangeChangeEvent -= OnLanguageChange;
		}
	}

	void OnLanguageChange (string lang)
	{
		string filename = Path.GetFileName (orgImagePath);
		string basePath = Path.GetDirectoryName (orgImagePath);
		// For example, orgImagePath "ui/flag.png" with lang "DE" loads "ui/de/flag.png".
		string realPath = basePath + "/" + lang.ToLower () + "/" + filename;
		GameUtils.SetResourceByPath (this.gameObject.GetComponent<Image> (), realPath, true);
	}

	private static ZLocalizationImage GetOrCreate (Component comp, string path)
	{
		ZLocalizationImage zlImage = comp.GetComponent<ZLocalizationImage> ();
		if (zlImage == null) {
			zlImage = comp.gameObject.AddComponent<ZLocalizationImage> ();
		}
		zlImage.SetImagePath (path);
		return zlImage;
	}

	public static ZLocalizationImage SetPath (Component comp, string path)
	{
		ZLocalizationImage zlImage = GetOrCreate (comp, path);
		zlImage.SetImagePath (path);
		return zlImage;
	}


}
