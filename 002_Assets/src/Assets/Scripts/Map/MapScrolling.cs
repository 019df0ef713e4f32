/*
 * Scrolls the map by dragging along the camera rail's local Y, with rubber-band overscroll past
 * minScroll and maxScroll, momentum after release and a tweened snap-back. Update tracks one
 * finger in UpdateTouches and, while it is down, moves the rail toward the drag target in
 * UpdateScrolling, storing the last three frame deltas. On release, EndTouch turns their average
 * into momentum, and UpdateEaseOut decays it each frame until the rail stops or snaps back. It
 * also counter-rotates the map camera whenever the orientation manager reports a device turn.
 */
using UnityEngine;
using TorriRo;

public class MapScrolling : MonoBehaviour
{
    public GameObject CameraRail;
    public Camera MapCamera;

    public float ScrollSpeedMultiplier = 1.5f;
    public float maxScrollSpeed = 1.2f;
    public float SlideResistance = 10.0f;
    public float snapBackTime = 1.0f;

    public float minScroll = -18.0f;
    public float maxScroll = 48.0f;

    private bool m_touchIsDown;
    private Vector3 touchStartPosition = Vector3.zero;
    private Vector3 touchCurrentPosition;
    private Vector3 railStartPosition;

    private int activeTouchId = -1;

    private bool easeOutActive;

    private float[] lastDistance = new float[3];

    private int arrayIndex = 0;

    private float resultScrollDistance = 0;

    private bool scrollingEnabled = true;
    private float railTargetPos;
    /// <summary>
    /// A fixed step taken from the target frame rate, not from the real frame time; e.g. at 60 fps
    /// with interpSpeed 9 the rail covers 9/60, or 15%, of the remaining gap each frame.
    /// </summary>
    float targetFrameTime = 1.0f / Application.targetFrameRate;
    float interpSpeed = 9.0f;

    /// <summary>
    /// When false, new touches are ignored, but momentum that is already running still plays out.
    /// </summary>
    public bool ScrollingEnabled
    {
        get { return scrollingEnabled; }
        set { scrollingEnabled = value; }
    }

    // Use this for initialization
    void Start()
    {
        // Applies the orientation's Z counter-rotation instantly on start; later turns are tweened
        // by UpdateOrientation.
        MapCamera.transform.Rotate(0, 0, - Singleton<OrientationManager>.Instance.GetTransformRotationForOrientation());
        Singleton<OrientationManager>.Instance.DeviceHasChangedOrientation += UpdateOrientation;
    }

    /// <summary>
    /// Same mapping as CenterCameraOnLocalPosition, but without moving anything; e.g. a level at y
    /// 20 gives 13, and any value below 0.5 gives the floor of -6.5.
    /// </summary>
    public static float GetCameraPositionForLevelPosition(float pos)
    {
        const int levelToCameraOffset = 7;
        float finalPosition = pos - levelToCameraOffset;
        finalPosition = Mathf.Max(finalPosition, -6.5f);
        return finalPosition;
    }

    public void CenterCameraOnLocalPosition(float height)
    {
        const int levelToCameraOffset = 7;
        float finalPosition = height - levelToCameraOffset;
        finalPosition = Mathf.Max(finalPosition, -6.5f);

        Vector3 p = CameraRail.transform.localPosition;
        p.y = finalPosition;
        CameraRail.transform.localPosition = p;
        // Matching the target to the new position keeps the next interpolation from pulling the
        // rail back.
        railTargetPos = p.y;
    }

    void UpdateOrientation(OrientationManager.eDeviceOrientation orient)
    {
        // Removing running iTween components first keeps an earlier rotation from fighting the new
        // one.
        var activeTweens = MapCamera.gameObject.GetComponents<iTween>();
        foreach (var tween in activeTweens)
        {
            GameObject.Destroy(tween);
        }
        iTween.RotateTo(MapCamera.gameObject, new Vector3(330, 0, -Singleton<OrientationManager>.Instance.GetTransformRotationForOrientation()), 0.3f);
    }

    void Update()
    {
        UpdateTouches();
        if (m_touchIsDown)
        {
            UpdateScrolling();
        }
    }

    void UpdateTouches()
    {
        // Momentum runs before the enabled check, so it finishes even with scrolling disabled.
        if (easeOutActive && !m_touchIsDown)
        {
            UpdateEaseOut();
        }
        if (!ScrollingEnabled)
        {
            return;
        }

        bool anyTouchFound = false;
        for (int iTouch = 0; iTouch < Input.touchCount; iTouch++)
        {
            Touch t = Input.GetTouch(iTouch);
            // With no tracked finger, the first touch listed is adopted and the loop stops; other
            // fingers are ignored until it lifts.
            if (activeTouchId == -1)
            {
                anyTouchFound = true;
                BeginTouch(t.position);
                activeTouchId = t.fingerId;
                break;
            }
            else if (t.fingerId == activeTouchId)
            {
                anyTouchFound = true;
                touchCurrentPosition = ScreenToWorld(t.position);
                break;
            }
        }

        // The tracked finger no longer appearing in the touch list ends the drag.
        if(!anyTouchFound && m_touchIsDown)
        {
            EndTouch();
        }
    }

    void UpdateScrolling()
    {
        float distance = 0;

        // Drag distance is read along the screen axis that maps to map vertical for each
        // orientation, with the sign flipped for the upside-down and right-hand cases; any other
        // orientation gives 0.
        OrientationManager.eDeviceOrientation orientation = Singleton<OrientationManager>.Instance.GetOrientation();
        if (orientation == OrientationManager.eDeviceOrientation.Portrait)
        {
            distance = touchCurrentPosition.y - touchStartPosition.y;
        }
        else if (orientation == OrientationManager.eDeviceOrientation.PortraitUpsideDown)
        {
            distance = touchStartPosition.y - touchCurrentPosition.y;
        }
        else if (orientation == OrientationManager.eDeviceOrientation.LandscapeLeft)
        {
            distance = touchCurrentPosition.x - touchStartPosition.x;
        }
        else if (orientation == OrientationManager.eDeviceOrientation.LandscapeRight)
        {
            distance = touchStartPosition.x - touchCurrentPosition.x;
        }   

        //clamping for elastic effect
        float currentY = CameraRail.transform.localPosition.y;

        //now including the vertical movements accurately
        float resultY = railStartPosition.y - distance * ScrollSpeedMultiplier;

        // The rail target moves opposite the drag, e.g. a 2-unit drag in portrait with multiplier
        // 1.5 shifts it by 3 from where the touch began; beyond a bound only a quarter of the
        // overshoot is kept, so with maxScroll 48 a target of 52 becomes 49.
        if (resultY > maxScroll)
        {
            float overshoot = resultY - maxScroll;
            overshoot *= 0.25f;
            resultY = overshoot + maxScroll;
        }
        else if (resultY < minScroll)
        {
            float overshoot = resultY - minScroll;
            overshoot *= 0.25f;
            resultY = overshoot + minScroll;
        }
        railTargetPos = resultY;
        float lerp = CameraRail.transform.localPosition.y;
        float target = railTargetPos;
        Vector3 localPos = CameraRail.transform.localPosition;
        localPos.y = lerp + (target - lerp) * interpSpeed * targetFrameTime;
        CameraRail.transform.localPosition = localPos;
        
        // Ring buffer of the rail's actual movement over the last three frames, read back by
        // AverageDistance when the finger lifts.
        lastDistance[arrayIndex] = CameraRail.transform.localPosition.y - currentY;
        arrayIndex++;
        if (arrayIndex >= 3)
        {
            arrayIndex = 0;
        }
    }

    float AverageDistance()
    {
        float sum = lastDistance[0] + lastDistance[1] + lastDistance[2];
        return sum / 3.0f;
    }

    void BeginTouch(Vector3 startPos)
    {
        // A new touch cancels any snap-back tween on this object, so the drag starts from where
        // the rail currently is.
        iTween.Stop(gameObject);

        iTween existingTween = GetComponent<iTween>();
        if (existingTween != null)
        {
            Destroy(existingTween);
        }
        m_touchIsDown = true;
        touchStartPosition = ScreenToWorld(startPos);
        touchCurrentPosition = touchStartPosition;
        railStartPosition = CameraRail.transform.localPosition;
        arrayIndex = 0;
        // Clearing the buffer means a tap with no movement yields zero momentum.
        lastDistance[0] = lastDistance[1] = lastDistance[2] = 0;
    }

    void EndTouch()
    {
        activeTouchId = -1;
        m_touchIsDown = false;
        easeOutActive = true;

        //check for bounds
        float cameraRailLocalPos = CameraRail.transform.localPosition.y;

        // Momentum is the mean of the last three deltas clamped to plus or minus maxScrollSpeed;
        // e.g. 0.9, 1.2 and 1.8 average 1.3 and are cut to 1.2.
        resultScrollDistance = AverageDistance();

        if (resultScrollDistance > maxScrollSpeed)
        {
            resultScrollDistance = maxScrollSpeed;
        }
        else if (resultScrollDistance < -maxScrollSpeed)
        {
            resultScrollDistance = -maxScrollSpeed;
        }

        // Releasing outside the bounds snaps back at once, which also cancels the momentum.
        if (cameraRailLocalPos > maxScroll)
        {
            TweenToYLocalPosition(maxScroll);
        }
        else if (cameraRailLocalPos < minScroll)
        {
            TweenToYLocalPosition(minScroll);
        }
    }

    void UpdateEaseOut()
    {
        // Momentum decays toward zero by SlideResistance per second, eight times faster while past
        // the bound it is heading for; when it crosses zero the slide stops, and snaps back if it
        // is outside. E.g. 1.2 at resistance 10 and 60 fps loses about 0.17 a frame and stops
        // after about 8 frames.
        if (resultScrollDistance < 0)
        {
            bool beyondMin = CameraRail.transform.localPosition.y < minScroll;
            float finalSlideResistance = beyondMin ? SlideResistance * 8.0f : SlideResistance;
            resultScrollDistance += finalSlideResistance * Time.deltaTime;
            if (resultScrollDistance >= 0)
            {
                easeOutActive = false;
                if (beyondMin)
                {
                    TweenToYLocalPosition(minScroll);
                }
            }
        }
        else
        {
            // Zero momentum also lands here and stops on the first frame.
            bool beyondMax = CameraRail.transform.localPosition.y > maxScroll;
            float finalSlideResistance = beyondMax ? SlideResistance * 8.0f : SlideResistance;
            resultScrollDistance -= finalSlideResistance * Time.deltaTime;
            if (resultScrollDistance <= 0)
            {
                easeOutActive = false;
                if (beyondMax)
                {
                    TweenToYLocalPosition(maxScroll);
                }
            }
        }

        if (easeOutActive)
        {
            // Each remaining frame moves the rail by the momentum times ScrollSpeedMultiplier.
            CameraRail.transform.localPosition += new Vector3(0, resultScrollDistance * ScrollSpeedMultiplier, 0);
        }
    }

    private Vector3 ScreenToWorld(Vector3 pos)
    {
        // Uses Camera.main, not MapCamera.
        return Camera.main.ScreenToWorldPoint(pos);
    }

    void TweenToYLocalPosition(float yPos)
    {
        easeOutActive = false;
        // Converts the local target to world y using the current difference between world and
        // local y, since iTween MoveTo without islocal works in world space; clearing
        // easeOutActive first stops momentum from fighting the tween.
        float cameraHeightOffset = gameObject.transform.position.y - gameObject.transform.localPosition.y;
        iTween.MoveTo(gameObject, iTween.Hash("time", snapBackTime, "y", yPos + cameraHeightOffset, "easeType", "easeOutSine"));
    }

    void OnDestroy()
    {
        // Removes the orientation handler added in Start.
        Singleton<OrientationManager>.Instance.DeviceHasChangedOrientation -= UpdateOrientation;
    }
}
