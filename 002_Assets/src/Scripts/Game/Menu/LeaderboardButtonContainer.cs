/*
 * Pairs a text mesh with a button, as references set in the inspector; it has no behaviour of its
 * own.
 */
using UnityEngine;
using TorriRo;

public class LeaderboardButtonContainer : MonoBehaviour {
	public tk2dTextMesh Text;
	public AVtk2dButton Button;
}
