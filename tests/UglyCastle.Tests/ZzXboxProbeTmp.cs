using System;
using System.IO;
using System.Linq;
using WindowsPhone.Xbox;
using Xunit;
using Xunit.Abstractions;

public class ZzXboxProbeTmp : XboxLiveTest
{
    private readonly ITestOutputHelper o;
    public ZzXboxProbeTmp(ITestOutputHelper o) { this.o = o; }

    [Fact]
    public void Cancel()
    {
        XboxLiveServer.SignInAnswers.Enqueue(SignInAnswer.Cancel);
        SignIn();
        o.WriteLine("status after cancel " + Bridge.Status);
        SignIn();
        o.WriteLine("status after 2nd " + Bridge.Status);
    }

    [Fact]
    public void TakeOver()
    {
        RRGXBoxLiveBridge.OnSigninSuccess += JALVANEXPlayer.Instance.OnXBLogIn;
        var def = new JALVANEXAchievements.AchievementDef(5, 25);
        var p = JALVANEXPlayer.Instance;
        p.CreateNewPlayer("0", false);
        def.Add(3);
        p.SaveData();
        o.WriteLine("saved extra " + p.PlayerExtra["achieve___default_5"].AsInt());
        int changed = 0;
        Action a = () => changed++;
        JALVANEXPlayer.OnPlayerChanged += a;
        SignIn();
        o.WriteLine("block " + JALVANEXMetroBridge._bMetroBlockUI + " ach " + def.GetCurrentVal() + " extra " + p.PlayerExtra["achieve___default_5"].AsInt());
        p.CreateNewPlayer("x", false);
        o.WriteLine("changed after later create " + changed);
        JALVANEXPlayer.OnPlayerChanged -= a;
        JALVANEXAchievements.GetAchievements().Clear();
    }

    [Fact]
    public void SignOutTwice()
    {
        int n = 0;
        RRGXBoxLiveBridge.OnSignoutSuccess += () => n++;
        SignIn();
        Bridge.SignOut();
        Pump();
        o.WriteLine("signout notifications " + n);
    }

    [Fact]
    public void ServiceErrorSignOut()
    {
        SignIn();
        XboxLiveServer.SignOutUser(ConnectionLost);
        o.WriteLine("status " + Bridge.Status + " hook " + (RRGXBoxLiveBridge._UnlockAchievement != null));
        SignIn();
        o.WriteLine("status after resign " + Bridge.Status);
    }
}
