/*
 * FriendPinInfo pairs a Facebook id with a level progress number. FriendPin is a map component
 * that holds one such record along with a button, a mesh renderer and an array of position
 * transforms.
 */
using SmartLocalization;
using UnityEngine;

public class FriendPinInfo
{
    public string FacebookId;
    public int LevelProgress;

    public FriendPinInfo() { }

    public FriendPinInfo( string fbId, int levelProg )
    {
        FacebookId = fbId;
        LevelProgress = levelProg;
    }

}

public class FriendPin : MonoBehaviour
{
    public FriendPinInfo PinInfo = new FriendPinInfo();
    public TorriRo.AVtk2dButton Button;
    public MeshRenderer SpriteMesh;
    public Transform[] FriendPositions;
}
