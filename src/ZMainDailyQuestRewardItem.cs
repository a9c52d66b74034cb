/*
 * Fills one reward row with the item's icon, loaded synchronously, its count, and, when the row
 * has a name label, its localized title.
 */
using EvlaTix;

using UnityEngine;
using UnityEngine.UI;

public class ZMainDailyQuestRewardItem : ZComponentBase
{

    public Image imgReward;        
    public Text txtNum;
    // 可能没名字
    public Text txtName;

    public void Init(ZTableItem.Entry cfg, int num)
    {
        var sprite = Singleton<ZResourceManager>.Instance.CreateSync<Sprite>(cfg.Icon);
        imgReward.sprite = sprite;

        txtNum.text = num.ToString();
        if(txtName != null)
        {
            ZLocalizeLabel.SetText(txtName, cfg.Title);
        }
    }
}
