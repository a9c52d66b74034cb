/*
 * Shows a booster's price and pack size from the booster table and runs the purchase through the
 * UserCheckAndCostItem event, so gems are taken before boosters are added. Init must come before
 * OnBuy, which reads the stored entry. Finish clears the stored callback before closing, so at
 * most one result is reported per Init.
 */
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

        ZTableBooster.Entry _entry;
        Action<bool, int> _onResult;

        void Awake()
        {
            buyButton.onClick.AddListener(OnBuy);
            closeButton.onClick.AddListener(OnClose);
        }

        public void Init(string boosterId, Action<bool, int> onResult)
        {
            _entry = ZTableManager.Instance.GetBoosterByID(boosterId);
            _onResult = onResult;
            priceLabel.text = _entry.Price.ToString();
            numLabel.text = "x" + _entry.Num;
        }

        public void OnBuy()
        {
            GetEventComp().Send(GameEvents.UserCheckAndCostItem.Create(ZUserData.ItemType.GEM, _entry.Price, success =>
            {
                // When gems fall short the dialog stays open and reports nothing; the cost handler
                // has already shown its prompt.
                if (!success)
                    return;
                Singleton<ZGameRuntime>.Instance.userData.m3UserData.AddBoosterCount(_entry.Id, _entry.Num);
                Finish(true, _entry.Price);
            }, "booster"));
        }

        public override void OnClose()
        {
            Finish(false, 0);
        }

        void Finish(bool success, int costGem)
        {
            // Taking and clearing the callback first means a second Finish, from a repeated tap or
            // close, finds null and reports nothing.
            var onResult = _onResult;
            _onResult = null;
            base.OnClose();
            if (onResult != null)
                onResult(success, costGem);
        }
    }
}
