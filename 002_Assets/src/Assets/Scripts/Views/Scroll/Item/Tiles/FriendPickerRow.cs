/*
 * Groups one row's HelpFriendTile entries with its tk2d UI layout.
 */
using UnityEngine;
using TorriRo;

public class FriendPickerRow : MonoBehaviour
{

    public HelpFriendTile[] friendTiles;

    public tk2dUILayout uiLayout;

}
