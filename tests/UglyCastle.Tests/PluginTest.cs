using System.Windows.Threading;
using Microsoft.Phone.Controls;
using UnityEngine;
using ValsaVia;

/// <summary>
/// Base of the tests that go through the phone plug-in as the app joins it: the app's frame, the
/// plug-in built and initialised, and the UI and app threads pumped in turn.
/// </summary>
public abstract class PluginTest : EngineTest
{
    protected readonly PhoneApplicationFrame Frame = new PhoneApplicationFrame();
    protected readonly WindowsPlugin Plugin;

    protected PluginTest() : this(false)
    {
    }

    protected PluginTest(bool bIsTrialGame)
    {
        new System.Windows.Application().RootVisual = Frame;
        Plugin = new WindowsPlugin(bIsTrialGame);
        Plugin.Initialize(null);
    }

    /// <summary>Runs the UI thread's queue, then a frame of the app thread, a few times over.</summary>
    protected static void Pump(int times = 3)
    {
        for (int i = 0; i < times; i++)
        {
            Dispatcher.Pump();
            EngineLoop.Frame();
        }
    }
}
