/*
 * Wraps one Xbox Live user for a game-side bridge. Sign-in, sign-out, profile, friends,
 * achievements and unlocks each start an async operation registered with AsyncOpsManager. Most
 * completions are moved onto the app thread before results go to RRGXBoxLiveBridge. A successful
 * sign-in creates TitleStorage, starts the profile and achievement fetches, and reports the
 * gamertag with a salted SHA-256 hash of the XUID instead of the raw XUID. The last fetched
 * achievement collection is cached and consulted before unlocking. Failures become localized
 * strings through GetErrorString or GetCancelledString, both of which also raise ErrorOccurred.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Microsoft.Xbox;
using System.Security.Cryptography;
using Microsoft.Xbox.Foundation;
using System.Windows.Controls;
using Windows.Storage.Streams;
using Microsoft.Phone.Tasks;
using ValsaVia;

namespace XBLivePlugin
{
    class Player
    {
    	/// <summary>
    	/// Appended to every hashed value by HashIt, in the order salt2, salt3, salt1, as decimal
    	/// text.
    	/// </summary>
    	private static long salt1 = 5235235235;
        private static long salt2 = 12632613461616;
        private static long salt3 = 1341351251253;
    	
        /// <summary>
        /// Source of Identity, Status and all per-user async calls below.
        /// </summary>
        private Microsoft.Xbox.User user = new Microsoft.Xbox.User();
        /// <summary>
        /// Last achievement collection fetched by GetAchievements; null until the first fetch
        /// completes, and read by IsAchievementUnlocked and UnlockAchievement.
        /// </summary>
        private AchievementCollection achievements = null;
        private UserCollection friends;
		/// <summary>
		/// When non-null, replaces the real gamertag in both the sign-in report and the profile.
		/// </summary>
		private string m_DebugGamertag = null;

        static public XBLGenericDelegate OnSignInEvent = null;

		public TitleStorage Storage { get; private set; }
		public event EventHandler<string> ErrorOccurred;

		/// <summary>
		/// Hooks this instance into the bridge so bridge-side requests for friends and unlocks
		/// reach it; sign-out completion sets both hooks back to null.
		/// </summary>
		public Player()
		{
			RRGXBoxLiveBridge._GetFriends = GetFriends;
			RRGXBoxLiveBridge._UnlockAchievement = UnlockAchievement;
		}

        public bool IsSignedIn
        {
            get
            {
                // Any exception while reading Status is reported as not signed in.
                try
                {
                    return user.Status.IsOnline;
                }
                catch
                {
					return false;
                }
            }
		}

		public bool IsSigningIn { get; private set; }

		/// <summary>
		/// Guards SignOut against starting a second sign-out while one is pending.
		/// </summary>
		private bool m_bIsSigningOut = false;

        public ulong XUID
        {
            get
            {
				// Returns 0 when there is no identity, which HashedXUID treats as "no XUID".
				if (user.Identity != null)
				{
					return user.Identity.Xuid;
				}
                return 0;
            }
        }

        private string HashIt(string inString)
        {
            // Output is the SHA-256 digest as 64 uppercase hex characters, because BitConverter
            // gives "AB-CD-..." and the dashes are stripped. For input "7" the hashed text is "7"
            // followed by the digits of salt2, salt3 and salt1.
            HashAlgorithm hashAlgorithm = new SHA256Managed();
            byte[] bytValue = System.Text.Encoding.UTF8.GetBytes(inString + salt2.ToString() + salt3.ToString() + salt1.ToString());
            byte[] bytHash = hashAlgorithm.ComputeHash(bytValue);
            return BitConverter.ToString(bytHash).Replace("-", string.Empty);
        }
		public string HashedXUID
        {
			get
			{
				ulong xuid = XUID;
				// With no usable XUID, returns the hash remembered from the last time one was
				// available, or an empty string if none was stored.
				if (xuid == ulong.MaxValue || xuid == 0)
					return UnityEngine.PlayerPrefs.GetString("lasthxuid", string.Empty);
				var result = HashIt(xuid.ToString());
				// Stored on every read so a later signed-out read can still return it; SignIn's
				// success path calls PlayerPrefs.Save to persist it.
				UnityEngine.PlayerPrefs.SetString("lasthxuid", result);
				return result;
			}
        }

        public override string ToString()
        {
            // Any exception while reading the identity falls through to the signed-out text.
            try
            {
                if (user.Identity != null)
                {
                    return user.Identity.Gamertag + " / " + user.Identity.Xuid.ToString();
                }
            }
            catch
            {
            }
            return "Not signed in";
        }

        /// <summary>
        /// A second call while signing in does nothing; the first raises the block counter, and its
        /// completion lowers it.
        /// </summary>
        public void SignIn()
        {
            if (IsSigningIn)
            {
                return;
            }
			++JALVANEXMetroBridge._bMetroBlockUI;
			IsSigningIn = true;
			try
			{
				// The completion callback may arrive on another thread, so all handling is moved
				// onto the app thread before touching bridge state.
				var op = XboxLIVEService.SignInAsync();
				AsyncOpsManager.Instance.AddOp(op, delegate(Windows.Foundation.IAsyncInfo info)
				{
					WindowsPlugin.RunOnAppThread(delegate()
					{
						switch (info.Status)
						{
						case Windows.Foundation.AsyncStatus.Completed:
							if (op.GetResults() != null)
							{
								// Created before the profile and achievement fetches start.
								Storage = new TitleStorage(this);

								UserIdentity identity = op.GetResults();

								// Both fetches only start here; their results reach the bridge
								// later through _ReceiveProfile and _ReceiveAchievements.
								GetProfile();
								GetAchievements();

								string gamertag = m_DebugGamertag != null ? m_DebugGamertag : identity.Gamertag;

								// Reading HashedXUID here also stores the hash under "lasthxuid",
								// which the Save call below persists.
								RRGXBoxLiveBridge.Instance._OnSignedIn(gamertag, HashedXUID);
                                if (RRGXBoxLiveBridge.OnSigninSuccess != null)
                                    RRGXBoxLiveBridge.OnSigninSuccess(gamertag, HashedXUID);

								if (OnSignInEvent != null)
                                    OnSignInEvent();

                                UnityEngine.PlayerPrefs.Save();
							}
							else
							{
								// A completed operation with no identity is reported as sign-in
								// failure with the gamertag "invalid" and no hash.
								RRGXBoxLiveBridge.Instance._OnSignedIn("invalid", null);
                                if(RRGXBoxLiveBridge.OnSigninFail != null)
                                    RRGXBoxLiveBridge.OnSigninFail(GetCancelledString());
							}
							break;

						case Windows.Foundation.AsyncStatus.Error:
							int hr = info.ErrorCode.HResult;
							// This one HRESULT, when the Metro bridge exists, shows an update
							// popup instead of the plain error. Both choices still report the
							// sign-in error; the second first opens the application's marketplace
							// detail page.
							if (hr == -2101608430 && JALVANEXMetroBridge.Exists())
							{
								JALVANEXMetroBridge.Instance.ShowYesNoPopup(
									Language.Get("Update Required"),
									Language.Get("An update is available! This update is required to connect to the Xbox service.\n\nUpdate Now?"),
									delegate
									{
					                    if (RRGXBoxLiveBridge.Instance != null) RRGXBoxLiveBridge.Instance._OnLiveSigninError(GetErrorString(hr));
									},
									delegate
									{
										MarketplaceDetailTask marketPlaceDetailTask = new MarketplaceDetailTask();
										marketPlaceDetailTask.ContentType = MarketplaceContentType.Applications;
										marketPlaceDetailTask.Show();
					                    if (RRGXBoxLiveBridge.Instance != null) RRGXBoxLiveBridge.Instance._OnLiveSigninError(GetErrorString(hr));
									});
							}
							else
							{
                                if (RRGXBoxLiveBridge.Instance != null) RRGXBoxLiveBridge.Instance._OnLiveSigninError(GetErrorString(hr));
							}
                            break;
						case Windows.Foundation.AsyncStatus.Canceled:
							if(RRGXBoxLiveBridge.OnSigninFail != null)
                            	RRGXBoxLiveBridge.OnSigninFail(GetCancelledString());
							break;
						}
						// Runs after every status, so each sign-in that reaches its callback
						// releases the block counter it raised exactly once.
						--JALVANEXMetroBridge._bMetroBlockUI;

						IsSigningIn = false;
					});
				});
			}
			catch (Exception e)
			{
				// Covers SignInAsync or AddOp throwing synchronously; it still undoes the counter
				// and flag on the app thread, because no callback will come.
				WindowsPlugin.RunOnAppThread(delegate()
				{
                    RRGXBoxLiveBridge.Instance._OnLiveSigninError(GetErrorString(e.HResult));
					--JALVANEXMetroBridge._bMetroBlockUI;
					IsSigningIn = false;
				});
			}
		}

        public void SignOut()
        {
			if (m_bIsSigningOut)
				return;
            // Without an identity there is nothing to sign out, and no failure is reported.
            if (user.Identity != null)
            {
				try
				{
					var op = XboxLIVEService.SignOutAsync();
					// Set only after SignOutAsync returned; the catch below clears it if AddOp
					// throws.
					m_bIsSigningOut = true;
					AsyncOpsManager.Instance.AddOp(op, delegate(Windows.Foundation.IAsyncInfo info)
					{
						// Cleared on the callback's thread before the app-thread hop, so a new
						// SignOut is accepted as soon as the operation ends.
						m_bIsSigningOut = false;

						WindowsPlugin.RunOnAppThread(delegate()
						{
							
							switch (info.Status)
							{
								case Windows.Foundation.AsyncStatus.Completed:
								// Same teardown as OnSignedOut: the bridge hooks and Storage are
								// dropped, so later bridge requests no longer reach this player.
								RRGXBoxLiveBridge._GetFriends = null;
								RRGXBoxLiveBridge._UnlockAchievement = null;
								RRGXBoxLiveBridge.Instance._OnSignOutSuccess();
								Storage = null;
									break;
								case Windows.Foundation.AsyncStatus.Error:
								if(RRGXBoxLiveBridge.OnSignoutFail != null)
									RRGXBoxLiveBridge.OnSignoutFail(GetErrorString(info.ErrorCode.HResult));
									break;

								case Windows.Foundation.AsyncStatus.Canceled:
								if(RRGXBoxLiveBridge.OnSignoutFail != null)
                            		RRGXBoxLiveBridge.OnSignoutFail(GetCancelledString());
									break;
							}
						});
					});
				}
				catch (Exception e)
				{
					m_bIsSigningOut = false;
					WindowsPlugin.RunOnAppThread(delegate()
					{
						if(RRGXBoxLiveBridge.OnSignoutFail != null)
							RRGXBoxLiveBridge.OnSignoutFail(GetErrorString(e.HResult));
					});
				}
            }
        }
		
        public void GetProfile()
        {
			
			try
			{
				var op = user.GetProfileAsync();
				AsyncOpsManager.Instance.AddOp(op, delegate(Windows.Foundation.IAsyncInfo info)
				{
					WindowsPlugin.RunOnAppThread(delegate()
					{
						switch (info.Status)
						{
							case Windows.Foundation.AsyncStatus.Completed:
								// Copies the profile field by field into the bridge's own type;
								// HashedXuid is taken from the current identity.
								UserProfile profile = op.GetResults();
								RRGXBoxLiveBridge.UserProfile results = new RRGXBoxLiveBridge.UserProfile();
								results.AvatarImageUrl           = profile.AvatarImageUrl;
								results.HashedXuid               = HashedXUID;
								results.Bio                      = profile.Bio;
								results.GamerPictureUrl          = profile.GamerPictureUrl;
								results.Gamerscore               = profile.Gamerscore;
								results.Gamertag                 = m_DebugGamertag != null ? m_DebugGamertag : profile.Gamertag;
								results.HasAvatar                = profile.HasAvatar;
								results.Location                 = profile.Location;
								results.Motto                    = profile.Motto;
								results.Name                     = profile.Name;
								results.Reputation               = profile.Reputation;
								results.SmallGamerPictureUrl     = profile.SmallGamerPictureUrl;
								
								RRGXBoxLiveBridge.Instance._ReceiveProfile(results);
								break;
								
								case Windows.Foundation.AsyncStatus.Error:
								// Called only for its side effect of raising ErrorOccurred; the
								// profile path sends nothing to the bridge on failure.
								GetErrorString(info.ErrorCode.HResult);
								break;
								
								case Windows.Foundation.AsyncStatus.Canceled:
		                        GetCancelledString();
								break;
						}
					});
				});
			}
			catch (Exception e)
			{
				WindowsPlugin.RunOnAppThread(delegate()
				{
					GetErrorString(e.HResult);
				});
			}

        }

        public void GetFriends()
        {
 			
			try
			{
				var op = user.GetFriendsAsync();
				AsyncOpsManager.Instance.AddOp(op, delegate(Windows.Foundation.IAsyncInfo info)
				{
					WindowsPlugin.RunOnAppThread(delegate()
					{
						switch (info.Status)
						{
							case Windows.Foundation.AsyncStatus.Completed:
								// Kept in the friends field; each friend's XUID goes through the
								// same salted hash as the player's own, so hashes from both can be
								// matched.
								friends = op.GetResults();
								List<RRGXBoxLiveBridge.UserProfile> lstFriends = new List<RRGXBoxLiveBridge.UserProfile>();
								foreach (User f in friends.Items)
								{
                                    RRGXBoxLiveBridge.UserProfile result = new RRGXBoxLiveBridge.UserProfile();
									result.Gamertag = f.Identity.Gamertag;
									result.HashedXuid = HashIt(f.Identity.Xuid.ToString());
                                    lstFriends.Add(result);
								}
								RRGXBoxLiveBridge.Instance._ReceiveFriends(lstFriends);
								// Returns, rather than breaks, so the null report after the switch
								// is sent only for error, cancel or other statuses.
								return;
								
								case Windows.Foundation.AsyncStatus.Error:
								GetErrorString(info.ErrorCode.HResult);
								break;
								
								case Windows.Foundation.AsyncStatus.Canceled:
		                        GetCancelledString();
								break;
						}
	                    RRGXBoxLiveBridge.Instance._ReceiveFriends(null);
					});
				});
			}
			catch (Exception e)
			{
                // Raises ErrorOccurred on the calling thread; only the null friends report goes
                // through the app thread.
                GetErrorString(e.HResult);
				WindowsPlugin.RunOnAppThread(delegate()
				{
			        RRGXBoxLiveBridge.Instance._ReceiveFriends(null);
				});
			}
        }

		public void GetAchievements()
		{

			try
			{
				// Cache is dropped first so the fetch returns current earned states, which matters
				// when called right after an unlock.
				XboxLIVEService.InvalidateCacheGroup(CacheGroup.Achievement);
				var op = user.GetAchievementsAsync(0, 100, false, null);
				AsyncOpsManager.Instance.AddOp(op, delegate(Windows.Foundation.IAsyncInfo info)
				{
					WindowsPlugin.RunOnAppThread(delegate()
					{
						switch (info.Status)
						{
							case Windows.Foundation.AsyncStatus.Completed:
								achievements = op.GetResults();
								// A completed fetch with no collection is handled like a cancel:
								// busy message plus a null list.
								if(achievements != null)
								{
                                    List<RRGXBoxLiveBridge.Achievement> lstAchievements = new List<RRGXBoxLiveBridge.Achievement>(achievements.Items.Count);
									foreach (Achievement achieve in achievements.Items)
                                    {
                                        RRGXBoxLiveBridge.Achievement result = new RRGXBoxLiveBridge.Achievement();
                                        result.name = achieve.Name;
                                        result.bSecret = achieve.IsSecret;
                                        result.bEarned = achieve.IsEarned;
                                        result.description = achieve.Description;
                                        result.gamerscore = achieve.Gamerscore;
                                        result.id = achieve.Id;
                                        result.pictureUrl = achieve.PictureUrl;
                                        result.lockedDesc = achieve.LockedDescription;
                                        lstAchievements.Add(result);
                                    }

                                    // Earned achievements first, then ascending id. For A(id 3,
                                    // earned), B(id 1, not earned) and C(id 2, earned) the order
                                    // is C, A, B.
                                    lstAchievements.Sort(delegate(RRGXBoxLiveBridge.Achievement x, RRGXBoxLiveBridge.Achievement y){
                                        int earnedCompare = y.bEarned.CompareTo(x.bEarned);
                                        if(earnedCompare != 0)
                                            return earnedCompare;
                                        return x.id.CompareTo(y.id);
                                    });

									RRGXBoxLiveBridge.Instance._ReceiveAchievements(lstAchievements);
								}
								else
                                {
		                            GetCancelledString();
                                    RRGXBoxLiveBridge.Instance._ReceiveAchievements(null);
                                }
								break;
								
								case Windows.Foundation.AsyncStatus.Error:
								GetErrorString(info.ErrorCode.HResult);
                                RRGXBoxLiveBridge.Instance._ReceiveAchievements(null);
								break;
								
								case Windows.Foundation.AsyncStatus.Canceled:
		                        GetCancelledString();
                                RRGXBoxLiveBridge.Instance._ReceiveAchievements(null);
								break;
						}
					});
				});
			}
			catch (Exception e)
			{
				WindowsPlugin.RunOnAppThread(delegate()
				{
                    GetErrorString(e.HResult);
                    RRGXBoxLiveBridge.Instance._ReceiveAchievements(null);
				});
			}
		}

        public void UnlockAchievement(uint achievementID)
        {
			// Uses only the cached collection; with no cache yet, it starts a fetch and lets the
			// unlock proceed.
			if(IsAchievementUnlocked(achievementID))
				return;

			WindowsPlugin.RunOnUIThread(delegate()
			{

				try
				{
					var op = user.UnlockAchievementAsync(achievementID);
					AsyncOpsManager.Instance.AddOp(op, delegate(Windows.Foundation.IAsyncInfo info)
					{
						switch (info.Status)
						{
							case Windows.Foundation.AsyncStatus.Completed:
								// GetAchievements only starts a refresh, so the gamerscore lookup
								// below reads whatever collection is cached at this moment. The
								// score stays 0 when there is none or the id is absent.
								GetAchievements();
								int gamerscore = 0;
								if(achievements != null)
								{
									foreach(Achievement achievement in achievements.Items)
									{
										if(achievement.Id == achievementID)
										{
											gamerscore = achievement.Gamerscore;
											break;
										}
									}
								}
                                LivePlugin.NotifyAchievementUnlocked(achievementID, gamerscore);
								break;
							
							case Windows.Foundation.AsyncStatus.Error:
								GetErrorString(info.ErrorCode.HResult);
								break;
							
							case Windows.Foundation.AsyncStatus.Canceled:
								GetCancelledString();
								break;
						}
					});
				}
				catch (Exception e)
				{
					GetErrorString(e.HResult);
				}
			});

        }

		/// <summary>
		/// A null ErrorCode counts as a successful sign-out and runs the same teardown as SignOut's
		/// completion; otherwise the mapped error goes to OnSignoutFail.
		/// </summary>
		public void OnSignedOut(object sender, SignedOutEventArgs e)
		{
			if(e.ErrorCode == null)
			{
				RRGXBoxLiveBridge._GetFriends = null;
				RRGXBoxLiveBridge._UnlockAchievement = null;
                RRGXBoxLiveBridge.Instance._OnSignOutSuccess();
				Storage = null;
			}
			else
			{
                if(RRGXBoxLiveBridge.OnSignoutFail != null)
					RRGXBoxLiveBridge.OnSignoutFail(GetErrorString(e.ErrorCode.HResult));
			}
		}

		/// <summary>
		/// Cancellation is always shown as the "system was busy" text, and ErrorOccurred is raised
		/// before the string is returned.
		/// </summary>
		private string GetCancelledString()
		{
			string errorString = ResourceLoader.GetStringById(StringId.SystemWasBusy);
			OnErrorOccurred(errorString);
			return errorString;
		}

		/// <summary>
		/// Maps known HRESULTs to localized strings, with several codes sharing one string. For
		/// example, 0x82BC0003 and 0x82BC0007 both give SignInCanceled, and any unlisted code gives
		/// AnUnknownErrorOccurred. The unchecked casts are needed because these hex values exceed
		/// int.MaxValue.
		/// </summary>
		private string GetErrorString(int hresult)
		{
			string errorString = string.Empty;

            switch (hresult)
            {
                case unchecked((int)0x80860003):
					errorString = ResourceLoader.GetStringById(StringId.SystemWasBusy);
                    break;
                case unchecked((int)0x82BC0002):
					errorString = ResourceLoader.GetStringById(StringId.SystemWasBusy);
                    break;
                case unchecked((int)0x82BC0003):
					errorString = ResourceLoader.GetStringById(StringId.SignInCanceled);
                    break;
                case unchecked((int)0x82BC0004):
					errorString = ResourceLoader.GetStringById(StringId.SystemWasBusy);
                    break;
                case unchecked((int)0x82BC0005):
					errorString = ResourceLoader.GetStringById(StringId.SystemWasBusy);
                    break;
                case unchecked((int)0x82BC0006):
					errorString = ResourceLoader.GetStringById(StringId.ServerDisconnected);
                    break;
                case unchecked((int)0x82BC0007):
					errorString = ResourceLoader.GetStringById(StringId.SignInCanceled);
                    break;
                case unchecked((int)0x82BC0008):
					errorString = ResourceLoader.GetStringById(StringId.SystemWasBusy);
                    break;
                case unchecked((int)0x82BC0009):
					errorString = ResourceLoader.GetStringById(StringId.SystemWasBusy);
                    break;
                case unchecked((int)0x82BC000A):
					errorString = ResourceLoader.GetStringById(StringId.ServerNotAvailable);
                    break;
                case unchecked((int)0x82BC000B):
					errorString = ResourceLoader.GetStringById(StringId.WrongEnvironment);
                    break;
                case unchecked((int)0x82BC000C):
					errorString = ResourceLoader.GetStringById(StringId.ServerNotAvailable);
                    break;
                case unchecked((int)0x82BC000D):
					errorString = ResourceLoader.GetStringById(StringId.WrongEnvironment);
                    break;
				case unchecked((int)0x82BC000E):
					errorString = ResourceLoader.GetStringById(StringId.SandboxError);
					break;
                case unchecked((int)0x82BC0012):
					errorString = ResourceLoader.GetStringById(StringId.WrongEnvironment);
                    break;
                default:
					errorString = ResourceLoader.GetStringById(StringId.AnUnknownErrorOccurred);
                    break;
			}

			// Raised for every code, so callers that ignore the return value still surface the
			// error.
			OnErrorOccurred(errorString);
			return errorString;
		}

		private void OnErrorOccurred(string str)
		{
            // Null when nobody subscribed; raised on whatever thread the caller is on.
            if (ErrorOccurred != null)
                ErrorOccurred(this, str);
		}

        /// <summary>
        /// Reports unlocked only when the cached collection holds this id as earned; an unknown id
        /// or missing cache gives false.
        /// </summary>
        bool IsAchievementUnlocked(uint achievementID)
        {
			if(achievements == null)
			{
				GetAchievements();
				return false;
			}
            foreach (Achievement achieve in achievements.Items)
            {
                if(achieve.Id == achievementID)
                {
                    return achieve.IsEarned;
                }
            }
            return false;
        }
    }


    /// <summary>
    /// Signatures for unlock, file download, file upload and argument-less notifications;
    /// XBLGenericDelegate is the type of OnSignInEvent.
    /// </summary>
    public delegate void OnAchievementUnlockedDel(uint id, int score);
    public delegate void OnFileDownloaded(IRandomAccessStream stream, string eTag);
    public delegate void OnFileUploaded(Int32 err);
    public delegate void XBLGenericDelegate();
}
