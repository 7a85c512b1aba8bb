/*
 * Checks that a first start creates a player with money and car 1000, that spending 500 and saving
 * persists, and that SecondStart, run in a new sandbox load sharing only that PlayerPrefs folder,
 * reads back 5500 at version 1.
 */
using CenterNS;
using UnityEngine;
using Xunit;

public class StartTests
{
    /// <summary>Job 1: the startup layout runs to Root.Initialised and Script.Init.</summary>
    [Fact]
    public void FirstStartCreatesThePlayerAndASecondStartLoadsIt()
    {
        if (Sandbox.Enter(this)) return;
        string persistent = TestGame.NewDataRoot();
        TestGame.Boot(false);
        TestGame.Run(1);

        Assert.True(Root.Instance.Initialised);
        Assert.NotNull(Root.Instance.LuaScript);
        Assert.Equal(6000, Center.Data.User.Currency[(int)ShopData.CurrencyType.Money]);
        Assert.True(Center.Data.User.HasCar(1000));
        Assert.True(PlayerPrefs.HasKey(Center.Data.User.Nickname));

        Center.Data.User.ChangeCurrency((int)ShopData.CurrencyType.Money, -500);
        Center.Data.User.Save();
        Sandbox.Run(this, nameof(SecondStart), persistent);
    }

    public void SecondStart(string persistent)
    {
        TestGame.NewDataRoot(persistent);
        TestGame.Boot(false);
        TestGame.Run(1);

        Assert.Equal(5500, Center.Data.User.Currency[(int)ShopData.CurrencyType.Money]);
        Assert.Equal(1, Center.Data.User.Version);
    }
}
