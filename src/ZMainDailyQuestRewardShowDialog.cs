/*
 * Displays, without claiming anything, the rewards of a quest activity chest. It builds one row
 * per distinct positive-count item, as the collect dialog does, and turns on a plus-sign layout
 * that matches the number of items.
 */
using System.Collections.Generic;
using EvlaTix;
using UnityEngine;

public class ZMainDailyQuestRewardShowDialog : ZGameDialogBase
{

    public ZMainDailyQuestRewardItem rewardTemplate;
    public GameObject goPlus1;
    public GameObject goPlus2;

    List<ZMainDailyQuestRewardItem> _rewardItems = new List<ZMainDailyQuestRewardItem>();

    public void Init(ZTableQuestActivityReward.Entry cfg)
    {
        GameUtils.SetVisible(rewardTemplate, rewardTemplate.gameObject, false);
        Dictionary<int, int> allRewards = new Dictionary<int, int>();
        for (int i = 0; i < 3; i++)
        {
            if (cfg.GetRewardItemNumByIndex(i) > 0)
            {
                allRewards[cfg.GetRewardItemByIndex(i)] = cfg.GetRewardItemNumByIndex(i);
            }
        }
        foreach (int itemId in allRewards.Keys)
        {
            var entry = ZTableManager.Instance.GetItemByID(itemId);
            var item = Instantiate<ZMainDailyQuestRewardItem>(rewardTemplate);
            item.Init(entry, allRewards[itemId]);
            // The parent is set without keeping local values, so the scale is reset to one just
            // after.
            item.transform.SetParent(rewardTemplate.transform.parent);
            item.transform.localPosition = rewardTemplate.transform.localPosition;
            item.transform.localScale = Vector3.one;
            GameUtils.SetVisible(item, item.gameObject, true);
            _rewardItems.Add(item);
        }
        // Both plus signs start hidden. goPlus1 is used for two distinct items and goPlus2 for
        // three. One item shows neither. Slots that share an item id count once.
        goPlus1.SetActive(false);
        goPlus2.SetActive(false);
        if (allRewards.Keys.Count == 2)
        {
            goPlus1.SetActive(true);
        }
        else if (allRewards.Keys.Count == 3)
        {
            goPlus2.SetActive(true);
        }
    }
}
