// Stand-ins for the WP8 player's bridge types: what joins the player to the page's drawing surface.
namespace BridgeInterface
{
    public interface IBridge
    {
        /// <summary>The page's drawing surface.</summary>
        object Control { get; set; }
    }
}

namespace WinRTBridge
{
    public class WinRTBridge : BridgeInterface.IBridge
    {
        public object Control { get; set; }
    }
}
