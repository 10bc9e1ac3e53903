/*
 * Checks the currency singleton against a fresh player profile "42" built in the constructor.
 * Amounts can be added by name or by index, and change listeners see them after a frame. The
 * balance must survive a reload of the saved profile, while unknown names or indexes must leave
 * the profile's keys untouched.
 */
using UnityEngine;
using Xunit;

public class JALVANEXCurrencyTests : EngineTest
{
    public JALVANEXCurrencyTests()
    {
        JALVANEXCurrency.SetupCurrencies(new[] { "coins", "gems" });
        Singleton<JALVANEXCurrency>.CreateInstance();
        JALVANEXPlayer.Instance.CreateNewPlayer("42", false);
    }

    [Fact]
    public void BalanceIsAnnouncedAndKeptInTheSavedProfile()
    {
        int before = -1;
        int after = -1;
        JALVANEXCurrency.Instance.AddChangeDelegate(0, (oldValue, newValue) => { before = oldValue; after = newValue; });
        JALVANEXCurrency.Instance.AddCurrency("coins", 100);
        // Index 0 is "coins", the first name given to SetupCurrencies, so the listener sees 100
        // become 125.
        JALVANEXCurrency.Instance.AddCurrency(0, 25);
        EngineLoop.Frame();
        Assert.Equal(100, before);
        Assert.Equal(125, after);

        EngineLoop.Reset();
        JALVANEXPlayer.Instance.LoadPlayer("42", null);
        Assert.Equal(125, JALVANEXCurrency.Instance.GetCurrencyAmount("coins"));
    }

    [Fact]
    public void UnknownCurrencyLeavesTheProfileAlone()
    {
        JALVANEXCurrency.Instance.AddCurrency("gold", 5);
        JALVANEXCurrency.Instance.AddCurrency(2, 5);
        // Only the profile's own "extra" and "id" keys remain, so neither "gold" nor index 2
        // created an entry.
        Assert.Equal(new[] { "extra", "id" }, JALVANEXPlayer.Instance.PlayerData.AsDictionary().Keys);
    }
}
