/*
 * Holds the Facebook and guest login button references for a title sub-menu.
 */
using UnityEngine;
using TorriRo;

public class MenuTitleGuestLogin : BaseSubMenu
{
    public AVtk2dButton FacebookLoginButton = null;
    public AVtk2dButton GuestLoginButton = null;
}
