// Stand-in for the app store's billing (an outside service, not rebuilt): it has no products and
// answers every purchase unpaid.
using System;

namespace CenterNS
{
    public class LocalPurchaseCtrller : PurchaseCtrller
    {
        public override void Purchase(string productId, Action<bool, string> onResponse)
        {
            if (onResponse != null)
            {
                onResponse(false, productId);
            }
        }
    }
}
