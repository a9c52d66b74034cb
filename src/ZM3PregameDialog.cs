/*
 * Pre-level dialog built on the start base: a coin level shows the gold title and hides the goal
 * slots, and Play sends the loaded maps and chosen boosters to start the level.
 */
using UnityEngine;
using UnityEngine.UI;
using ZMatch3;

public class ZM3PregameDialog : ZM3StartBaseDialog
{
    public GameObject targetParent;
    public Text goldTitle;
    public GameObject gold;

    private float lastClickTime = 0f;

    public override void Init(int levelId)
    {
        base.Init(levelId);
        gold.SetActive(_isCoinLevel);
        if (_isCoinLevel) // 狗牌关
        {
            ZLocalizeLabel.SetText(goldTitle, "TID_CODE_LEVEL", _levelId);
            targetParent.SetActive(false);
        }
    }

    public void Play()
    {
        // Clicks within 3 seconds of the last accepted one are ignored, so one tap cannot start
        // the level twice.
        if (Time.time - lastClickTime > 3f)
        {
            lastClickTime = Time.time;

            GetEventComp().Send(GameEvents.ErasePlayLevel.Create(_levelId, _eraseMapDatas, GetUsedBoosters()));
            OnClose();
        }
    }

    public override void InitForDailyTask(int dailyTaskId)
    {
        base.InitForDailyTask(dailyTaskId);
        int id = Singleton<ZGameRuntime>.Instance.userData.GetLevel();
        Init(id);
    }

}
