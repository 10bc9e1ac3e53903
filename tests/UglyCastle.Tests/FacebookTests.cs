/*
 * Drives JALVANEXFacebook inside a phone frame against a local answer for Facebook's Graph host.
 * It covers sign-in through a web view, sign-out, fetching friends, and app-request dialogs whose
 * results arrive through static callbacks. The constructor clears leftovers, puts a bare web view
 * page in the frame as home, initialises the plugin and registers the Graph host; each test then
 * checks that the frame is back on that home page. Sessions and sent requests are read back from
 * text files under DataPath. Forget runs both before and after a test because the callbacks,
 * queued answers and flight mode are static.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Phone.Controls;
using ValsaVia.Pages;
using WindowsPhone.Web;
using Xunit;

public class FacebookTests : PluginTest
{
    private readonly object m_home;
    private readonly JALVANEXFacebook m_fb;
    /// <summary>
    /// Stays null until the sign-in callback runs, then holds true or false.
    /// </summary>
    private bool? m_signedIn;
    private string m_token;

    public FacebookTests()
    {
        // Also run at construction, so static state left by any earlier test cannot reach this
        // one.
        Forget();
        // The game's own page stands first in the frame; a bare web view page takes its place here.
        Frame.Navigate(new Uri("/Pages/WebViewPage.xaml", UriKind.Relative));
        Pump();
        // The page shown now is kept so tests can check that every flow returns to it.
        m_home = Frame.Content;
        m_fb = JALVANEXFacebook.Instance;
        m_fb.Init("123456789");
        // The host's part, as the start does: Facebook's Graph answers on this machine.
        UnityEngine.WWW.RegisterHost("graph.facebook.com", FacebookGraph.Answer);
    }

    public override void Dispose()
    {
        Forget();
        base.Dispose();
    }

    /// <summary>The Unity side's static callbacks and the user's answers outlive a test.</summary>
    private static void Forget()
    {
        JALVANEXFacebook._metroOnSignInSuccessDelegate = null;
        JALVANEXFacebook._metroOnSignInFailDelegate = null;
        JALVANEXFacebook.m_onChangedLoginEvent = null;
        JALVANEXFacebook.m_onDialogResult = null;
        FacebookSignInPage.Answers.Clear();
        Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation.FlightMode = false;
    }

    private void SignIn()
    {
        // The call itself must return true; the callback records the outcome and the token it
        // hands back.
        Assert.True(m_fb.LoginWithRequestedPermissions((ok, token) => { m_signedIn = ok; m_token = token; }, "email,user_friends"));
        Pump();
        // A sign-in ends once the user's details have come.
        LocalServer.FramesUntil(() => m_signedIn == false || m_fb.CurrentUser != null);
    }

    private string Sessions()
    {
        string file = Path.Combine(DataPath, "facebook_sessions.txt");
        // Returns empty text until the file exists, so "does not contain" checks hold before any
        // sign-in.
        return File.Exists(file) ? File.ReadAllText(file) : "";
    }

    [Fact]
    public void SignsInInTheWebViewAndHandsTheTokenToTheGame()
    {
        SignIn();
        Assert.True(m_signedIn);
        Assert.StartsWith("EAAStandIn", m_token);
        Assert.Equal(m_token, m_fb.DebugAuthToken);
        // The session line holds the token, the user's id and name, the app id given to Init and
        // the requested permissions, separated by tabs.
        Assert.Contains(m_token + "\t100000000000001\tTest User\t123456789\temail,user_friends\t", Sessions());
        Assert.Same(m_home, Frame.Content);
    }

    [Fact]
    public void DeclinedSignInIsReportedAsAFailure()
    {
        // A queued false answer makes the sign-in page decline; the callback then gets false and
        // the text "Failed" in place of a token.
        FacebookSignInPage.Answers.Enqueue(false);
        SignIn();
        Assert.False(m_signedIn);
        Assert.Equal("Failed", m_token);
        Assert.Same(m_home, Frame.Content);
    }

    [Fact]
    public void SignOutEndsTheSessionInTheWebView()
    {
        SignIn();
        int changed = 0;
        // Counting calls shows that Logout raises the login-changed event exactly once.
        JALVANEXFacebook.m_onChangedLoginEvent = () => changed++;
        m_fb.Logout();
        Pump();
        Assert.Equal(1, changed);
        // Signing out removes the token from the sessions file.
        Assert.DoesNotContain(m_token, Sessions());
        Assert.Same(m_home, Frame.Content);
    }

    [Fact]
    public void FriendsAreOfTheSignedInUserAndAFailedFetchIsReported()
    {
        SignIn();
        bool? fetched = null;
        List<object> friends = null;
        Action<bool, List<object>> done = (ok, list) => { fetched = ok; friends = list; };
        m_fb.GetFriends(done);
        LocalServer.FramesUntil(() => fetched != null);
        Assert.True(fetched);
        Assert.NotEmpty(friends);

        m_fb.Logout();
        Pump();
        fetched = null;
        m_fb.GetFriends(done);
        LocalServer.FramesUntil(() => fetched != null);
        // After sign-out the fetch reports failure and hands back a null list.
        Assert.False(fetched);
        Assert.Null(friends);
    }

    [Fact]
    public void DialogResultIsTheAddressFacebookRedirectsTo()
    {
        SignIn();
        bool? sent = null;
        string result = null;
        JALVANEXFacebook.m_onDialogResult = (ok, url) => { sent = ok; result = url; };
        m_fb.SendAppRequests("100000000000002", "Lives", "Send me a life", "life");
        Pump();
        // The user sends the request: Facebook's dialog page goes on to the redirect address, with
        // the request and its recipient, and keeps the request for the friend.
        Assert.True(sent);
        Assert.StartsWith("https://www.facebook.com/connect/blank.html?request=", result);
        Assert.EndsWith("&to%5B0%5D=100000000000002", result);
        // The stored request line holds the sender's name, the recipient, the data and the
        // message.
        Assert.Contains("\tTest User\t100000000000002\tlife\tSend me a life", File.ReadAllText(Path.Combine(DataPath, "facebook_requests.txt")));
        Assert.Same(m_home, Frame.Content);
    }

    [Fact]
    public void DialogClosedWithBackIsReportedClosed()
    {
        bool? sent = null;
        string result = null;
        JALVANEXFacebook.m_onDialogResult = (ok, url) => { sent = ok; result = url; };
        // Without a network the dialog's page does not load.
        Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation.FlightMode = true;
        m_fb.SendAppRequests("100000000000002", "Lives", "Send me a life", "life");
        Pump();
        // Back closes the dialog that could not load; the callback then gets false and "closed".
        Assert.False(Frame.RaiseBackKeyPress());
        Pump();
        Assert.False(sent);
        Assert.Equal("closed", result);
        Assert.Same(m_home, Frame.Content);
    }

    [Fact]
    public void DialogParametersReachFacebookWhole()
    {
        SignIn();
        m_fb.SendAppRequests("100000000000002", "Lives & help", "Bricks & mortar? Send me a life", "life");
        Pump();
        // The ampersand and question mark must arrive unchanged in the stored message, so the
        // dialog parameters are encoded on the way.
        Assert.Contains("\tlife\tBricks & mortar? Send me a life", File.ReadAllText(Path.Combine(DataPath, "facebook_requests.txt")));
    }

    [Fact]
    public void EachDialogReportsItsResultOnce()
    {
        SignIn();
        int results = 0;
        JALVANEXFacebook.m_onDialogResult = (ok, url) => results++;
        m_fb.SendAppRequests("100000000000002", "Lives", "Send me a life", "life");
        Pump();
        Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation.FlightMode = true;
        m_fb.SendAppRequests("100000000000002", "Lives", "Send me a life", "life");
        Pump();
        Assert.False(Frame.RaiseBackKeyPress());
        Pump();
        Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation.FlightMode = false;
        m_fb.SendAppRequests("100000000000002", "Lives", "Send me a life", "life");
        Pump();
        // Three dialogs were opened: one sent, one closed with back while offline, and one sent
        // again; each reports exactly once, so the count is 3.
        Assert.Equal(3, results);
    }
}
