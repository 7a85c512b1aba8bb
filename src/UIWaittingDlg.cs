/*
 * Waiting dialog with one status line. Show sets the text and activates the dialog; Hide clears
 * the text and deactivates it, so a later Show never starts with stale text.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIWaittingDlg 
{
    public GameObject Obj;
    Text TxStatus;

    public UIWaittingDlg(Transform obj)
    {
        Obj     = obj.gameObject;
        TxStatus = obj.Find("TX_Status").GetComponent<Text>();
        TxStatus.text = "";
    }

    public void Show(string info)
    {
        TxStatus.text = info;
        if (!Obj.activeSelf)
        {
            Obj.SetActive(true);
        }
    }

    public void Hide()
    {
        TxStatus.text = "";
        if (Obj.activeSelf)
        {
            Obj.SetActive(false);
        }
    }


}
