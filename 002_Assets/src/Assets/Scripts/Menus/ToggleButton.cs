using UnityEngine;

// An on/off button of the settings (music, sound effects): DisabledObject is shown over it while the setting is off
public class ToggleButton : MonoBehaviour
{
	public tk2dUIItem UIItem;
	public GameObject DisabledObject;
}
