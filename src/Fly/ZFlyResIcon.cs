// Missing game code: the icon cloned by the prompt layer to fly a resource to its counter.
using UnityEngine;
using UnityEngine.UI;

public class ZFlyResIcon : ZComponentBase
{
	public Image icon;
	public Text countLabel;

	/// <summary>Shows the item's icon and, when positive, the count.</summary>
	public void Init(ZTableItem.Entry item, int count)
	{
		if (icon != null && !string.IsNullOrEmpty(item.Icon))
		{
			icon.sprite = Singleton<ZResourceManager>.Instance.CreateSync<Sprite>(item.Icon);
		}
		if (countLabel != null)
		{
			countLabel.gameObject.SetActive(count > 0);
			countLabel.text = count.ToString();
		}
	}
}
