/*
 * Shows the player's avatar image through a WWWTexture on the same GameObject. It downloads the
 * image when a profile arrives, checks on Start for a profile that came earlier, and resets the
 * texture on sign-out; it subscribes in Awake and unsubscribes in OnDestroy.
 */
using UnityEngine;

public class RRGXBoxLiveProfilePic : MonoBehaviour
{
    void Awake()
    {
        // The static hooks outlive this component, so OnDestroy removes both handlers to stop them
        // running on a destroyed object.
        RRGXBoxLiveBridge.OnReceiveProfile += OnProfile;
        RRGXBoxLiveBridge.OnSignoutSuccess += OnSignOut;
    }

    void OnDestroy()
    {
        RRGXBoxLiveBridge.OnReceiveProfile -= OnProfile;
        RRGXBoxLiveBridge.OnSignoutSuccess -= OnSignOut;
    }

    void Start()
    {
        if (Application.isEditor)
        {
            // In the editor a fixed sample image is always loaded instead of a profile.
            WWWTexture pictureElement = this.GetComponent<WWWTexture>();
            pictureElement.Download("http://image.part.xboxlive.com/global/t.fffe07d1/tile/0/20001");
        }
        else
        {
            // Catches a profile that arrived before this component subscribed; Exists() keeps the
            // check from creating the bridge.
            if (AutoCreatedSingleton<RRGXBoxLiveBridge>.Exists() && AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.Profile != null)
            {
                OnProfile();
            }
        }
    }


    void OnSignOut()
    {
        WWWTexture pictureElement = this.GetComponent<WWWTexture>();
        pictureElement.ResetTexture();
    }

    void OnProfile()
    {
        WWWTexture pictureElement = this.GetComponent<WWWTexture>();
        // Profile must be non-null here, which the event and the Start check both ensure.
        pictureElement.Download(AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.Profile.AvatarImageUrl);
    }
}
