/*
 * Shows the current room's beauty: once the next room is unlocked, the value plus a mark if the
 * room is decorated; before that, progress toward the next room's beauty threshold as text and a
 * bar.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ZMainBeautyDetailDialog : ZGameDialogBase
{
    [Serializable]
    public class NextRoomLocked
    {
        public GameObject root;
        public RectTransform progressBar;
        public Text beautyDesc;
    };

    [Serializable]
    public class NextRoomUnlocked
    {
        public GameObject root;
        public Text beautyDesc;
        public Image decoratedIcon;
    };

    public NextRoomLocked locked;
    public NextRoomUnlocked unlocked;

    public void Init()
    {
        bool isUnlocked = Singleton<ZGameRuntime>.Instance.userData.ownedHouses.isNextRoomUnlocked();
        locked.root.SetActive(!isUnlocked);
        this.unlocked.root.SetActive(isUnlocked);

        ZRoomData curRoom = Singleton<ZGameRuntime>.Instance.userData.ownedHouses.currentHouse.currentRoom;
        int curBeauty = curRoom.beautyValue;
        if (isUnlocked)
        {
            this.unlocked.beautyDesc.text = curBeauty.ToString();
            this.unlocked.decoratedIcon.gameObject.SetActive(false);
            if (curRoom.decorated)
            {
                this.unlocked.decoratedIcon.gameObject.SetActive(true);
            }
        }
        else
        {
            int nextBeauty = curRoom.entry.BeautyNextRoom;
            // The bar's width is scaled by the fraction reached, e.g. beauty 30 of 120 gives 0.25
            // of its width at that moment, with the text "30 / 120".
            float progressscale = (float)curBeauty / nextBeauty;
            // M3UI-42 Modify
            locked.beautyDesc.text = string.Format("{0} / {1}", curBeauty, nextBeauty);
            locked.progressBar.sizeDelta = new Vector2(locked.progressBar.sizeDelta.x * progressscale, locked.progressBar.sizeDelta.y);
        }
    }
}
