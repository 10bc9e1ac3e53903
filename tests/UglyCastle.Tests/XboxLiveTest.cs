using System;
using System.Collections;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Xbox;
using Microsoft.Xbox.Foundation;
using WindowsPhone.Xbox;
using XBLivePlugin;

/// <summary>
/// Base of the tests that go through the Xbox Live plug-in as the app shell starts it, after the
/// phone plug-in: the "Overall" board registered, then LivePlugin.Initialize. Nobody is signed in.
/// </summary>
public abstract class XboxLiveTest : PluginTest
{
    /// <summary>The test gamer of the stand-in's xboxlive.txt.</summary>
    protected const ulong GamerXuid = 2533274800000001;

    /// <summary>0x82BC0006: the connection to Xbox was lost.</summary>
    protected const int ConnectionLost = unchecked((int)0x82BC0006);

    protected XboxLiveTest() : this(false)
    {
    }

    protected XboxLiveTest(bool bIsTrialGame) : base(bIsTrialGame)
    {
        ResetPlugIn();
        Leaderboards.AddLeaderboard("Overall", 1);
        LivePlugin.Initialize("WP8 N/A");
    }

    public override void Dispose()
    {
        ResetPlugIn();
        base.Dispose();
    }

    /// <summary>
    /// Undoes what the plug-in keeps between starts (by this test or another that started the app):
    /// LivePlugin.Instance's player and SignedOut handlers, the known boards, the bridge's static
    /// hooks and events, the service's signed-in gamer and the UI block counter.
    /// </summary>
    private static void ResetPlugIn()
    {
        XboxLiveServer.ResetForTest();
        JALVANEXMetroBridge._bMetroBlockUI = 0;
        typeof(ServiceClient).GetField("SignedOut", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(XboxLIVEService.ServiceClient, null);
        if (LivePlugin.Instance != null)
        {
            typeof(LivePlugin).GetField("player", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(LivePlugin.Instance, null);
        }
        ((IList)typeof(Leaderboards).GetField("m_knownLeaderboards", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        foreach (FieldInfo field in typeof(RRGXBoxLiveBridge).GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
        {
            if (typeof(Delegate).IsAssignableFrom(field.FieldType))
            {
                field.SetValue(null, null);
            }
        }
    }

    protected static RRGXBoxLiveBridge Bridge
    {
        get { return RRGXBoxLiveBridge.Instance; }
    }

    /// <summary>The game asks for the sign-in; the UI and app threads run until it has settled.</summary>
    protected static void SignIn()
    {
        Bridge.SignIn();
        Pump(4);
    }

    /// <summary>The salted hash the game knows a gamer by: SHA-256 of the XUID and the three salts, upper-case hex.</summary>
    protected static string HashOf(ulong xuid)
    {
        using (SHA256 sha = SHA256.Create())
        {
            return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(xuid + "12632613461616" + "1341351251253" + "5235235235")));
        }
    }
}
