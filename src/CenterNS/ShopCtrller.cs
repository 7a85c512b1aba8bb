/*
 * Spends or adds the currency balances kept in Center.Data.User and routes store purchases through
 * Center.Controller.Purchase. Purchase settles Money and Diamond itself, and takes no action and
 * invokes no callback for the RMB type. PurchaseMoney maps the store result to code 0 or -1. Every
 * handler goes into one shared field, so a newer purchase replaces the handler that an earlier,
 * still pending store purchase will call.
 */
using System;

namespace CenterNS
{
    public class ShopCtrller
    {
        private Action<AsyncResult> _paidHander;
        public void Init()
        {
        }
        public void UnInit()
        {
        }
        public void Purchase(int currencyType, long currencyCount, Action<AsyncResult> onPaid, object param)
        {
            _paidHander = onPaid;
            // 检查用户货币数量是否足够
            if (currencyType != (int)ShopData.CurrencyType.RMB)
            {
                int errorCode = -1;
                // Example: with a balance of 6000, a price of 1500 leaves 4500 and reports 0,
                // while a price of 7000 reports 2 and leaves the balance unchanged.
                if (Center.Data.User.Currency[currencyType] >= currencyCount)
                {
                    // The deduction is not saved here, unlike AddCurrency, which calls Save.
                    Center.Data.User.Currency[currencyType] -= currencyCount;
                    errorCode = 0;
                    if (_paidHander != null)
                    {
                        _paidHander(new AsyncResult(errorCode, param));
                    }
                }
                else
                {
                    errorCode = 2;
                    if (_paidHander != null)
                    {
                        _paidHander(new AsyncResult(errorCode, param));
                    }
                }
            }
        }

        public void PurchaseMoney(string productID, Action<AsyncResult> onPaid, object param)
        {
            _paidHander = onPaid;
            Center.Controller.Purchase.Purchase(productID, (succeeded, pid) =>
            {
                // The product ID returned by the store is not used; only the success flag decides
                // the code.
                AsyncResult result = new AsyncResult(succeeded ? 0 : -1, param);
                if (_paidHander != null)
                {
                    _paidHander(result);
                }
            });
        }

        public void AddCurrency(int currencyType, long currencyCount)
        {
            // There is no bounds check, so a negative count subtracts; the new balance is saved at
            // once.
            Center.Data.User.Currency[currencyType] += currencyCount;
            Center.Data.User.Save();
        }
    }
}
