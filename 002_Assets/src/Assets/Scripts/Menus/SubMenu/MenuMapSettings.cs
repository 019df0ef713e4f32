/*
 * Settings panel for the map. Each button handler plays the press sound, then flips one setting
 * (music or sound-effect mute, Facebook login, notifications, or the parent MenuMap's
 * unlock-all-levels flag) and updates its on-screen state. OnShow reads the same settings back
 * whenever the panel opens, so controls match values changed elsewhere. The contact and privacy
 * buttons hand off to the operating system through Application.OpenURL, the first as a mail link
 * with device details in its body.
 */
using System;
using System.Linq;
using System.Text;
 
using UnityEngine;
using TorriRo;
 
public class MenuMapSettings : BaseSubMenu
{
	// submenu bulk
	public ToggleButton MusicToggle;
    public ToggleButton SfxToggle;
	public ToggleButton UnlockAllLevels;

	public AVtk2dButton CloseButton;
    public AVtk2dButton ContactUsButton;
	public AVtk2dButton FacebookConnectToggle;
    public AVtk2dButton NotificationsToggle;
    public AVtk2dButton PrivacyPolicyButton;

    public LocalisedLabel NotificationsText;
 
	public override void OnInitialize()
	{
		CloseButton.UIItem.OnClick += () =>
        {
            Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
            CloseSubMenu();
		};
 
		// DisabledObject is shown while muted, so it marks the off state; the sound-effects toggle
		// follows the same pattern.
		MusicToggle.UIItem.OnClick += () =>
        {
            Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
            Singleton<SoundController>.Instance.musicIsMuted = !Singleton<SoundController>.Instance.musicIsMuted;
            MusicToggle.DisabledObject.SetActive(Singleton<SoundController>.Instance.musicIsMuted);
		};
 
        SfxToggle.UIItem.OnClick += () =>
        {
            Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
            Singleton<SoundController>.Instance.sfxIsMuted = !Singleton<SoundController>.Instance.sfxIsMuted;
            SfxToggle.DisabledObject.SetActive(Singleton<SoundController>.Instance.sfxIsMuted);
		};

        ContactUsButton.UIItem.OnClick += () =>
        {
            Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
            SendEmail();
        };

        PrivacyPolicyButton.UIItem.OnClick += () =>
        {
            Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
            OpenPrivecyDiscalmer();
        };

        FacebookConnectToggle.UIItem.OnClick += () =>
        {
            Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
            // Login state is read at press time. Logout relabels the button at once, while login
            // relabels only in its callback and only on success, so a failed login leaves the
            // Connect label.
            bool isLoggedIn = AVFacebook.Instance.IsLoggedIn();
            if (isLoggedIn)
            {
                GameData.LogoutFacebookUser();
                tk2dTextMesh[] fbButtonTextMeshes = FacebookConnectToggle.GetComponentsInChildren<tk2dTextMesh>();
                var connectString = Language.Translate("Network.Connect");
                // The button needs at least two child text meshes, since indices 0 and 1 are both
                // written.
                fbButtonTextMeshes[1].text = connectString;
                fbButtonTextMeshes[0].text = connectString;

                Singleton<Analytics>.Instance.RecordFacebookLogout("Map/Settings");
            }
            else
            {
                GameData.LoginFacebookUser((success) => 
                    {
                        if (success)
                        {
                            Singleton<Analytics>.Instance.RecordFacebookLogin("Map/Settings");

                            tk2dTextMesh[] fbButtonTextMeshes = FacebookConnectToggle.GetComponentsInChildren<tk2dTextMesh>();

                            //ugly fix, texts need to be switched around so the shadow goes on properly
                            var disconnectString = Language.Translate("Network.Disconnect");
                            fbButtonTextMeshes[1].text = disconnectString;
                            fbButtonTextMeshes[0].text = disconnectString;
                        }
                    });
            }
        };

        NotificationsToggle.UIItem.OnClick += () =>
        {
            Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
            // The new state is the opposite of the stored one; turning on registers push and local
            // notifications, turning off removes the device token from the server before
            // unregistering push.
            bool turnOn = !Singleton<GameData>.Instance.NotificationsEnabled;
            Singleton<GameData>.Instance.SetNotificationsActive(turnOn);
            NotificationsText.SetKey(turnOn ? "Menus.NotificationsOn" : "Menus.NotificationsOff");

            if (turnOn)
            {
                AVNotificationManager.RegisterPushNotifications();
                AVNotificationManager.RegisterLocalNotifications();
            }
            else
            {
                ServerInterface.Instance.RemovePushToken(AVNotificationManager.GetDeviceToken());
                AVNotificationManager.UnregisterPushNotifications();
            }
        };

		UnlockAllLevels.UIItem.OnClick += () =>
		{
            Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			// parentMenu is cast to MenuMap, so this panel only works under a MenuMap; the chained
			// assignment flips the flag and yields the new value, and the disabled marker shows
			// while levels stay locked.
			bool toggle = ((MenuMap)parentMenu).UnlockAllLevels = !((MenuMap)parentMenu).UnlockAllLevels;
			UnlockAllLevels.DisabledObject.SetActive(!toggle);
		};
	}

    void OpenPrivecyDiscalmer()
    {
        Application.OpenURL("http://studio.example/privacy.php");
    }

    /// <summary>
    /// Builds a mailto link whose subject is the game name followed by the bundle version in
    /// brackets, and whose body lists device name, model, OS, memory and type.
    /// </summary>
    void SendEmail()
    {
        string email = "support@studio.example";

        StringBuilder subjectBuilder = new StringBuilder();
        subjectBuilder.Append("Tropical Trip");
        subjectBuilder.AppendFormat(" ({0})", CurrentBundleVersion.version);

        StringBuilder bodyBuilder = new StringBuilder();
        // Seven newlines leave an empty area at the top of the body, above the device details.
        bodyBuilder.Append("\n\n\n\n\n\n\n");
        bodyBuilder.Append("Device Name: ");
        bodyBuilder.AppendLine(SystemInfo.deviceName);

        bodyBuilder.Append("Device Model: ");
        bodyBuilder.AppendLine(SystemInfo.deviceModel);

        bodyBuilder.Append("Device OS: ");
        bodyBuilder.AppendLine(SystemInfo.operatingSystem);

        bodyBuilder.Append("Device Memory: ");
        bodyBuilder.AppendLine(SystemInfo.systemMemorySize.ToString());

        bodyBuilder.Append("Device Type: ");
        bodyBuilder.AppendLine(SystemInfo.deviceType.ToString());

        Application.OpenURL("mailto:" + email + "?subject=" + EscapeURL(subjectBuilder.ToString()) + "&body=" + EscapeURL (bodyBuilder.ToString()));
    }

    string EscapeURL(string url)
    {
        return WWW.EscapeURL(url).Replace("+", "%20");
    }
 
	/// <summary>
	/// The base is called first, then every control is synced with current state; the Facebook
	/// label reads Disconnect when logged in and Connect otherwise.
	/// </summary>
	public override void OnShow(BaseMenu parent, float delay, Action onShowAction = null)
	{
		base.OnShow(parent, delay, onShowAction);
        SfxToggle.DisabledObject.SetActive(Singleton<SoundController>.Instance.sfxIsMuted);
        MusicToggle.DisabledObject.SetActive(Singleton<SoundController>.Instance.musicIsMuted);
		// Same MenuMap cast as the unlock handler; the marker is active while levels are locked.
		UnlockAllLevels.DisabledObject.SetActive(!((MenuMap)parentMenu).UnlockAllLevels);

        bool turnOn = Singleton<GameData>.Instance.NotificationsEnabled;
        NotificationsText.SetKey(turnOn ? "Menus.NotificationsOn" : "Menus.NotificationsOff"); 

        bool isLoggedIn = AVFacebook.Instance.IsLoggedIn();

        tk2dTextMesh[] fbButtonTextMeshes = FacebookConnectToggle.GetComponentsInChildren<tk2dTextMesh>();

        //ugly fix, texts need to be switched around so the shadow goes on properly
        var connectString = isLoggedIn ? Language.Translate("Network.Disconnect") : Language.Translate("Network.Connect");
        fbButtonTextMeshes[1].text = connectString;
        fbButtonTextMeshes[0].text = connectString;
	}
}
