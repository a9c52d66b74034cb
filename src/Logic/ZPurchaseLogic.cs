using UnityEngine;

/// <summary>Keeps the signed-in user's purchase records, opened on IAP_Init.</summary>
public class ZPurchaseLogic : ZLogicBase
{
    ZIAPRecords _records;

    public ZIAPRecords Records
    {
        get { return _records; }
    }

    protected override void registerEvents()
    {
        GetEventComp().Listen<GameEvents.IAP_Init>(evt =>
        {
            _records = new ZIAPRecords();
            _records.Init(evt.userId);
            _records.Load();
            Debug.Log("ZPurchaseLogic: records of " + evt.userId + ": " + _records.IAPRecords.Count);
        });
    }
}
