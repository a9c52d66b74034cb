/*
 * Shows one daily-activity reward chest in one of three states and handles taps on it.
 * SetChestState loads the three state sprites from the table entry and shows the open icon when
 * the chest is openable and not yet opened, the closed icon when it is not openable and the
 * claimed icon when it is opened. OnClick checks online status first. A locked chest shows the
 * reward preview. An openable chest asks whether it is already open and, if not, marks it open,
 * then pushes the collect dialog after the click animation. Any other chest shows a prompt.
 */
using System;
using UnityEngine;
using Zealot.Common;
using UnityEngine.UI;

public class ZDailyTaskChestItem: ZComponentBase
{
    public Image imgChestIconOpen, imgChestIconClose, imgChestIconClaimed;
    public Text txtChestPoint;

    private bool _openable = false; 
    private bool _opened=false;
    private ZTableQuestActivityReward.Entry _cfg;

    public void SetChestState(bool openable, bool opened, ZTableQuestActivityReward.Entry entry)
    {
        _openable = openable;
        _opened = opened;
        _cfg = entry;

        var imgChestOpen = Singleton<ZResourceManager>.Instance.CreateSync<Sprite>(entry.RewardChestOpenRes, false);
        var imgChestClose = Singleton<ZResourceManager>.Instance.CreateSync<Sprite>(entry.RewardChestCloseRes, false);
        var imgChestClaimed = Singleton<ZResourceManager>.Instance.CreateSync<Sprite>(entry.RewardChestClaimedRes, false);

        imgChestIconOpen.sprite = imgChestOpen;
        imgChestIconClose.sprite = imgChestClose;
        imgChestIconClaimed.sprite = imgChestClaimed;

        GameUtils.SetVisible(imgChestIconOpen, imgChestIconOpen.gameObject, openable && !opened);
        GameUtils.SetVisible(imgChestIconClose, imgChestIconClose.gameObject, !openable);
        GameUtils.SetVisible(imgChestIconClaimed, imgChestIconClaimed.gameObject, opened);

        txtChestPoint.text =  entry.RequestActivityNum.ToString();

        if (!openable)
        {
            // An already opened chest gets no animation here.
            PlayAnimation("UI_Daily_quest_chest_idle", () => { });
        }
        else if(!opened)
        {
            PlayAnimation("UI_Daily_quest_chest_full", () => { });
        }
    }

    public void OnClick()
    {
        this.GetEventComp().Send(GameEvents.CheckUserOffline.Create((isOnline) =>
        {
            Action action = () =>
            {
                if (!_openable)
                {
                    var questRewardShowUI = Singleton<ZUIManager>.Instance.PushDialog("Main_Daily_Quest_Reward_Show_Dialog") as ZMainDailyQuestRewardShowDialog;
                    questRewardShowUI.Init(_cfg);                 
                }
                else if (_openable && !_opened)
                {
                    // This reply guards against a second opening, because _opened holds only what
                    // SetChestState passed and is not updated in OnClick.
                    this.GetEventComp().Send(GameEvents.DailyChestIsOpen.Create((isOpen) =>
                    {
                        if (!isOpen)
                        {
                            this.GetEventComp().Send(GameEvents.DailyChestSetOpen.Create());
                            //点击宝箱打开时，播放音效
                            this.GetEventComp().Send(GameEvents.PlaySound.Create("ui_daily_activity_open", 1, null, false));
                            // The icons switch to claimed at once; the collect dialog waits until
                            // the click clip ends, or opens immediately if the clip or the
                            // Animation component is missing.
                            imgChestIconClose.gameObject.SetActive(false);
                            imgChestIconClaimed.gameObject.SetActive(true);
                            imgChestIconOpen.gameObject.SetActive(false);
                            PlayAnimation("UI_Daily_quest_chest_click", () =>
                            {
                                var questRewardCollectUI = Singleton<ZUIManager>.Instance.PushDialog("Main_Daily_Quest_Reward_Collect_Dialog") as ZMainDailyQuestRewardCollectDialog;
                                questRewardCollectUI.Init(_cfg);
                            });
                        }
                        else
                        {
                            Debug.Log("daily Chest open");
                        }
                    }));
                }
                else
                {
                    GameUtils.Prompt("TID_CODE_QUEST_REWARD_TIPS");
                }
            };
            if (isOnline)
            {
                action();
            }
            else
            {
                // When offline, the action never runs; the daily quest dialog is popped by name
                // instead.
                Singleton<ZUIManager>.Instance.PopDialog("Main_Daily_Quest_Dialog");
            }
        }));
    }
}
