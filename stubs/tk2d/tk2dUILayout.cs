// Stand-in for 2D Toolkit's tk2dUILayout (written from the game's calls).
using UnityEngine;

public class tk2dUILayout : MonoBehaviour
{
}
