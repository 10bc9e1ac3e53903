// Stand-in for the Xbox Live SDK's own error texts (English).
using System.Collections.Generic;

namespace Microsoft.Xbox
{
    public enum StringId
    {
        AnUnknownErrorOccurred,
        SandboxError,
        ServerDisconnected,
        ServerNotAvailable,
        SignInCanceled,
        SystemWasBusy,
        WrongEnvironment
    }

    public static class ResourceLoader
    {
        private static readonly Dictionary<StringId, string> ms_strings = new Dictionary<StringId, string>
        {
            { StringId.AnUnknownErrorOccurred, "An unknown error occurred." },
            { StringId.SandboxError, "This game can't connect to Xbox in this sandbox." },
            { StringId.ServerDisconnected, "The connection to Xbox was lost." },
            { StringId.ServerNotAvailable, "Xbox isn't available right now. Try again later." },
            { StringId.SignInCanceled, "Sign-in was canceled." },
            { StringId.SystemWasBusy, "The system was busy. Try again later." },
            { StringId.WrongEnvironment, "This game is connected to the wrong Xbox environment." }
        };

        public static string GetStringById(StringId id)
        {
            return ms_strings[id];
        }
    }
}
