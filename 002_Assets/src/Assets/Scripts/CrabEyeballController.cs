/*
 * Slides a pupil object to one of five marker transforms over 0.2 s. SetEyeDirection records the
 * start point, the target and the start time, then sets isMovingEyes. Update interpolates linearly
 * each frame until the fraction reaches 1, then snaps to the target and stops.
 */
using UnityEngine;

public class CrabEyeballController : MonoBehaviour 
{
    public enum EyeDirection
    {
		Front,
		Up,
		Down,
		Left,
		Right,
    }
	
    [SerializeField]
    private GameObject pupilParent;
    
	[SerializeField]
	private Transform front;
    [SerializeField]
	private Transform up;
	[SerializeField]
	private Transform down;
	[SerializeField]
	private Transform left;
	[SerializeField]
	private Transform right;
	
    private const float moveTime = 0.2f;

    private Vector3 startPosition = Vector3.zero;
    private Vector3 moveToPosition = Vector3.zero;
    private float startTime;

    private bool isMovingEyes;
	
	/// <summary>
	/// A call during a move starts a new 0.2 s slide from wherever the pupil is at that moment.
	/// </summary>
	public void SetEyeDirection(EyeDirection e)
	{
		switch(e)
		{
		case EyeDirection.Front :
			moveToPosition = front.localPosition;
			break;
		case EyeDirection.Up :
			moveToPosition = up.localPosition;
			break;
		case EyeDirection.Down :
			moveToPosition = down.localPosition;
			break;
		case EyeDirection.Left :
			moveToPosition = left.localPosition;
			break;
		case EyeDirection.Right :
			moveToPosition = right.localPosition;
			break;
		}

		startPosition = pupilParent.transform.localPosition;
		startTime = Time.time;
		isMovingEyes = true;
	}
	
	/// <summary>
	/// This snaps straight to the front marker and leaves isMovingEyes alone, so a slide already in
	/// progress resumes on the next Update.
	/// </summary>
	public void ResetEyes()
	{
		pupilParent.transform.localPosition = front.localPosition;
	}
	
    void Update()
    {
        if (isMovingEyes)
        {
            float timeMoving = (Time.time - startTime);
            // Example: 0.1 s after the call, fracJourney is 0.5 and the pupil sits halfway between
            // start and target.
            float fracJourney = timeMoving / moveTime;

            if (fracJourney < 1.0f)
            {
                pupilParent.transform.localPosition = Vector3.Lerp(startPosition, moveToPosition, fracJourney);
            }
            else
            {
                pupilParent.transform.localPosition = moveToPosition;
                isMovingEyes = false;
            }
        }
    }
}
