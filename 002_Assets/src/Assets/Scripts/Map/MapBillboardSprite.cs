/*
 * On start, tilts the object to 330 degrees about X when ajustAngle is set, and always zeroes its
 * local Z position.
 */
using UnityEngine;

public class MapBillboardSprite : MonoBehaviour 
{
    public bool ajustAngle = true;
	// Use this for initialization
	void Start () 
    {
        if (ajustAngle)
        {
            transform.localEulerAngles = new Vector3(330, 0, 0);
        }
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0);

	}
}
