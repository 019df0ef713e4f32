/*
 * Counts a level's time limit down each frame and shows it as m:ss in a text mesh. BeginLevel
 * loads the time but leaves the clock paused, so Resume must follow before any time passes. Pause,
 * Resume and the delayed resume after AddToTime only toggle the pause flag. When the clock crosses
 * the warning threshold it plays a warning sound and spawns a translated warning label once, which
 * RemoveWarningLabel destroys. On reaching zero it sets the run-out flag and invokes
 * TimeRunOutAction, and nothing runs while the grid manager is in level editor mode.
 */
using UnityEngine;
using System.Collections;
using TorriRo;

public class LevelHudTimer : MonoBehaviour {
    public tk2dTextMesh Timer;
    public System.Action TimeRunOutAction;
    private float m_levelTimer = 0f;
    private bool m_timePaused = true;
    private bool timeRunOut = false;
	/// <summary>
	/// Seconds threshold for the warning; only a crossing from above it to at or below it triggers
	/// the warning.
	/// </summary>
	private float warningTime = 10f;
	private GameObject warningObject;
	public ParticleSystem shockwave;

    public float LevelTimer
    {
        get { return m_levelTimer; }
    }

    public bool TimePaused
    {
        get { return m_timePaused; }
    }

    public void BeginLevel(float timeForLevel)
    {
        m_levelTimer = timeForLevel;
        SetTimeString();
        m_timePaused = true;
        timeRunOut = false;
    }

    public void Resume()
    {
        m_timePaused = false;
    }

    public void Pause()
    {        
        m_timePaused = true;
    }
    

    public void AddToTime(float seconds)
    {
        timeRunOut = false;
        // Clears the run-out flag and resumes one second later, so the clock restarts even if it
        // was paused or had hit zero.
        StartCoroutine(DelayedResume(1f));
		bool alreadyShownWarning = m_levelTimer <= warningTime;
        this.m_levelTimer += seconds;
		bool shouldShowWarning = m_levelTimer > warningTime;
		
        SetTimeString();

		// True only when the timer was at or below the threshold and the added seconds lift it
		// above, e.g. 8 + 15 = 23; the sound controller's current clip is then stopped before the
		// extra-time clip plays.
		if(alreadyShownWarning && shouldShowWarning)
		{
			Singleton<SoundController>.Instance.StopClip();
		}

        Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ExtraTimeAdded);
    }

    IEnumerator DelayedResume(float delay)
    {
        yield return new WaitForSeconds(delay);
        Resume();
    }

    public bool HasTimeRunOut()
    {
        return this.timeRunOut;
    }

    void Update()
    {
        if (Singleton<GridManager>.Instance.LevelEditorMode)
        {
            return;
        }

        if (m_timePaused == false && !timeRunOut)
        {
			// Comparing before and after the decrement makes the warning fire on exactly one
			// frame, e.g. 10.01 falling to 9.99.
			bool alreadyShownWarning = m_levelTimer <= warningTime;
            m_levelTimer -= Time.deltaTime;
			bool shouldShowWarning = m_levelTimer <= warningTime;

            if (m_levelTimer <= 0)
            {
                // TimeRunOutAction sees the negative overshoot, because the clamp to zero comes
                // after it; the run-out flag then stops the countdown until BeginLevel or
                // AddToTime clears it.
                timeRunOut = true;

                if (TimeRunOutAction != null)
                {
                    TimeRunOutAction();
                }

                m_levelTimer = 0;
            }

			if(shouldShowWarning && !alreadyShownWarning)
			{
				//Play Sound
				Singleton<SoundController>.Instance.PlayClip(SoundController.ClipName.TimeWarning, true);
				
				//Instantiate Warning
				var warningPrefab = (GameObject)Resources.Load("Prefabs/GameComponents/WarningLabel");
				warningObject = Instantiate(warningPrefab);
				warningObject.transform.position = Vector3.zero;
				
				//Translate Message
				var warningPopup = warningObject.GetComponentInChildren<GridWarningAnimation>();
				warningPopup.WarningText.text = Language.Translate("Game.TenSecondsRemaining");
			}
        }

        SetTimeString();

    }

    private void SetTimeString()
    {
        // Truncates to whole seconds, e.g. 125.7 gives 2:05; the text is only reassigned when it
        // changes.
        int minutes = (int)m_levelTimer / 60;
        int seconds = (int)m_levelTimer % 60;
        string currentTime = string.Format("{0:0}:{1:00}", minutes, seconds);
        if (this.Timer.text != currentTime)
        {
            this.Timer.text = currentTime;
        }
    }
	
	public void RemoveWarningLabel()
	{
		if(warningObject != null)
		{
			Destroy(warningObject);
		}
	}

    public void PulseShockwave()
    {
        shockwave.Clear();
        shockwave.Play();
    }
}
