/*
 * Drives a test screen for in-app purchases. Awake finds its widgets by fixed child paths and
 * subscribes to purchase events, whose handlers append text to the receiver panel. The Init button
 * builds one row per product in the IAP store table, and clicking a row sends an IAP_Purchase
 * event. The Restore button asks the store for past purchases and lists the locally saved records
 * that match them. The toggle decides whether a verified purchase is reported back as executed.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using System.Collections.Generic;

public class ZIAPDemo : ZComponentBase
{
    // 商品条目样式
    private GameObject _prefabItem = null;
    private Transform _rootItem = null;
    private InputField _txtInput = null;

    private Toggle _toggleExecute = null;

    // 历史记录文本
    private Text _txtRecord = null;
    private Text _txtReceiver = null;

    // 商品列表
    private List<ShopItem> _shopItemList = new List<ShopItem>(); 

    private void Awake()
    {
        JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver() };

        _rootItem = transform.Find("ShopView/Viewport/Content");
        // The row template is moved out of the list content and hidden, so onClickInit can destroy
        // every row under the content without losing it.
        _prefabItem = _rootItem.Find("item").gameObject;
        _prefabItem.transform.SetParent(transform);
        _prefabItem.SetActive(false);

        _txtInput = transform.Find("btnList/InputField").GetComponent<InputField>();
        _txtRecord = transform.Find("RecordDataView/Viewport/Content/Text").GetComponent<Text>();
        _txtRecord.text = string.Empty;

        _txtReceiver = transform.Find("ReceiverView/Viewport/Content/Text").GetComponent<Text>();
        _txtReceiver.text = string.Empty;

        transform.Find("btnList/btnInit").GetComponent<Button>().onClick.AddListener(onClickInit);

        transform.Find("btnList/btnRestore").GetComponent<Button>().onClick.AddListener(onClickRestore);

        _toggleExecute = transform.Find("btnList/Toggle").GetComponent<Toggle>(); 

        var compEvent = GetEventComp();
        compEvent.Listen<GameEvents.IAP_PurchaseVerifyPending>(onPurchasePendingVerify);
        compEvent.Listen<GameEvents.IAP_PurchaseVerified>(onPurchaseVerified);
        compEvent.Listen<GameEvents.IAP_PurchaseVerifyFail>((GameEvents.IAP_PurchaseVerifyFail evt) =>
        {
            _txtReceiver.text += "IAP_PurchaseVerifyFail";
        });

        compEvent.Listen<GameEvents.IAP_RestoreTransaction_Success>((GameEvents.IAP_RestoreTransaction_Success evt) =>
        {
            _txtReceiver.text += "IAP_RestoreTransaction_Success";
        });
    }

    private void onPurchasePendingVerify(GameEvents.IAP_PurchaseVerifyPending evt)
    {
        _txtReceiver.text += string.Format("IAP_PurchasePendingVerify: productID[{0}], transactionId[{1}], error[{2}]",
            evt.productId, evt.transactionId, evt.error);
    }

    private void onPurchaseVerified(GameEvents.IAP_PurchaseVerified evt)
    {
        _txtReceiver.text += string.Format("IAP_PurchaseVerified: productID[{0}]", evt.productId);
        // Only with the toggle on is the event's onExecuted called, with true; with it off that
        // callback is left uncalled.
        if (_toggleExecute.isOn)
        {
            if (evt.onExecuted != null)
                evt.onExecuted(true);
        }
        else
        {
            Debug.Log("Client skip execute, not goto callback");

        }
    }

    /// <summary>Restores the purchases the store holds and shows the user's records of them.</summary>
    private void onClickRestore()
    {
        // Records are fetched once here and searched inside the restore callback.
        var records = Singleton<ZGameRuntime>.Instance.GetLogic<ZPurchaseLogic>().Records;
        AppStore.Store.Restore(purchases =>
        {
            // Each restore rewrites the record panel; purchases with no local record for their
            // transaction id are left out, and the success event is sent whatever matched, which
            // the Awake listener echoes in the receiver panel.
            _txtRecord.text = string.Empty;
            foreach (var purchase in purchases)
            {
                var record = records.FindIAPRecordByTransactionId(purchase.transactionId);
                if (record != null)
                {
                    _txtRecord.text += record.ToShortString() + "\n";
                }
            }
            GetEventComp().Send(GameEvents.IAP_RestoreTransaction_Success.Create());
        });
    }

    /// <summary>Lists the store table's products, each row buying its product.</summary>
    private void onClickInit()
    {
        foreach (Transform row in _rootItem)
        {
            // Unity's Destroy takes effect at the end of the frame, so the loop still walks every
            // existing row.
            Destroy(row.gameObject);
        }
        _shopItemList.Clear();
        foreach (var entry in ZTableManager.Instance.GetIapStore().entries)
        {
            // shopItem is declared inside the loop, so each row's click handler captures its own
            // product id.
            var shopItem = new ShopItem { productId = entry.GetPlatformIdentifier(), price = entry.Price };
            var row = Instantiate(_prefabItem, _rootItem);
            row.SetActive(true);
            row.transform.Find("id").GetComponent<Text>().text = shopItem.productId;
            row.transform.Find("price").GetComponent<Text>().text = ZLocalizationManager.FormatDecimal(shopItem.price);
            row.GetComponent<Button>().onClick.AddListener(() => GetEventComp().Send(GameEvents.IAP_Purchase.Create(shopItem.productId, "iap_demo")));
            _shopItemList.Add(shopItem);
        }
    }

    private void Update()
    {
    }
}
