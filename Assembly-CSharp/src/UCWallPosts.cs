/*
 * Posts to the player's Facebook feed for three game events: finishing a level, unlocking a
 * kingdom and unlocking anything else. Each formats a localized message and shares it with the
 * same default link and image, doing nothing when the player is not logged in.
 */
using UnityEngine;
using JALVANEXCommon;
public class UCWallPosts
{
    /// <summary>
    /// Shared by every post as the image and click-through link.
    /// </summary>
    static string m_defaultImageURL = "http://ucsvc.example/Images/StoreLogo.png";
    static string m_defaultDestURL = "http://www.game.example";
    static LocalizedString m_finishedLevelTitle = new LocalizedString("Ugly Castle - level {0}");
    static LocalizedString m_finishedLevelMsg = new LocalizedString("Got {0} stars with a {1} point castle!");

    /// <summary>
    /// Title used by both unlock posts, which only vary the message.
    /// </summary>
    static LocalizedString m_title = new LocalizedString("Ugly Castle");
    static LocalizedString m_kingdomUnlockedMsg = new LocalizedString("Unlocked Kingdom {0}!");
    static LocalizedString m_thingUnlockedMsg = new LocalizedString("Unlocked {0}!");


    public static void PostForLevelFinished()
    {
		if (AutoCreatedSingleton<JALVANEXFacebook>.Instance.IsLoggedIn())
        {
			LevelsManager lm = SingletonResource<LevelsManager>.Instance;
            // Title example: level 7 gives "Ugly Castle - level 7" (the level's number counts from
            // 1); the message takes stars then score, e.g. "Got 3 stars with a 1200 point castle!".
            string title = JALVANEXMiscTools.StringFormat(m_finishedLevelTitle, lm.GetContext().CurrentLevel + 1);
            string msg = JALVANEXMiscTools.StringFormat(m_finishedLevelMsg, lm.CurrentStars, lm.CurrentScore);

            AutoCreatedSingleton<JALVANEXFacebook>.Instance.PostMessageWithLinkAndLinkToImage(null, msg, m_defaultDestURL, title, m_defaultImageURL, string.Empty);
        }
    }

    public static void PostForUnlockKingdom(int which)
    {
		if (AutoCreatedSingleton<JALVANEXFacebook>.Instance.IsLoggedIn())
        {
            // Example: which 2 gives "Unlocked Kingdom 2!".
            string msg = JALVANEXMiscTools.StringFormat(m_kingdomUnlockedMsg, which);

            AutoCreatedSingleton<JALVANEXFacebook>.Instance.PostMessageWithLinkAndLinkToImage(null, msg, m_defaultDestURL, m_title, m_defaultImageURL, string.Empty);
        }
    }

    public static void PostForUnlockedSomething(string what)
    {
		if (AutoCreatedSingleton<JALVANEXFacebook>.Instance.IsLoggedIn())
		{
            // The unlocked item's name fills the message, e.g. "Unlocked {what}!" with the name in
            // place.
            string msg = JALVANEXMiscTools.StringFormat(m_thingUnlockedMsg, what);

            AutoCreatedSingleton<JALVANEXFacebook>.Instance.PostMessageWithLinkAndLinkToImage(null, msg, m_defaultDestURL, m_title, m_defaultImageURL, string.Empty);
        }
    }
}
