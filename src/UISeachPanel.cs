/*
 * Holds the text fields of the PVP loading screen. Init looks them up by fixed paths under the
 * app's GUI root, and until Init runs every field is null. This class only finds the fields;
 * callers fill in the texts.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISeachPanel
{
    #region Member


    public Transform Obj;

    public Text TxStatus;

    public Text TxPlayer1UserID;
    public Text TxPlayer1CarName;

    public Text TxPlayer2UserID;
    public Text TxPlayer2CarName;

    #endregion

    #region UnityFlow

    public void Init()
    {
        Obj = GameApp.Instance.transform.Find(@"GUIRoot/Canvas/UILoadingPVPGamePanel");

        TxStatus = Obj.Find(@"Progress/TX_Info").GetComponent<Text>();


        TxPlayer1UserID = Obj.Find(@"Base/TX_Player1").GetComponent<Text>();
        // Each car name text is a child of that player's ID text.
        TxPlayer1CarName = Obj.Find(@"Base/TX_Player1/TX_CarName").GetComponent<Text>();

        TxPlayer2UserID = Obj.Find(@"Base/TX_Player2").GetComponent<Text>();
        TxPlayer2CarName = Obj.Find(@"Base/TX_Player2/TX_CarName").GetComponent<Text>();
    }



    void OnDestroy()
    {
    }
    #endregion

 
}
