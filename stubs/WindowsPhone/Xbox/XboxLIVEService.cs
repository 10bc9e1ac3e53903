// Stand-in for the Xbox Live SDK's service entry point (Microsoft.Xbox.XboxLIVEService and its ServiceClient): sign-in, sign-out and the SignedOut event, cache groups, the Games app.
using System;
using Microsoft.Phone.Tasks;
using Microsoft.Xbox.Foundation;
using Windows.Foundation;
using WindowsPhone.Xbox;

namespace Microsoft.Xbox
{
    public enum CacheGroup
    {
        Achievement
    }

    public enum LaunchAction
    {
        Default
    }

    public sealed class SignedOutEventArgs : EventArgs
    {
        internal SignedOutEventArgs(Exception errorCode)
        {
            ErrorCode = errorCode;
        }

        /// <summary>Null when the sign-out went normally; else why the service signed the user out.</summary>
        public Exception ErrorCode { get; private set; }
    }

    public static class XboxLIVEService
    {
        private static readonly ServiceClient ms_client = new ServiceClient();

        public static ServiceClient ServiceClient
        {
            get { return ms_client; }
        }

        /// <summary>
        /// Shows the sign-in and completes with the signed-in gamer's identity; the answer queued in
        /// XboxLiveServer.SignInAnswers may cancel it or make it fail. A gamer already signed in is
        /// answered at once.
        /// </summary>
        public static IAsyncOperation<UserIdentity> SignInAsync()
        {
            UserIdentity current = XboxLiveServer.SignedIn;
            if (current != null)
            {
                return AsyncOperation<UserIdentity>.Run(() => current);
            }
            SignInAnswer answer = XboxLiveServer.NextSignInAnswer();
            if (answer.Outcome == AsyncStatus.Canceled)
            {
                Console.WriteLine("[Xbox] The sign-in was cancelled.");
                return XboxLiveServer.Canceled<UserIdentity>();
            }
            return AsyncOperation<UserIdentity>.Run(delegate
            {
                if (answer.Outcome == AsyncStatus.Error)
                {
                    Console.WriteLine(string.Format("[Xbox] The sign-in failed with 0x{0:X8}.", answer.HResult));
                    throw new System.Runtime.InteropServices.COMException("The Xbox Live sign-in failed.", answer.HResult);
                }
                return XboxLiveServer.SignIn();
            });
        }

        /// <summary>Signs the gamer out, then raises ServiceClient.SignedOut; fails when nobody is signed in.</summary>
        public static IAsyncAction SignOutAsync()
        {
            UserIdentity gone = null;
            IAsyncAction op = AsyncAction.Run(delegate
            {
                gone = XboxLiveServer.SignOut();
            });
            if (op.Status == AsyncStatus.Completed)
            {
                Console.WriteLine("[Xbox] " + gone.Gamertag + " signed out.");
                ms_client.RaiseSignedOut(null);
            }
            return op;
        }

        /// <summary>Forgets what the SDK keeps of a group, so that the next request reads it from the service.</summary>
        public static void InvalidateCacheGroup(CacheGroup group)
        {
            switch (group)
            {
                case CacheGroup.Achievement:
                    XboxLiveServer.InvalidateAchievements();
                    break;
            }
        }

        /// <summary>Leaves the app for the phone's Games hub; recorded with the other launchers in LaunchedTasks.Log.</summary>
        public static IAsyncAction ShowGamesApplicationAsync(LaunchAction action)
        {
            return AsyncAction.Run(delegate
            {
                LaunchedTasks.Add("Games app: the Xbox Games hub (" + action + ")");
            });
        }
    }
}

namespace Microsoft.Xbox.Foundation
{
    /// <summary>The title's connection to Xbox Live.</summary>
    public sealed class ServiceClient
    {
        internal ServiceClient()
        {
        }

        /// <summary>The title's id, from xboxlive.txt.</summary>
        public uint TitleId
        {
            get { return XboxLiveServer.ReadSettings().TitleId; }
        }

        /// <summary>Raised on the thread that signed the gamer out, when they sign out or the service signs them out.</summary>
        public event EventHandler<SignedOutEventArgs> SignedOut;

        internal void RaiseSignedOut(Exception errorCode)
        {
            EventHandler<SignedOutEventArgs> handler = SignedOut;
            if (handler != null)
            {
                handler(this, new SignedOutEventArgs(errorCode));
            }
        }
    }
}
