using UnityEngine;
using UnityEngine.UI;

namespace ZMatch3
{
    /// <summary>
    /// One booster of the pre-level dialog: icon, count, lock and selection. A tap goes to the
    /// dialog's OnClickBooster, which finds the item by its button.
    /// </summary>
    public class ZM3BoosterItem : MonoBehaviour
    {
        public Animation ani;
        public Button button;
        public Image icon;
        public Text countLabel;
        public GameObject lockObj;
        public GameObject selectedObj;
        public bool selected;
        public string boosterId;

        void Awake()
        {
            button.onClick.AddListener(() => GetComponentInParent<ZM3StartBaseDialog>().OnClickBooster());
        }

        public void UpdateUI(ZTableBooster.Entry entry)
        {
            boosterId = entry.Id;
            var m3UserData = Singleton<ZGameRuntime>.Instance.userData.m3UserData;
            bool unlocked = m3UserData.IsBoosterUnlocked(boosterId);
            var item = ZTableManager.Instance.GetItem().entries.Find(e => e.Type == ZUserData.ItemType.BOOSTER && e.TypeParam == boosterId);
            icon.sprite = Singleton<ZResourceManager>.Instance.CreateSync<Sprite>(item.Icon, false);
            countLabel.text = m3UserData.GetBoosterCount(boosterId).ToString();
            countLabel.gameObject.SetActive(unlocked);
            lockObj.SetActive(!unlocked);
            selectedObj.SetActive(unlocked && selected);
        }
    }
}
