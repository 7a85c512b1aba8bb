/*
 * Defines a product record and a base purchase controller whose Init and Purchase do nothing and
 * invoke no callback, so filling Products and reporting results is left to derived classes.
 * GetInfo scans Products in order and returns the first entry whose ID matches, or null when none
 * does.
 */
using System;
using System.Collections.Generic;

namespace CenterNS
{
    public class ProductInfo
    {
        public string ProductID;
        public string Price;
    }
    public class PurchaseCtrller
    {
        public bool IsInited;
        public bool RequestSucceed;
        public List<ProductInfo> Products = new List<ProductInfo>();

        public virtual void Init(List<string> productIDs, Action<bool> onCompleted)
        {
        }
        public virtual void Purchase(string productId, Action<bool, string> onResponse)
        {
        }
        public ProductInfo GetInfo(string productID)
        {
            ProductInfo info = null;
            for (int i = 0; i < Products.Count; ++i)
            {
                if (Products[i].ProductID == productID)
                {
                    info = Products[i];
                    break;
                }
            }
            return info;
        }
    }
}
