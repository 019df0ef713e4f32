/*
 * Starts the grid in editor mode when this object starts.
 */
using UnityEngine;
using TorriRo;

public class EditorModeStart : MonoBehaviour 
{


	void Start ()
	{
		GridManager.Instance.StartEditorMode(null);
	}
}
