using EZData;
using UnityEngine;
using Xunit;

public class JALVANEX_PlayerPropertyTests : PluginTest
{
    private static JALVANEX_PlayerProperty<int> Stars()
    {
        JALVANEX_PlayerProperty<int> stars = new JALVANEX_PlayerProperty<int>();
        stars.SetDataKey("lvlNumStars_3", null);
        return stars;
    }

    [Fact]
    public void ValueIsSavedUnderItsKeyAndReadBackAfterARestart()
    {
        JALVANEXPlayer.Instance.CreateNewPlayer("42", false);
        JALVANEX_PlayerProperty<int> stars = Stars();
        int changes = 0;
        stars.OnChange += () => changes++;
        stars.SetValue(2);
        stars.SetValue(2);
        EngineLoop.Frame();
        Assert.Equal(1, changes);
        Assert.Equal("2", JALVANEXPlayer.Instance.PlayerData["lvlNumStars_3"].AsString());

        EngineLoop.Reset();
        JALVANEXPlayer.Instance.LoadLastPlayer();
        Assert.Equal(2, Stars().GetValue());
    }

    [Fact]
    public void AnotherProfileBringsItsOwnValueAndTellsTheListeners()
    {
        JALVANEXPlayer.Instance.CreateNewPlayer("42", false);
        JALVANEX_PlayerProperty<int> stars = Stars();
        stars.SetValue(3);
        int changes = 0;
        stars.OnChange += () => changes++;

        JALVANEXPlayer.Instance.CreateNewPlayer("43", false);
        Assert.Equal(0, stars.GetValue());
        Assert.Equal(1, changes);
    }
}
