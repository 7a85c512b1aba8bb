/*
 * Shop version of the yes/no box, with a second status line at TX_Status1. Its ShowYesNo overload
 * sets all three texts and then behaves like the base's, so clicks go through the base handlers
 * and callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIShopMessageBoxDlg : UIMessageBoxDlg
{
    public Text TxStatus1;

    public UIShopMessageBoxDlg(Transform obj) : base(obj)
    {
        TxStatus1 = obj.Find("TX_Status1").GetComponent<Text>();
    }

    public void ShowYesNo(string title, string status, string status1, string bt0, string bt1, System.Action<AsyncResult> onResponse, object param)
    {
        bt0GO.SetActive(true);
        bt1GO.SetActive(true);
        btDoneGO.SetActive(false);

        TxTitle.text = title.ToString();
        TxStatus.text = status.ToString();
        TxStatus1.text = status1.ToString();
        // Button labels are assigned without ToString, so null labels pass here, unlike the title
        // and status lines.
        TxBt0.text = bt0;
        TxBt1.text = bt1;
        _onResponse = onResponse;
        _ar.Param = param;
        if (!Obj.activeSelf)
            Obj.SetActive(true);
    }
}
