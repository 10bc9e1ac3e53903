/*
 * Checks that the bridge opens an address in a web view page inside the app frame, and that
 * closing it returns to the page that was there before. The test hooks its own handler into the
 * internal WebViewModel's m_onWebViewLoaded delegate by reflection, records every loaded address,
 * and removes the handler on disposal.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Phone.Controls;
using ValsaVia;
using ValsaVia.Pages;
using Xunit;

public class WebViewTests : PluginTest
{
    private static readonly Type ms_model = typeof(WindowsPlugin).Assembly.GetType("ValsaVia.WebViewModel");
    private static readonly FieldInfo ms_loaded = ms_model.GetField("m_onWebViewLoaded");
    private readonly object m_model = ms_model.GetProperty("Instance").GetValue(null);
    private readonly List<Uri> m_loads = new List<Uri>();
    private readonly Delegate m_listener;
    private readonly object m_home;

    public WebViewTests()
    {
        Action<bool, Uri> told = (ok, uri) => m_loads.Add(uri);
        // The lambda is rebuilt as the field's own delegate type, which requires that type to take
        // a bool and a Uri. The same instance is kept so that Delegate.Remove can find it later.
        m_listener = Delegate.CreateDelegate(ms_loaded.FieldType, told.Target, told.Method);
        ms_loaded.SetValue(m_model, Delegate.Combine((Delegate)ms_loaded.GetValue(m_model), m_listener));
        // The game's own page stands first in the frame; a bare web view page takes its place here.
        Frame.Navigate(new Uri("/Pages/WebViewPage.xaml", UriKind.Relative));
        Pump();
        // The page shown now is the one that closing the web view must return to.
        m_home = Frame.Content;
    }

    public override void Dispose()
    {
        ms_loaded.SetValue(m_model, Delegate.Remove((Delegate)ms_loaded.GetValue(m_model), m_listener));
        base.Dispose();
    }

    [Fact]
    public void OpensTheAddressInTheWebViewAndClosesBackToTheGame()
    {
        Uri news = new Uri("https://www.example.com/news?from=game&lang=en");
        JALVANEXMetroBridge.OpenURIFrame(news);
        Pump();
        WebViewPage page = Assert.IsType<WebViewPage>(Frame.Content);
        Assert.NotSame(m_home, page);
        Assert.Equal(news, ((WebBrowser)page.FindName("webBrowser1")).Source);
        Assert.Equal(new[] { news }, m_loads);

        JALVANEXMetroBridge.CloseWebFrame();
        Pump();
        Assert.Same(m_home, Frame.Content);
        // Closing must pop the web view off the frame's stack rather than push the earlier page
        // again, so no back entry remains.
        Assert.False(Frame.CanGoBack);
    }

    [Fact]
    public void OpensAnAddressGivenAsTextWhole()
    {
        string news = "https://www.example.com/news?from=game&lang=en#top";
        JALVANEXMetroBridge._OpenURLFrame(news);
        Pump();
        WebViewPage page = Assert.IsType<WebViewPage>(Frame.Content);
        Assert.Equal(new Uri(news), ((WebBrowser)page.FindName("webBrowser1")).Source);
    }
}
