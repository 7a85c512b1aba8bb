/*
 * A modal box with a title, a status line, and either two choice buttons or one Done button. A
 * show call sets the texts, swaps which buttons are visible, and stores the response callback and
 * a caller param in a reused AsyncResult. A button press hides the whole common panel and calls
 * the stored callback once, with ResultCode 0 for the first button or Done and 1 for the second.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMessageBoxDlg
{
    public GameObject Obj;
    public Text TxTitle;
    public Text TxStatus;
    public Text TxBt0;
    public Text TxBt1;
    public Text TxBtDone;

    protected GameObject bt0GO;
    protected GameObject bt1GO;
    protected GameObject btDoneGO;

    protected System.Action<AsyncResult> _onResponse;

    /// <summary>
    /// One instance reused for every response. Param and ResultCode are overwritten on each show
    /// and click, so a callback that keeps this reference sees later values.
    /// </summary>
    protected AsyncResult _ar = new AsyncResult(0, null);
    

    /// <summary>
    /// Child names are fixed, and a missing child makes construction fail.
    /// </summary>
    public UIMessageBoxDlg(Transform obj)
    {
        Obj = obj.gameObject;
        TxTitle = obj.Find("TX_Title").GetComponent<Text>();
        TxStatus = obj.Find("TX_Status").GetComponent<Text>();
        bt0GO = obj.Find(@"BT_Button0").gameObject;
        bt1GO = obj.Find(@"BT_Button1").gameObject;
        btDoneGO = obj.Find(@"BT_ButtonDone").gameObject;


        Button doneButton= btDoneGO.GetComponent<Button>();
        doneButton.onClick.AddListener(OnBtButtonDone);
        TxBtDone = doneButton.transform.Find("Text").GetComponent<Text>();

        Button button0= bt0GO.GetComponent<Button>();
        button0.onClick.AddListener(OnBtButton0);
        TxBt0 = button0.transform.Find("Text").GetComponent<Text>();
        Button button1 = bt1GO.GetComponent<Button>();
        button1.onClick.AddListener(OnBtButton1);
        TxBt1 = button1.transform.Find("Text").GetComponent<Text>();

    }

    public void ShowYesNo(string title, string status, string bt0, string bt1, System.Action<AsyncResult> onResponse,object param)
    {
        bt0GO.SetActive(true);
        bt1GO.SetActive(true);
        btDoneGO.SetActive(false);

        // Calling ToString on a null argument throws a NullReferenceException.
        TxTitle.text = title.ToString(); 
        TxStatus.text = status.ToString();
        TxBt0.text = bt0.ToString();
        TxBt1.text = bt1.ToString();
        _onResponse = onResponse;
        // Showing again before a click replaces the pending callback, and the earlier one is never
        // called.
        _ar.Param = param;
        if (!Obj.activeSelf)
            Obj.SetActive(true);
    }

    public void ShowDone(string title, string status, string btDone, System.Action<AsyncResult> onResponse, object param)
    {
        bt0GO.SetActive(false);
        bt1GO.SetActive(false);
        btDoneGO.SetActive(true);

        TxTitle.text = title.ToString();
        TxStatus.text = status.ToString();
        TxBtDone.text = btDone.ToString();
        _onResponse = onResponse;
        _ar.Param = param;
        if (!Obj.activeSelf)
            Obj.SetActive(true);
    }


    void OnBtButton0()
    {
        if (Obj.activeSelf)
            Obj.SetActive(false);
		
		// Also closes the other dialogs through the shared panel.
		Center.View.CommonPanel.HideAll();

        if (_onResponse != null)
        {
            // cleared first: the response may show another box with its own callback
            System.Action<AsyncResult> onResponse = _onResponse;
            _onResponse = null;
            // 0 marks the first button, the same code the Done button sends.
            _ar.ResultCode = 0;
            onResponse(_ar);
        }
    }

    void OnBtButton1()
    {
        if (Obj.gameObject.activeSelf)
            Obj.gameObject.SetActive(false);

		Center.View.CommonPanel.HideAll();
		
        if (_onResponse != null)
        {
            System.Action<AsyncResult> onResponse = _onResponse;
            _onResponse = null;
            // 1 is the only code that marks the second button.
            _ar.ResultCode = 1 ;
            onResponse(_ar);
        }
    }

    void OnBtButtonDone()
    {
        if (Obj.gameObject.activeSelf)
            Obj.gameObject.SetActive(false);

		Center.View.CommonPanel.HideAll();
	
        if (_onResponse != null)
        {
            System.Action<AsyncResult> onResponse = _onResponse;
            _onResponse = null;
            _ar.ResultCode = 0;
            onResponse(_ar);
        }
    }
}
