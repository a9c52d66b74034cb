using System;
using UnityEngine;
using UnityEngine.UI;

namespace ZMatch3
{
    /// <summary>
    /// Buys one pack of a booster (Num of them for Price gems). The result goes to Init's callback:
    /// (true, gems spent) after a purchase, (false, 0) when closed without one.
    /// </summary>
    public class ZM3BuyBoosterDialog : ZGameDialogBase
    {
        public Text priceLabel;
        public Text numLabel;
        public Button buyButton;
        public Button closeButton;

        string _boosterId;
        Action<bool, int> _onResult;

        void Awake()
        {
            if (buyButton != null)
                buyButton.onClick.AddListener(OnBuy);
            if (closeButton != null)
                closeButton.onClick.AddListener(OnClose);
        }

        public void Init(string boosterId, Action<bool, int> onResult)
        {
            _boosterId = boosterId;
            _onResult = onResult;
            var entry = ZTableManager.Instance.GetBoosterByID(boosterId);
            if (entry == null)
                return;
            if (priceLabel != null)
                priceLabel.text = entry.Price.ToString();
            if (numLabel != null)
                numLabel.text = "x" + entry.Num;
        }

        public void OnBuy()
        {
            var entry = ZTableManager.Instance.GetBoosterByID(_boosterId);
            if (entry == null)
                return;
            GetEventComp().Send(GameEvents.UserCheckAndCostItem.Create(ZUserData.ItemType.GEM, entry.Price, success =>
            {
                if (!success)
                    return;
                Singleton<ZGameRuntime>.Instance.userData.m3UserData.AddBoosterCount(_boosterId, entry.Num);
                Finish(true, entry.Price);
            }, "booster"));
        }

        public override void OnClose()
        {
            Finish(false, 0);
        }

        void Finish(bool success, int costGem)
        {
            var onResult = _onResult;
            _onResult = null;
            base.OnClose();
            if (onResult != null)
                onResult(success, costGem);
        }
    }
}
