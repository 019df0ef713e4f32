/*
 * A one-shot countdown showing whole seconds and tenths in two text meshes. PrepareTimerWithTime
 * stores the time and completion callback without starting, and TriggerTimer starts it. Counting
 * uses unscaled time, so it runs whatever Time.timeScale is; on reaching zero it stops, sets
 * timeScale back to 1 and invokes the callback once.
 */
using System;
using UnityEngine;
using TorriRo;

public class ShellShockTimer : MonoBehaviour
{
    [SerializeField]
    private tk2dTextMesh seconds;

    [SerializeField]
    private tk2dTextMesh tenths;

    private bool isRunning = false;
    private float timeToWait = 0f;
    private System.Action completeAction;


    public void PrepareTimerWithTime(float time, System.Action compAct)
    {
        this.timeToWait = time;
        this.completeAction = compAct;
        this.SetTimeString();
    }

    public void TriggerTimer()
    {
        this.isRunning = true;
    }

    void Update()
    {
        if (this.isRunning == false)
        {
            return;
        }

        this.timeToWait -= Time.unscaledDeltaTime;

        if (this.timeToWait <= 0)
        {
            this.isRunning = false;
            this.timeToWait = 0;
            Time.timeScale = 1.0f;

            if (this.completeAction != null)
            {
                this.completeAction();
            }
        }


        this.SetTimeString();
    }

    private void SetTimeString()
    {
        int secondsToPrint = (int)timeToWait % 60;
        // Tenths are the fractional part truncated, e.g. 2.37 shows 2 and 3.
        int tenthsToPrint = (int)((timeToWait - secondsToPrint) * 10);
        string currentTimeSeconds = string.Format("{0:0}", secondsToPrint);
        string currentTimeTenths = string.Format("{0:0}", tenthsToPrint);
        if (this.seconds.text != currentTimeSeconds)
        {
            this.seconds.text = currentTimeSeconds;
        }

        if (this.tenths.text != currentTimeTenths)
        {
            this.tenths.text = currentTimeTenths;
        }
    }
}
