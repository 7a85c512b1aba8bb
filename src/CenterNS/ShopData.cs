/*
 * Describes the shop: the currency kinds, a shop item record, and a dictionary of item lists keyed
 * by an int. The currency values 0 to 2 double as indices into UserData.Currency, so their numbers
 * must stay in step with its three entries. Init does nothing, so ShopItems starts empty.
 */
namespace CenterNS
{
    using System;
    using System.Collections.Generic;


    /// <summary>
    /// 商店数据
    /// </summary>
    [Serializable]
    public class ShopData
    {
        public enum CurrencyType
        { 
            Money = 0,
            Diamond = 1,
            RMB = 2
        }

        public class ShopItem
        { 
            public int ItemType;
            public long ItemCount;
            public int CurrencyType;
            public long CurrencyCount;

            public string ProductID;
            /// <summary>
            /// These placeholder texts appear in ToString while no other value is assigned.
            /// </summary>
            public string PriceCurrencyType = "--";
            public string PriceCurrencyCount = "---";
            public override string ToString()
            {
                return string.Format("ShopItem : [ItemType : {0}, ItemCount : {1}, CurrencyType : {2}, CurrencyCount : {3}, ProductID : {4}, PriceCurrencyType : {5}, PriceCurrencyCount : {6}]",
                    ItemType, ItemCount, CurrencyType, CurrencyCount, ProductID, PriceCurrencyType, PriceCurrencyCount);
            }
        }
        /// <summary>
        /// 数据发生改变
        /// </summary>
        public Action ChangedHander;

        public Dictionary<int, List<ShopItem>> ShopItems = new Dictionary<int, List<ShopItem>>();


        public void Init()
        {
        }
    }
}
