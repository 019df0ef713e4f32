using UnityEngine;

// Turns its object round its Y axis for ever; ySpeed is in turns per second (negative turns the other way)
public class RotateForever : MonoBehaviour
{
    public float ySpeed = 0.05f;

    void Update()
    {
        transform.Rotate(new Vector3(0f, ySpeed * 360f * Time.deltaTime, 0f));
    }
}
