// Stand-in for 2D Toolkit's tk2dTextMesh (written from the game's calls): keeps the label's state, draws nothing.
using UnityEngine;

public class tk2dTextMesh : MonoBehaviour
{
	public string text = "";
	public Color color = Color.white;
	public Vector3 scale = Vector3.one;
	public int maxChars = 16;

	public void Commit()
	{
	}
}
