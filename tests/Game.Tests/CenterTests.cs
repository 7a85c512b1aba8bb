/*
 * Checks the Center layer's user data, shop, ads and common dialogs, and the Logger console, each
 * after a boot from a fresh data root. Buttons are pressed with EngineHost.Click on GameObjects
 * found by path under GameApp, and delayed answers are waited for by running frames. Results are
 * checked in Center.Data.User, in data saved and read back, in the result codes and params handed
 * to callbacks, and in Logger's private queue read by reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CenterNS;
using UnityEngine;
using Xunit;

/// <summary>Jobs 14 to 18: user data, shop, ads, the common dialogs and the log console.</summary>
public class CenterTests
{
    static void BootWithoutTrack()
    {
        TestGame.NewDataRoot();
        TestGame.Boot(false);
        TestGame.Run(0.2f);
    }

    /// <summary>
    /// For a missing path, transform.Find gives null and reading .gameObject then throws, so the
    /// test fails at the lookup.
    /// </summary>
    static GameObject Find(string path)
    {
        return GameApp.Instance.transform.Find(path).gameObject;
    }

    [Fact]
    public void UserDataChecksCurrencyPicksCarsAndKeepsTutorialsAndSignOnThroughASave()
    {
        if (Sandbox.Enter(this)) return;
        BootWithoutTrack();
        UserData user = Center.Data.User;
        int money = (int)ShopData.CurrencyType.Money;

        long need;
        // The starting balance is 6000. Asking for 6000 passes, and asking for 7000 fails with
        // need set to the 1000 short. After spending 1000, 5000 is left.
        Assert.True(user.CheckCurrency(money, 6000, out need));
        Assert.False(user.CheckCurrency(money, 7000, out need));
        Assert.Equal(1000, need);
        user.ChangeCurrency(money, -1000);
        Assert.Equal(5000, user.Currency[money]);

        user.CarList.Add(new CarData { ID = 1001 });
        // Selecting 4242, which the user does not own, is ignored, and 1001 stays selected.
        user.SelectCar(1001);
        user.SelectCar(4242);
        Assert.Equal(1001, user.GetSelectedCarData().ID);
        Assert.True(user.HasCar(1001));
        Assert.False(user.HasCar(4242));
        Assert.Null(user.GetCar(4242));
        // With SelectedCar set directly to 9, GetSelectedCarData is expected to return car 1000.
        user.SelectedCar = 9;
        Assert.Equal(1000, user.GetSelectedCarData().ID);

        Assert.False(user.IsTutorialCompleted(7));
        // Completing the same tutorial twice stores one entry.
        user.CompleteTutorial(7);
        user.CompleteTutorial(7);
        Assert.True(user.IsTutorialCompleted(7));
        Assert.Single(user.TutorialDatas);

        Assert.False(user.HasSignOn());
        DateTime day = new DateTime(2026, 12, 18);
        user.SignOn(day);
        MissionData missions = new MissionData();
        missions.MissionID[1] = 3;
        user.Offline.MissionData.Add(missions);
        // A new UserData loaded with null must read back the currency, cars, tutorials, offline
        // mission data and the exact sign-on day written by Save.
        user.Save();

        UserData loaded = new UserData();
        loaded.Load(null);
        Assert.True(loaded.HasSignOn());
        Assert.Equal(day, loaded.GetSignOnTime());
        Assert.Equal(5000, loaded.Currency[money]);
        Assert.True(loaded.IsTutorialCompleted(7));
        Assert.True(loaded.HasCar(1001));
        Assert.Equal(3, loaded.Offline.MissionData[0].MissionID[1]);
    }

    [Fact]
    public void TheShopBuysWithGameCurrencyRefusesWhatIsNotAffordedAndRealMoneyStaysUnpaid()
    {
        if (Sandbox.Enter(this)) return;
        BootWithoutTrack();
        UIShopDlg shop = ((Script)Root.Instance.LuaScript).ShopDlg;
        int changed = 0;
        // Show(0) opens panel 0. Its first item shows a count of 10 priced at 1000, while panel
        // 1's item shows dashes for price and currency type.
        shop.Show(0, () => changed++);
        Assert.True(shop.Obj.activeSelf);
        Assert.True(shop.Obj.transform.Find("ShopPanel_0").gameObject.activeSelf);
        Assert.Equal("10", shop.Obj.transform.Find("ShopPanel_0/ShopItem_0/ItemCount").GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal("1000", shop.Obj.transform.Find("ShopPanel_0/ShopItem_0/CurrencyCount").GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal("---", shop.Obj.transform.Find("ShopPanel_1/ShopItem_1/CurrencyCount").GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal("--", shop.Obj.transform.Find("ShopPanel_1/ShopItem_1/CurrencyType/IM_2").GetComponent<UnityEngine.UI.Text>().text);

        // Buying item 0-0 spends 1000 (6000 to 5000), adds 10 of currency 1 and calls the change
        // callback once. It also saves, as the reload by nickname shows.
        EngineHost.Click(shop.Obj.transform.Find("ShopPanel_0/ShopItem_0/BT_Buy-0-0").gameObject);
        Assert.Equal(5000, Center.Data.User.Currency[0]);
        Assert.Equal(10, Center.Data.User.Currency[1]);
        Assert.Equal(1, changed);
        Assert.Equal(10, Utility.Instance.LoadData<UserData>(Center.Data.User.Nickname).Currency[1]);

        // Item 0-1 is refused, so money and the change count stay put. A direct Purchase of 10000
        // answers result code 2 without any frame being run.
        EngineHost.Click(shop.Obj.transform.Find("ShopPanel_0/ShopItem_1/BT_Buy-0-1").gameObject);
        int code = -9;
        Center.Controller.Shop.Purchase(0, 10000, ar => code = ar.ResultCode, null);
        Assert.Equal(2, code);
        Assert.Equal(5000, Center.Data.User.Currency[0]);
        Assert.Equal(1, changed);

        shop.Show(1, () => changed++);
        // On panel 1, buying item 1-1 changes no currency and does not call back.
        EngineHost.Click(shop.Obj.transform.Find("ShopPanel_1/ShopItem_1/BT_Buy-1-1").gameObject);
        Assert.Equal(10, Center.Data.User.Currency[1]);
        Assert.Equal(1, changed);

        // Exit hides the shop and also its parent object.
        EngineHost.Click(shop.Obj.transform.Find("BT_Exit").gameObject);
        Assert.False(shop.Obj.activeSelf);
        Assert.False(shop.Obj.transform.parent.gameObject.activeSelf);
    }

    /// <summary>
    /// An ads controller that fails every video request at once with code 1 and counts the
    /// requests.
    /// </summary>
    class FailingAds : AdsCtrller
    {
        public int Requests;

        public override void RequestVideoAd(Action<int> callback)
        {
            Requests++;
            callback(1);
        }
    }

    [Fact]
    public void AdsAnswerOnALaterFrameAndAFailedRequestIsRetriedAfterTheCooldown()
    {
        if (Sandbox.Enter(this)) return;
        BootWithoutTrack();
        List<string> answers = new List<string>();
        AdsManager.Instance.RequestVideoAdCallback = r => answers.Add("request " + r);
        AdsManager.Instance.PlayVideoAdCallback = r => answers.Add("play " + r);
        AdsManager.Instance.PlayBannerAdCallback = r => answers.Add("banner " + r);

        // A request answers only after a frame, and play answers on a later frame. The banner
        // answers only when StopBannerAd is called.
        AdsManager.Instance.StartRequestVideoAdTask();
        Assert.Empty(answers);
        TestGame.Run(TestGame.Frame);
        AdsManager.Instance.PlayVideoAd();
        AdsManager.Instance.PlayBannerAd();
        TestGame.Run(TestGame.Frame);
        Assert.Equal(new[] { "request 0", "play 0" }, answers);
        AdsManager.Instance.StopBannerAd();
        Assert.Equal("banner 0", answers[2]);

        FailingAds failing = new FailingAds();
        // Installs the failing controller, and the first request runs at once.
        Center.Controller.SetController(Center.Controller.Purchase, failing);
        AdsManager.Instance.StartRequestVideoAdTask();
        Assert.Equal(1, failing.Requests);
        // No retry has happened 0.2 s before CheckAdRequestCD elapses, and one has happened 0.2 s
        // after it. Stopping the task stops retries for two more cooldown periods.
        TestGame.Run(AdsManager.Instance.CheckAdRequestCD - 0.2f);
        Assert.Equal(1, failing.Requests);
        TestGame.Run(0.4f);
        Assert.Equal(2, failing.Requests);
        AdsManager.Instance.StopRequestVideoAdTask();
        TestGame.Run(AdsManager.Instance.CheckAdRequestCD * 2);
        Assert.Equal(2, failing.Requests);
    }

    [Fact]
    public void DialogButtonsHideTheDialogAndReturnTheirCodeWithTheCallersParam()
    {
        if (Sandbox.Enter(this)) return;
        BootWithoutTrack();
        UICommonPanel panel = Center.View.CommonPanel;
        List<AsyncResult> answers = new List<AsyncResult>();

        // The fourth label goes to button 1, and clicking button 1 hides the dialog and answers
        // code 1 with the caller's param. The Done button and the shop dialog's button 0 answer 0.
        panel.ShowMessageBoxDlg_YesNo("Title", "Status", "Yes", "No", ar => answers.Add(new AsyncResult(ar.ResultCode, ar.Param)), "p1");
        Assert.True(panel.MessageBoxDlg.Obj.activeSelf);
        Assert.Equal("Title", panel.MessageBoxDlg.TxTitle.text);
        Assert.Equal("No", panel.MessageBoxDlg.TxBt1.text);
        EngineHost.Click(Find("GUIRoot/Canvas/UICommonPanel/MessageBoxDlg/BT_Button1"));
        Assert.False(panel.MessageBoxDlg.Obj.activeSelf);

        panel.ShowMessageBoxDlg_Done("Done", "Status", "OK", ar => answers.Add(new AsyncResult(ar.ResultCode, ar.Param)), "p2");
        EngineHost.Click(Find("GUIRoot/Canvas/UICommonPanel/MessageBoxDlg/BT_ButtonDone"));
        panel.ShowShopMessageBoxDlg_YesNo("Shop", "Status", "Second line", "Buy", "Cancel", ar => answers.Add(new AsyncResult(ar.ResultCode, ar.Param)), "p3");
        Assert.Equal("Second line", panel.ShopMessageBoxDlg.TxStatus1.text);
        EngineHost.Click(Find("GUIRoot/Canvas/UICommonPanel/ShopMessageBoxDlg/BT_Button0"));
        Assert.Equal(new[] { "1 p1", "0 p2", "0 p3" }, answers.ConvertAll(a => a.ResultCode + " " + a.Param));

        string box = "GUIRoot/Canvas/UICommonPanel/MessageBoxDlg/";
        // Each answer opens the next dialog from inside its callback, in the same MessageBoxDlg.
        // After three clicks the title is "4", the dialog opened last, and the final click answers
        // 0 with p5.
        panel.ShowMessageBoxDlg_YesNo("1", "", "Yes", "No", a1 =>
            panel.ShowMessageBoxDlg_YesNo("2", "", "Yes", "No", a2 =>
                panel.ShowMessageBoxDlg_Done("3", "", "OK", a3 =>
                    panel.ShowMessageBoxDlg_Done("4", "", "OK", a4 => answers.Add(new AsyncResult(a4.ResultCode, a4.Param)), "p5"), null), null), null);
        EngineHost.Click(Find(box + "BT_Button1"));
        EngineHost.Click(Find(box + "BT_Button0"));
        EngineHost.Click(Find(box + "BT_ButtonDone"));
        Assert.Equal("4", panel.MessageBoxDlg.TxTitle.text);
        EngineHost.Click(Find(box + "BT_ButtonDone"));
        Assert.Equal("0 p5", answers[3].ResultCode + " " + answers[3].Param);

        // The waiting dialog shows its status in TX_Status and hides again on false.
        panel.ToggleWaittingDlg(true, "Loading");
        Assert.True(panel.WaittingDlg.Obj.activeSelf);
        Assert.Equal("Loading", Find("GUIRoot/Canvas/UICommonPanel/WaittingDlg/TX_Status").GetComponent<UnityEngine.UI.Text>().text);
        panel.ToggleWaittingDlg(false);
        Assert.False(panel.WaittingDlg.Obj.activeSelf);

        UISeachPanel search = Center.View.SeachPanel;
        // The search panel's text fields are the Text components under UILoadingPVPGamePanel.
        Assert.Same(Find("GUIRoot/Canvas/UILoadingPVPGamePanel/Progress/TX_Info").GetComponent<UnityEngine.UI.Text>(), search.TxStatus);
        Assert.Same(Find("GUIRoot/Canvas/UILoadingPVPGamePanel/Base/TX_Player2/TX_CarName").GetComponent<UnityEngine.UI.Text>(), search.TxPlayer2CarName);
    }

    [Fact]
    public void TheLogConsoleCollectsEngineLogsAndItsOwnUpToItsCap()
    {
        if (Sandbox.Enter(this)) return;
        BootWithoutTrack();
        // logQueue is private and static, so it is read by reflection and cleared to start from an
        // empty queue.
        Queue<Log> logs = (Queue<Log>)typeof(Logger).GetField("logQueue", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        logs.Clear();

        // Unity's own warning enters the queue as WARNING with region UnityLog, ahead of the
        // Logger.Error entry with text "boom".
        Debug.LogWarning("careful");
        Logger.Error("boom", "Race");
        Log warning = logs.ToArray()[0];
        Log error = logs.ToArray()[1];
        Assert.Equal(LogLevel.WARNING, warning.Level);
        Assert.Equal("UnityLog", warning.Region);
        Assert.Equal(LogLevel.ERROR, error.Level);
        Assert.Equal("boom", error.Info);

        // Adding 1200 lines to the two above leaves 999 entries with the newest last, so the
        // oldest are dropped once the cap is reached.
        for (int i = 0; i < 1200; i++)
        {
            Logger.Info("line " + i);
        }
        Assert.Equal(999, logs.Count);
        Assert.Equal("line 1199", logs.ToArray()[998].Info);
    }
}
