/*
 * Wraps the shared dialog layer. The constructor finds the waiting, message box and shop message
 * box children by name and wraps each one, and the methods forward show calls to them. Turning the
 * waiting dialog on first hides all three, so it is the only one shown.
 */
using UnityEngine;

public class UICommonPanel
{
    public UIWaittingDlg    WaittingDlg     ;
    public UIMessageBoxDlg  MessageBoxDlg   ;
    public UIShopMessageBoxDlg  ShopMessageBoxDlg;
    private GameObject      Obj             ;

    public UICommonPanel(Transform obj)
    {
        Obj = obj.gameObject;

        // Children are optional here: a child not found leaves its field null, and the methods
        // below use these fields without a check.
        Transform waittingDlg = obj.Find("WaittingDlg");
        if (waittingDlg != null)
        {
            WaittingDlg = new UIWaittingDlg(waittingDlg);
        }

        Transform messageBoxDlg = obj.Find("MessageBoxDlg");
        if (messageBoxDlg != null)
        {
            MessageBoxDlg = new UIMessageBoxDlg(messageBoxDlg);
        }
        Transform shopMessageBoxDlg = obj.Find("ShopMessageBoxDlg");
        if (shopMessageBoxDlg != null)
        {
            ShopMessageBoxDlg = new UIShopMessageBoxDlg(shopMessageBoxDlg);
        }
    }

    public void ToggleWaittingDlg(bool on, string status = "")
    {
        if (on)
        {
            // Hiding first closes any open message box, along with its pending response, before
            // the waiting text appears.
            HideAll();
            WaittingDlg.Show(status);
        }
        else
            WaittingDlg.Hide();
    }

    public void ShowMessageBoxDlg_YesNo(string title, string status, string bt0, string bt1, System.Action<AsyncResult> onResponse,object param)
    {
        MessageBoxDlg.ShowYesNo(title, status, bt0, bt1, onResponse,param);
    }

    public void ShowShopMessageBoxDlg_YesNo(string title, string status,string status1, string bt0, string bt1, System.Action<AsyncResult> onResponse, object param)
    {
        ShopMessageBoxDlg.ShowYesNo(title, status, status1,bt0, bt1, onResponse, param);
    }

    public void ShowMessageBoxDlg_Done(string title, string status, string btDone, System.Action<AsyncResult> onResponse, object param)
    {
        MessageBoxDlg.ShowDone(title, status, btDone, onResponse, param);
    }

    /// <summary>
    /// Sets each dialog's GameObject inactive directly instead of calling Hide, so the waiting
    /// dialog keeps its status text. The message box button handlers call this, so any response
    /// closes every dialog.
    /// </summary>
    public void HideAll()
    {
        if (WaittingDlg.Obj.gameObject.activeSelf)
        {
            WaittingDlg.Obj.gameObject.SetActive(false);
        }
        if (MessageBoxDlg.Obj.gameObject.activeSelf)
        {
            MessageBoxDlg.Obj.gameObject.SetActive(false);
        }
        if (ShopMessageBoxDlg.Obj.gameObject.activeSelf)
        {
            ShopMessageBoxDlg.Obj.gameObject.SetActive(false);
        }
    }
}
