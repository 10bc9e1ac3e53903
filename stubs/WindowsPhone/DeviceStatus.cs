// Stand-in for Microsoft.Phone.Info. The project names the namespace in a using directive
// (ValsaVia/src/MetroPluginInterface.cs) but calls none of its members, so the class is kept empty:
// it only makes the namespace exist.
namespace Microsoft.Phone.Info
{
    public static class DeviceStatus
    {
    }
}
