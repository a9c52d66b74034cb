// Missing game code: Main_Compel_Update_Dialog / Main_Recommend_Update_Dialog, loaded to the front by ZGameLogic on GameVersionUpdate.
using UnityEngine;
using UnityEngine.UI;

/// <summary>Update opens the platform's shop page (ZGameConfig.ShopUpdateUrl); only the recommended one has Later, which closes it.</summary>
public class ZMainUpdateDialog : ZComponentBase
{
	public Button btnUpdate;
	public Button btnLater;

	void Awake()
	{
		btnUpdate.onClick.AddListener(() => Application.OpenURL(ZGameConfig.ShopUpdateUrl));
		if (btnLater != null)
		{
			btnLater.onClick.AddListener(() => Destroy(gameObject));
		}
	}
}
