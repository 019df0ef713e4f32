using UnityEngine;
using TorriRo;

/// <summary>
/// Rotates this object to match the device orientation and follows later changes.
/// </summary>
public class CounterOrientation : MonoBehaviour
{
    public bool InverseRotation = false;

    /// <summary>
    /// Need to set the rotation in Start() because the order of managers at Awake() is non deterministic.
    /// </summary>
    void Start()
    {
        float rotationAngle = OrientationManager.Instance.GetTransformRotationForOrientation();

        if (InverseRotation == true)
        {
            // Inverse turns e.g. 90 into -90.
            rotationAngle *= -1;
        }

        // Rotate adds to the current rotation rather than replacing it.
        this.gameObject.transform.Rotate(0,0,rotationAngle);

        OrientationManager.Instance.DeviceHasChangedOrientationAngle += UpdateOrientation;
    }

    /// <summary>
    /// Applies the new rotation angle and destroys current iTween animations
    /// to avoid residual angles applied to the gameobject.
    /// </summary>
    void UpdateOrientation(float rotationAngle)
    {
        // Every iTween on the object is removed, not only rotations.
        iTween[] tweens = this.GetComponents<iTween>();

        foreach (iTween anim in tweens)
        {
            Destroy(anim);
        }

        if (InverseRotation == true)
        {
            rotationAngle *= -1;
        }

        // iTween needs an active object, so an inactive one snaps straight to the angle.
        if (gameObject.activeInHierarchy == true)
        {
            iTween.RotateTo(gameObject, new Vector3(0, 0, rotationAngle), 0.3f);
        }
        else
        {
            this.gameObject.transform.rotation = Quaternion.identity;
            this.gameObject.transform.Rotate(0, 0, rotationAngle);
        }
    }

    void OnDestroy()
    {
        // Unsubscribing keeps the manager from calling into a destroyed object.
        OrientationManager.Instance.DeviceHasChangedOrientationAngle -= UpdateOrientation;
    }
}
