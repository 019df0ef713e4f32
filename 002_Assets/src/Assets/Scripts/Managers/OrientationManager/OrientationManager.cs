/*
 * Persistent singleton holding the last non-flat device orientation, starting as portrait. Changes
 * arrive as the orientation number, either as text or as the enum; flat values are ignored,
 * otherwise the stored orientation is updated and subscribers hear first of the new orientation,
 * then of the matching z rotation angle. Other code reads the stored value through GetOrientation,
 * the portrait and landscape checks and GetTransformRotationForOrientation.
 */
using UnityEngine;
using TorriRo;

public class OrientationManager : Singleton<OrientationManager>
{
    public System.Action<float> DeviceHasChangedOrientationAngle;
    public System.Action<eDeviceOrientation> DeviceHasChangedOrientation;
	/// <summary>
	/// Static flag set when the instance is destroyed; nothing here resets it.
	/// </summary>
	public static bool HasDestroyed = false;

    private eDeviceOrientation lastOrientation = eDeviceOrientation.Portrait;

    /// <summary>
    /// The device orientations.
    /// </summary>
    public enum eDeviceOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        Flat = 5,
        FlatUpsideDown = 6
    }

    public void Awake()
    {
        // Keeps the manager alive across scene loads so its stored orientation and subscribers
        // carry over.
        DontDestroyOnLoad(this.gameObject);

        this.lastOrientation = eDeviceOrientation.Portrait;
    }

    /// <summary>
    /// Gets the angle that should be applied to rotate the transform.
    /// </summary>
    public float GetTransformRotationForOrientation()
    {
        // Portrait maps to 0, upside down to 180, landscape left to 270 and landscape right to 90.
        float rotationAngle = 0;

        if (this.lastOrientation == eDeviceOrientation.PortraitUpsideDown)
        {
            rotationAngle = 180;
        }
        else if (this.lastOrientation == eDeviceOrientation.LandscapeLeft)
        {
            rotationAngle = 270;
        }
        else if (this.lastOrientation == eDeviceOrientation.LandscapeRight)
        {
            rotationAngle = 90;
        }

        return rotationAngle;
    }

    public eDeviceOrientation GetOrientation()
    {
        return this.lastOrientation;
    }

    private void OrientationDidChange(string value)
    {
        // Parses the enum's integer from text, e.g. "3" becomes LandscapeLeft; non-numeric text
        // makes int.Parse throw FormatException.
        OrientationDidChange((eDeviceOrientation)int.Parse(value));
    }

    /// <summary>
    /// Ignore flat orientations
    /// </summary>
    private void OrientationDidChange(eDeviceOrientation value)
    {
        // Flat readings keep the previous orientation and send no events.
        if (value == eDeviceOrientation.Flat || value == eDeviceOrientation.FlatUpsideDown)
        {
            return;
        }

        this.lastOrientation = value;

        //Notify of orientation change
        if (this.DeviceHasChangedOrientation != null)
        {
            this.DeviceHasChangedOrientation(value);
        }

        //Notify of orientation angle change
        if (this.DeviceHasChangedOrientationAngle != null)
        {
            float rotationAngle = this.GetTransformRotationForOrientation();
            this.DeviceHasChangedOrientationAngle(rotationAngle);
        }
    }

    public bool IsOrientationPortrait()
    {
        return this.GetOrientation() == eDeviceOrientation.Portrait || this.GetOrientation() == eDeviceOrientation.PortraitUpsideDown;
    }

    public bool IsOrientationLandscape()
    {
        return this.GetOrientation() == eDeviceOrientation.LandscapeLeft || this.GetOrientation() == eDeviceOrientation.LandscapeRight;
    }

	void OnDestroy()
	{
		HasDestroyed = true;
	}
}
