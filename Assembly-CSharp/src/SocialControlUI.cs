/*
 * Shows or hides the sign-in prompts and the leaderboard content to match whether the player is
 * signed in to Facebook, Xbox Live, both or neither. Login-change events from both services and
 * each enabling of the object all lead to the same refresh. The handlers added in Start are
 * removed in OnDestroy.
 */
using UnityEngine;

public class SocialControlUI : MonoBehaviour
{
    public GameObject m_signInFBLabel;
    public GameObject m_signInXBliveLabel;
    public GameObject m_FBbutton;
    public GameObject m_XBLbutton;
    public GameObject m_leaderboardSignedInStuff;
    public GameObject m_leaderboardSignedOutStuff;

    private void Start()
    {
        // facebook callbacks
        JALVANEXFacebook.m_onChangedLoginEvent += CheckSocialLoggedIn;

        // XBox live callbacks
        RRGXBoxLiveBridge.OnSigninSuccess += this.OnXBLogInSuccess;
        RRGXBoxLiveBridge.OnSignoutSuccess += this.OnXBLogOutSuccess;
    }

    private void OnDestroy()
    {
        // facebook callbacks
        JALVANEXFacebook.m_onChangedLoginEvent -= CheckSocialLoggedIn;

        // XBox live callbacks
        RRGXBoxLiveBridge.OnSigninSuccess -= this.OnXBLogInSuccess;
        RRGXBoxLiveBridge.OnSignoutSuccess -= this.OnXBLogOutSuccess;
    }

    private void OnEnable()
    {
        CheckSocialLoggedIn();
    }

    // XBox Live Callbacks
    private void OnXBLogInSuccess(string gamerTag, string hashedXUID)
    {
        CheckSocialLoggedIn();
    }

    private void OnXBLogOutSuccess()
    {
        CheckSocialLoggedIn();
    }

    private void CheckSocialLoggedIn()
    {
        bool fb = AutoCreatedSingleton<JALVANEXFacebook>.Instance.IsLoggedIn();
        bool xbl = AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.IsSignedIn;
        NGUITools.SetActive(m_signInFBLabel, !fb);
        NGUITools.SetActive(m_FBbutton, !fb);
        NGUITools.SetActive(m_signInXBliveLabel, !xbl);
        NGUITools.SetActive(m_XBLbutton, !xbl);
        // The leaderboard needs just one service: with Facebook signed in and Xbox Live not, the
        // Facebook prompt and button hide, the Xbox Live ones show, and the signed-in leaderboard
        // block shows.
        NGUITools.SetActive(m_leaderboardSignedInStuff, fb || xbl);
        NGUITools.SetActive(m_leaderboardSignedOutStuff, !fb && !xbl);
    }
}
