// Stand-in for the Xbox Live SDK's users (Microsoft.Xbox.User and its identity, status, profile, friends and achievements), answered from xboxlive.txt and data/xboxlive.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Windows.Foundation;
using WindowsPhone.Xbox;

namespace Microsoft.Xbox
{
    public sealed class UserIdentity
    {
        internal UserIdentity(string gamertag, ulong xuid)
        {
            Gamertag = gamertag;
            Xuid = xuid;
        }

        public string Gamertag { get; private set; }

        public ulong Xuid { get; private set; }
    }

    public sealed class UserStatus
    {
        internal UserStatus(bool isOnline)
        {
            IsOnline = isOnline;
        }

        public bool IsOnline { get; private set; }
    }

    public sealed class UserProfile
    {
        internal UserProfile()
        {
        }

        public string Gamertag { get; internal set; }

        public string Name { get; internal set; }

        public string Bio { get; internal set; }

        public string Location { get; internal set; }

        public string Motto { get; internal set; }

        public int Gamerscore { get; internal set; }

        public double Reputation { get; internal set; }

        public string GamerPictureUrl { get; internal set; }

        public string SmallGamerPictureUrl { get; internal set; }

        public string AvatarImageUrl { get; internal set; }

        public bool HasAvatar { get; internal set; }
    }

    /// <summary>What the service's list calls answer: one page of items.</summary>
    public abstract class ItemCollection<T>
    {
        protected ItemCollection(IReadOnlyList<T> items)
        {
            Items = items;
        }

        public IReadOnlyList<T> Items { get; private set; }
    }

    public sealed class UserCollection : ItemCollection<User>
    {
        internal UserCollection(IReadOnlyList<User> items) : base(items)
        {
        }
    }

    public sealed class Achievement
    {
        internal Achievement(AchievementDefinition definition, bool earned)
        {
            Id = definition.Id;
            Name = definition.Name;
            Description = definition.Description;
            LockedDescription = definition.LockedDescription;
            Gamerscore = definition.Gamerscore;
            IsSecret = definition.IsSecret;
            PictureUrl = definition.PictureUrl;
            IsEarned = earned;
        }

        public uint Id { get; private set; }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public string LockedDescription { get; private set; }

        public int Gamerscore { get; private set; }

        public bool IsSecret { get; private set; }

        public bool IsEarned { get; private set; }

        public string PictureUrl { get; private set; }
    }

    public sealed class AchievementCollection : ItemCollection<Achievement>
    {
        internal AchievementCollection(IReadOnlyList<Achievement> items) : base(items)
        {
        }
    }

    /// <summary>
    /// A gamer. new User() is the phone's own user: its identity is the signed-in gamer's, or null while
    /// nobody is signed in. Friends come as users with their own identity.
    /// </summary>
    public sealed class User
    {
        private readonly UserIdentity m_identity;

        public User()
        {
        }

        internal User(UserIdentity identity)
        {
            m_identity = identity;
        }

        public UserIdentity Identity
        {
            get { return m_identity ?? XboxLiveServer.SignedIn; }
        }

        /// <summary>Online while this user is the gamer signed in on this phone.</summary>
        public UserStatus Status
        {
            get
            {
                UserIdentity identity = Identity;
                UserIdentity signedIn = XboxLiveServer.SignedIn;
                return new UserStatus(identity != null && signedIn != null && identity.Xuid == signedIn.Xuid);
            }
        }

        /// <summary>
        /// The gamer's profile from xboxlive.txt; the gamerscore is the one given there (earned in other
        /// titles) plus this title's earned achievements.
        /// </summary>
        public IAsyncOperation<UserProfile> GetProfileAsync()
        {
            return AsyncOperation<UserProfile>.Run(delegate
            {
                UserIdentity me = RequireSignedInSelf();
                XboxLiveSettings settings = XboxLiveServer.ReadSettings();
                HashSet<uint> earned = XboxLiveServer.EarnedAchievementIds(me.Xuid);
                string baseScore = settings.GamerValue("gamerscore");
                string reputation = settings.GamerValue("reputation");
                string avatar = settings.GamerValue("avatar");
                return new UserProfile
                {
                    Gamertag = me.Gamertag,
                    Name = settings.GamerValue("name"),
                    Bio = settings.GamerValue("bio"),
                    Location = settings.GamerValue("location"),
                    Motto = settings.GamerValue("motto"),
                    Gamerscore = (baseScore.Length == 0 ? 0 : int.Parse(baseScore, CultureInfo.InvariantCulture))
                        + settings.Achievements.Where(a => earned.Contains(a.Id)).Sum(a => a.Gamerscore),
                    Reputation = reputation.Length == 0 ? 0.0 : double.Parse(reputation, CultureInfo.InvariantCulture),
                    GamerPictureUrl = settings.GamerValue("gamerpicture"),
                    SmallGamerPictureUrl = settings.GamerValue("smallgamerpicture"),
                    AvatarImageUrl = avatar,
                    HasAvatar = avatar.Length > 0
                };
            });
        }

        /// <summary>The gamer's friends, as xboxlive.txt lists them.</summary>
        public IAsyncOperation<UserCollection> GetFriendsAsync()
        {
            return AsyncOperation<UserCollection>.Run(delegate
            {
                RequireSignedInSelf();
                List<User> friends = XboxLiveServer.ReadSettings().Friends.Select(f => new User(f)).ToList();
                return new UserCollection(friends);
            });
        }

        /// <summary>
        /// A page of the title's achievements (maxItems from startIndex on), with the gamer's earned
        /// state as last read from the service: what was read stays cached until InvalidateCacheGroup or
        /// sign-out.
        /// </summary>
        public IAsyncOperation<AchievementCollection> GetAchievementsAsync(uint startIndex, uint maxItems, bool earnedOnly, IEnumerable<uint> achievementIds)
        {
            return AsyncOperation<AchievementCollection>.Run(delegate
            {
                UserIdentity me = RequireSignedInSelf();
                return new AchievementCollection(XboxLiveServer.Page(XboxLiveServer.CachedAchievements(me.Xuid), startIndex, maxItems));
            });
        }

        /// <summary>Unlocks one of the title's achievements for the gamer, kept in data/xboxlive/achievements.txt.</summary>
        public IAsyncAction UnlockAchievementAsync(uint achievementId)
        {
            return AsyncAction.Run(delegate
            {
                UserIdentity me = RequireSignedInSelf();
                AchievementDefinition definition = XboxLiveServer.ReadSettings().Achievements.FirstOrDefault(a => a.Id == achievementId);
                if (definition == null)
                {
                    throw new ArgumentException("The title has no achievement " + achievementId + ".", "achievementId");
                }
                lock (XboxLiveServer.Sync)
                {
                    if (XboxLiveServer.EarnedAchievementIds(me.Xuid).Contains(achievementId))
                    {
                        return;
                    }
                    XboxLiveServer.AppendRow("achievements.txt", XboxLiveServer.Text(me.Xuid), achievementId.ToString(CultureInfo.InvariantCulture),
                        DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
                }
                Console.WriteLine("[Xbox] " + me.Gamertag + " unlocked \"" + definition.Name + "\" (" + definition.Gamerscore + "G).");
            });
        }

        /// <summary>The signed-in gamer, when this user is that gamer: the service answers these calls for them alone.</summary>
        private UserIdentity RequireSignedInSelf()
        {
            UserIdentity signedIn = XboxLiveServer.RequireSignedIn();
            if (m_identity != null && m_identity.Xuid != signedIn.Xuid)
            {
                throw new InvalidOperationException("Only the signed-in gamer's own profile, friends and achievements can be asked for.");
            }
            return signedIn;
        }
    }
}
