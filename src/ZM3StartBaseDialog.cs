/*
 * Sets up the pre-level start dialog. Awake gathers the booster table entries whose Id starts with
 * "pre", sorted by Order, and Init loads the level's map files, then fills the goal slots, builds
 * the booster row and sets the title. Booster items are cloned lazily from a hidden template, and
 * their selection is restored from and saved to PlayerPrefs. Subclasses read _levelId,
 * _eraseMapDatas and GetUsedBoosters to start play. Awake must run before Init, since
 * UpdateBoosters walks the lists Awake creates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZMatch3;

public class ZM3StartBaseDialog : ZGameDialogBase
{
    [Serializable]
    public class BoosterHightlightCfg
    {
        public string boosterName;
        public string[] introSteps;
    }

    public BoosterHightlightCfg[] introHighlights;

    public Text title;
    private string iconPath = "Match3/Texture/elements/";
    [Serializable]
    public struct M3Target
    {
        public Transform root;
        public Image icon;
        public Text num;
    }
    /// <summary>
    /// Fixed goal slots; InitTargets fills them in order and hides any slot left over.
    /// </summary>
    public M3Target[] targets;
    public ZM3BoosterItem boosterTemplate;
    public Transform boosterParent; // 装载booster的父亲

    protected int _levelId;
    protected bool _isCoinLevel;
    protected ZEraseMapData[] _eraseMapDatas;

    protected List<ZTableBooster.Entry> preBoosterList;
    protected List<ZM3BoosterItem> boosterItemList;

    protected virtual void Awake()
    {
        preBoosterList = new List<ZTableBooster.Entry>();
        boosterItemList = new List<ZM3BoosterItem>();
        List<ZTableBooster.Entry> entries = ZTableManager.Instance.GetBooster().entries;
        foreach (var item in entries)
        {
            if (item.Id.StartsWith("pre"))
            {
                preBoosterList.Add(item);
            }
        }
        // Ascending by Order, so Orders 3, 1, 2 give the row 1, 2, 3 whatever the table position.
        preBoosterList.Sort((A, B)=>A.Order - B.Order);

        // The template only serves as a clone source, so it is hidden and only its clones appear.
        boosterTemplate.gameObject.SetActive(false);
    }

    // 读取单个关卡文件
    private ZEraseMapData LoadOneMap(string fileName)
    { 
        TextAsset levelAsset = Singleton<ZResourceManager>.Instance.CreateSync<TextAsset>("Levels/" + fileName, true);
        var eraseMapData = new ZEraseMapData();
        JsonUtility.FromJsonOverwrite(levelAsset.text, eraseMapData);
        if (eraseMapData != null)
        {
            eraseMapData.VersionFix();
        }
        // Move limit: any file name containing "_" gets 99 and no bonus; otherwise BOARD_BLOCKER
        // maps start at 25 and all other modes at 60.
        if (fileName.Contains("_"))
        {
            eraseMapData.limit = 99;
        }
        // M3UI-85
        else if (eraseMapData.mode == ZErasePlayMode.BOARD_BLOCKER)
        {
            eraseMapData.limit = 25;
        }
        else
        {
            eraseMapData.limit = 60;
        }
        // The bonus uses the player's current level from user data, not the level being loaded.
        // For example level 60 adds (60/20)*5 = 15 for 40 moves, level 120 adds ((120-100)/10+1)*5
        // = 15, and level 170 adds ((170-150)/10+1)*10 = 30 for 55.
        if (eraseMapData.mode == ZErasePlayMode.BOARD_BLOCKER && !fileName.Contains("_"))
        {
            int nlevel = Singleton<ZGameRuntime>.Instance.userData.GetLevel();
            int limitIncrease = 0;
            if (nlevel <= 100)
                limitIncrease += (nlevel / 20) * 5;
            else if (nlevel <= 150)
                limitIncrease += ((nlevel - 100) / 10 + 1) * 5;
            else
                limitIncrease += ((nlevel - 150) / 10 + 1) * 10;

            // These five levels get 10 more on top, so level 17 gets 0 + 10 for 35 moves.
            if (nlevel == 17 || nlevel == 18 || nlevel == 19 || nlevel == 29 || nlevel == 44)
                limitIncrease += 10;

            eraseMapData.limit += limitIncrease;
        }
        return eraseMapData;
    }

    public virtual void Init(int levelId)
    {
        _levelId = levelId;
        var entry = ZTableManager.Instance.GetM3LevelByID(levelId);
        if (entry == null) { Debug.LogError("can't find m3 level: " + levelId); return; }
        var m3UserData = Singleton<ZGameRuntime>.Instance.userData.m3UserData;
        bool isMainLevelDone = m3UserData.IsIntroFinished(levelId);
        List<ZEraseMapData> eraseMapDataList = new List<ZEraseMapData>();

        // Tutorial maps load while the level's intro is unfinished, or every time when
        // TutorialCompleteIsShow is 1; empty file names are skipped.
        if (!isMainLevelDone || entry.TutorialCompleteIsShow == 1)
        {
            int cnt = entry._TutorialLevelFileCount;
            for (int i = 0; i < cnt; ++i)
            {
                string levelFile = entry.GetTutorialLevelFileByIndex(i);
                if (!string.IsNullOrEmpty(levelFile))
                {
                    eraseMapDataList.Add(LoadOneMap(levelFile));
                }
            }
        }
        // The main map always goes last, so _eraseMapDatas holds the tutorial maps in index order
        // followed by it.
        eraseMapDataList.Add(LoadOneMap(entry.LevelFile));
        _eraseMapDatas = eraseMapDataList.ToArray();

        // Only the last (main) map decides the coin flag, and InitTargets reads it, so it must be
        // set before that call.
        _isCoinLevel = _eraseMapDatas[_eraseMapDatas.Length - 1].IsCoinLevel();

        InitTargets();
        UpdateBoosters();
        ZLocalizeLabel.SetText(title, "TID_CODE_LEVEL", _levelId);
    }

    public bool HasUsedBooster()
    {
        // Counts a selection even when the booster's stock is zero, unlike GetUsedBoosters.
        for (int i = 0; i < boosterItemList.Count; i++)
        {
            if (boosterItemList[i].selected)
            {
                return true;
            }
        }
        return false;
    }

    public void UseBooster(string id)
    {
        // Selects the matching item only when the booster is unlocked, in stock and not yet
        // selected; a repeat call changes nothing, and UpdateBoosters then saves the choice.
        for (int i = 0; i < boosterItemList.Count; i++)
        {
            bool unlocked = Singleton<ZGameRuntime>.Instance.userData.m3UserData.IsBoosterUnlocked(id);
            long count = Singleton<ZGameRuntime>.Instance.userData.m3UserData.GetBoosterCount(id);
            if (unlocked)
            {
                if (boosterItemList[i].boosterId == id && count > 0 && !boosterItemList[i].selected)
                {
                    boosterItemList[i].selected = true;
                }
            }
        }
        UpdateBoosters();
    }

    private void InitTargets()
    {
        if (_isCoinLevel) return;   // 狗牌关

        if (targets == null) return;

        // Sums each goal's count over all loaded maps, so a goal of 10 in a tutorial map and 20 in
        // the main map shows 30.
        Dictionary<string, int> targetLimits = new Dictionary<string, int>();
        foreach (var eraseMapData in _eraseMapDatas)
        {
            foreach (var target in eraseMapData.targets)
            {
                int count = 0;
                targetLimits.TryGetValue(target.name, out count);
                count += target.count;
                targetLimits[target.name] = count;
            }
        }

        // Slots are filled in dictionary enumeration order; goals beyond the slot count are not
        // shown and spare slots are hidden.
        using (var it = targetLimits.GetEnumerator())
        {
            for (int i = 0; i < targets.Length; ++i)
            {
                if (it.MoveNext())
                {
                    targets[i].root.gameObject.SetActive(true);
                    targets[i].num.text = it.Current.Value.ToString();

                    // The goal name in the map must match a ZLvTarget member name, or Enum.Parse
                    // throws.
                    ZLvTarget goal = (ZLvTarget)Enum.Parse(typeof(ZLvTarget), it.Current.Key);
                    var entry = ZTableManager.Instance.GetM3GoalByID(goal);
                    targets[i].icon.overrideSprite = Singleton<ZResourceManager>.Instance.CreateSync<Sprite>(iconPath + entry.Resource, false);
                    targets[i].icon.transform.localScale = new Vector3(entry.Scale, entry.Scale, entry.Scale);
                }
                else
                {
                    targets[i].root.gameObject.SetActive(false);
                }
            }
        }
    }

    private void UpdateBoosters()
    {
        for (int i = 0; i < preBoosterList.Count; i++)
        {
            // Items are only added, never removed, so repeated calls reuse the same clones index
            // by index.
            if (i >= boosterItemList.Count)
            {
                GameObject boosterGO = Instantiate(boosterTemplate.gameObject, boosterParent);
                ZM3BoosterItem boosterItem = boosterGO.GetComponent<ZM3BoosterItem>();
                // The selection saved by Record is read back.
                boosterItem.selected = PlayerPrefs.GetInt("m3.booster." + preBoosterList[i].Id, 0) == 1;
                boosterGO.SetActive(true);

                boosterItemList.Add(boosterItem);
            }

            boosterItemList[i].UpdateUI(preBoosterList[i]);

            for (int j = 0; j < introHighlights.Length; j++)
            {
                if (introHighlights[j].boosterName == preBoosterList[i].Id)
                {
                    GameObject go  = boosterItemList[i].gameObject;
                    ZIntroHighlight intro = go.GetOrAddComponent<ZIntroHighlight>();
                    ZIntroTargetButton button = go.GetOrAddComponent<ZIntroTargetButton>();

                    // The highlight gets its own copy of the steps, while the button shares the
                    // configured array.
                    List<string> bindIntroSteps = new List<string>();
                    foreach (var item in introHighlights[j].introSteps)
                    {
                        bindIntroSteps.Add(item);
                    }
                    intro.bindIntroSteps = bindIntroSteps;
                    button.bindIntroSteps = introHighlights[j].introSteps;
                }
            }
        }
        // Saving here keeps PlayerPrefs in step with every selection change, since toggling,
        // buying and UseBooster all end in this method.
        Record();
    }

    public void OnClickBooster()
    {
        GetEventComp().Send(GameEvents.PlaySound.Create("m_pre_booster_choose", 1f));

        GameObject selectedGO = EventSystem.current.currentSelectedGameObject;
        int index = -1;
        // Finds the item whose button is the event system's selected object; with no match the
        // click stops after the sound.
        for (int i = 0; i < boosterItemList.Count; ++i)
        {
            if (boosterItemList[i].button.gameObject == selectedGO)
            {
                index = i;
            }
        }
        if (index == -1)
        {
            return;
        }
        // M3UI-86
        boosterItemList[index].ani.Play("UI_Game_Start_booster_click");

        string id = boosterItemList[index].boosterId;
        var boosterEntry = ZTableManager.Instance.GetBoosterByID(id);
        bool unlocked = Singleton<ZGameRuntime>.Instance.userData.m3UserData.IsBoosterUnlocked(id);
        long count = Singleton<ZGameRuntime>.Instance.userData.m3UserData.GetBoosterCount(id);
        if (unlocked)
        {
            // In stock, the click toggles the selection; out of stock, it opens the buy dialog,
            // and a successful purchase selects the item without a second click.
            if (count > 0)
            {
                boosterItemList[index].selected = !boosterItemList[index].selected;
                UpdateBoosters();
            }
            else
            {
                ZM3BuyBoosterDialog dialog = Singleton<ZUIManager>.Instance.PushDialog("Game_Buy_Booster_Dialog") as ZM3BuyBoosterDialog;
                dialog.Init(id, (bool success,int costGem)=>{
                    if (success)
                    {
                        // M3UI-93
                        boosterItemList[index].ani.Play("UI_Game_Start_booster_num");
                        boosterItemList[index].selected = true;
                        UpdateBoosters();
                    }
                });
            }
        }
        else
        {
            // Locked boosters only show a tip naming the level that unlocks them.
            string tips = Singleton<ZLocalizationManager>.Instance.Translate("TID_CODE_UNLOCK_ITEM", boosterEntry.UnlockLevel);
            Singleton<ZEventManager>.Instance.Send(GameEvents.PromptShowTip.Create(tips));
        }
    }

    public void Record()
    {
        // One key per item, "m3.booster." plus its id, set to 1 or 0; UpdateBoosters reads the
        // same key pattern when it creates items.
        for (int i = 0; i < boosterItemList.Count; ++i)
        {
            PlayerPrefs.SetInt("m3.booster." + boosterItemList[i].boosterId, boosterItemList[i].selected ? 1 : 0);
        }
    }

    protected string[] GetUsedBoosters()
    {
        List<string> list = new List<string>();

        // A saved selection whose stock has run out is dropped, so only selected boosters with a
        // positive count reach the level start.
        for (int i = 0; i < boosterItemList.Count; i++)
        {
            long count = Singleton<ZGameRuntime>.Instance.userData.m3UserData.GetBoosterCount(boosterItemList[i].boosterId);
            if (boosterItemList[i].selected && count > 0)
            {
                list.Add(boosterItemList[i].boosterId);
            }
        }
        return list.ToArray();
    }
}
