/*
 * Built by Player on successful sign-in; the constructor keeps no state.
 */
namespace XBLivePlugin
{
    class TitleStorage
    {
        public TitleStorage(Player p)
        {
        }
    }
}
