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
            if (button != null)
            {
                button.onClick.AddListener(() =>
                {
                    var dialog = GetComponentInParent<ZM3StartBaseDialog>();
                    if (dialog != null)
                        dialog.OnClickBooster();
                });
            }
        }

        public void UpdateUI(ZTableBooster.Entry entry)
        {
            boosterId = entry.Id;
            var m3UserData = Singleton<ZGameRuntime>.Instance.userData.m3UserData;
            bool unlocked = m3UserData.IsBoosterUnlocked(boosterId);
            long count = m3UserData.GetBoosterCount(boosterId);
            var item = ZTableManager.Instance.GetItem().entries.Find(e => e.Type == ZUserData.ItemType.BOOSTER && e.TypeParam == boosterId);
            if (icon != null && item != null)
                icon.sprite = Singleton<ZResourceManager>.Instance.CreateSync<Sprite>(item.Icon, false);
            if (countLabel != null)
            {
                countLabel.text = count.ToString();
                countLabel.gameObject.SetActive(unlocked);
            }
            if (lockObj != null)
                lockObj.SetActive(!unlocked);
            if (selectedObj != null)
                selectedObj.SetActive(unlocked && selected);
        }
    }
}
