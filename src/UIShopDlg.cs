/*
 * Builds the shop from Center.Data.Shop.ShopItems: one cloned panel per shop group and one cloned
 * item row per entry. It rebuilds whenever ChangedHander fires. Show displays only the requested
 * group's panel and keeps a callback that runs after a successful purchase. Each buy button's name
 * encodes its group and index; OnBtBuy parses them to find the item and start either a real-money
 * or an in-game currency purchase, and a success adds the bought amount.
 */
using UnityEngine;
using UnityEngine.UI;
using CenterNS;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class UIShopDlg {
    public GameObject Obj;
    Transform _shopPanel;
    /// <summary>
    /// Maps a shop group key to its panel. Show throws KeyNotFoundException for a group that has no
    /// entry in the data.
    /// </summary>
    Dictionary<int,GameObject> _panelGos = new Dictionary<int, GameObject>();
    System.Action _onChanged;

    public UIShopDlg(Transform obj)
    {
        Obj = obj.gameObject;
        _shopPanel = obj.Find("ShopPanel");
        // Subscribed before the first build, so later data changes rebuild the panels.
        Center.Data.Shop.ChangedHander += OnDataShopChanged;

        // subscribes to events of UI
        Button exitButton = obj.Find(@"BT_Exit").GetComponent<Button>();
        exitButton.onClick.AddListener(OnBtExit);

        // Builds once right away from whatever data already exists.
        OnDataShopChanged();
    }

    public void Show(int group,System.Action onChanged)
    {
        _onChanged = onChanged;
        foreach (var item in _panelGos)
        {
            if (item.Value.activeSelf)
            {
                item.Value.SetActive(false);
            }
        }
        if (!_panelGos[group].activeSelf)
        {
            _panelGos[group].SetActive(true);
        }
        if (!Obj.activeSelf)
            Obj.SetActive(true);
    }   
    
    public void HideAll()
    {
        foreach (var item in _panelGos)
        {
            if (item.Value.activeSelf)
            {
                item.Value.SetActive(false);
            }
        }
        if (Obj.activeSelf)
            Obj.SetActive(false);


        // Also hides the parent object, closing the container this dialog sits in.
        if (Obj.transform.parent.gameObject.activeSelf)
            Obj.transform.parent.gameObject.SetActive(false);
    }

    void OnDataShopChanged()
    {
        foreach (var p in Center.Data.Shop.ShopItems)
        {
            string objName = "ShopPanel_" + p.Key;
            // A panel with the same name is reused, so a rebuild updates panels instead of
            // duplicating them; a new panel is cloned from the ShopPanel template.
            Transform go = Obj.transform.Find(objName);
            if (go == null)
                go = Utility.Instance.CloneGameObject(Obj.transform, _shopPanel.gameObject, objName).transform;
            int currIndex = p.Key;
            List<ShopData.ShopItem> items = p.Value;
            Transform goItem = go.Find("ShopItem");
            // Rows left over from an earlier, longer list stay as they were.
            for (int i = 0; i < items.Count; i++)
            {
                string itemName = "ShopItem_" + i;
                Transform goItemClone = go.Find(itemName);
                if (goItemClone == null)
                {
                    goItemClone = Utility.Instance.CloneGameObject(go, goItem.gameObject, itemName).transform;
                }
                goItemClone.gameObject.SetActive(true);
                // Only the icon for the current type is turned on. An icon for an earlier type on
                // a reused row stays active.
                Transform itGo = goItemClone.Find("ItemType/IM_" + items[i].ItemType); //根据item的类型修改
                if (itGo != null)
                    itGo.gameObject.SetActive(true);
                Transform icountGo = goItemClone.Find("ItemCount");
                if (icountGo != null)
                {
                    icountGo.GetComponent<Text>().text = items[i].ItemCount.ToString();
                }
                Transform icurrencyGo = goItemClone.Find("CurrencyType/IM_" + items[i].CurrencyType);//根据货币类型修改
                if (icurrencyGo != null)
                {
                    icurrencyGo.gameObject.SetActive(true);
                    // CurrencyType 2 marks real money. For it the texts show the string price
                    // fields in place of the numeric count.
                    if(items[i].CurrencyType==2)
                    {
                        icurrencyGo.GetComponent<Text>().text = items[i].PriceCurrencyType;
                    }
                }
                Transform ccountGo = goItemClone.Find("CurrencyCount");
                if (ccountGo != null)
                {
                    ccountGo.GetComponent<Text>().text = items[i].CurrencyCount.ToString();
                    if (items[i].CurrencyType == 2)
                    {
                        ccountGo.GetComponent<Text>().text = items[i].PriceCurrencyCount;
                    }
                }
                Transform btBuyGo = goItemClone.Find("BT_Buy");
                if (btBuyGo != null)
                {
                    // Renamed to, for example, "BT_Buy-3-1" for group 3, item 1. On a reused row,
                    // Find("BT_Buy") later finds nothing, so listeners are added only on the first
                    // build of each row.
                    btBuyGo.name = "BT_Buy-"+ currIndex + "-" +i;
                    Button btBuy = btBuyGo.GetComponent<Button>();
                    ObjectEventListener.Get(btBuyGo.gameObject).PointerClickHander += OnBtBuy;
                }
            }
            _panelGos[p.Key] = go.gameObject;
        }
    }

    void OnBtExit()
    {
        HideAll();
    }

    void OnBtBuy(PointerEventData ped)
    {
        // Example: "BT_Buy-3-1" becomes "3-1", which splits into group 3 and index 1. pointerPress
        // is the object that took the press.
        string[] iStrs = ped.pointerPress.name.Replace("BT_Buy-", "").Split('-');
        int shopLabel = int.Parse(iStrs[0]);
        int shopIndex = int.Parse(iStrs[1]);
        ShopData.ShopItem item = Center.Data.Shop.ShopItems[shopLabel][shopIndex];
        if (item.CurrencyType == 2)//real money
        {
            // The item is passed as the param and comes back as ar.Param, which the callback reads
            // to know what to add.
            Center.Controller.Shop.PurchaseMoney(item.ProductID, (ar) =>
            {
                ShopData.ShopItem itTemp = (ShopData.ShopItem)ar.Param;
                if (ar.ResultCode == 0)
                {
                    Center.Controller.Shop.AddCurrency(itTemp.ItemType, itTemp.ItemCount);
                    if (_onChanged != null)
                        _onChanged();
                }
            }, item);
            return;
        }
        // Other currency types pay CurrencyCount of that currency. On ResultCode 0, ItemCount of
        // ItemType is added and _onChanged runs.
        Center.Controller.Shop.Purchase(item.CurrencyType, item.CurrencyCount, (ar) =>
        {
            ShopData.ShopItem itTemp = (ShopData.ShopItem)ar.Param;
            if (ar.ResultCode == 0)
            {
                Center.Controller.Shop.AddCurrency(itTemp.ItemType, itTemp.ItemCount);
                if (_onChanged != null)
                    _onChanged();
            }
        }, item);
       
    }

    void ReadData()
    {
        
    }
}
