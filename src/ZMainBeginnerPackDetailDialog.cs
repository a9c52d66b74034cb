/*
 * Pack list dialog: Start pairs table entries with item slots by index and hides unused slots,
 * closes itself once a purchase is verified, and OnClose announces the close before closing.
 */
using UnityEngine;

public class ZMainBeginnerPackDetailDialog : ZGameDialogBase
{
    public ZBeginnerPackItem[] items;

    void Start()
    {
        var entries = ZGameTableTools.GetBeginnerPackEntries();
        for (int i = 0; i < entries.Length && i < items.Length; ++i)
        {
            var entry = entries[i];
            var item = items[i];
            // M3UI 99
            item.Init(entry, "pop_up");
        }
        // Starting at the entry count, slots past the last entry are hidden.
        for (int i = entries.Length; i < items.Length; ++i)
        {
            items[i].gameObject.SetActive(false);
        }

        GetEventComp().Listen<GameEvents.IAP_PurchaseVerified>(evt =>
        {
            if(this.gameObject != null)
            {
                OnClose();
            }
        });
    }

    public void Init()
    {

    }

    public override void OnClose()
    {
        GetEventComp().Send(GameEvents.BeginnerPackDialogClosed.Create());
        base.OnClose();
    }
}
