/*
 * Tracks a player's lives, adding one per replenish interval while below the cap, and saves the
 * count and the next-life time under profile keys. Load should run first: it reads the count, sets
 * the cap from the upgrade flag, then credits lives earned while away. Update counts down in play,
 * CheckForMissingLives re-syncs from the saved time when focus returns, and Save writes that time
 * back.
 */
using UnityEngine;
using System;
using TorriRo;

public class LivesHandler : TorriRo.Singleton<LivesHandler>
{
    private int lives;

    public int Lives
    {
        get
        {
            return lives;
        }
        
        protected set
        {  
            this.lives=value;
        }
        
    }

    public int MaxLives
    {
        get;
        protected set;
    }

    public float TimeUntilNextLife
    {
        get;
        protected set;
    }

    private int livesAtLastConsume = 0;

    public void Load()
    {
        Lives = AVPrefs.GetInt(GameData.Instance.GetProfileKey("avprefs_lives"), GameConstants.GameDefaults.StartingLives);
        // The cap is 8 with the purchased upgrade and 5 without.
        MaxLives = HasUserPurchasedMaxLivesUpgrade() ? 8 : 5;
        CheckForMissingLives();
    }

    public void Save()
    {
        AVPrefs.SetInt(GameData.Instance.GetProfileKey("avprefs_lives"), Lives);
        if (!HasMaxLives())
        {
            // The next-life moment is stored as an absolute clock time, so time spent outside the
            // app still counts when it is read back.
            AVPrefs.SetDateTimeSecure(GameData.Instance.GetProfileKey("avprefs_nextlifetime"), DateTime.Now + new TimeSpan(0, 0, (int)TimeUntilNextLife));
        }
    }
    
    void Update()
    {
        if (!HasMaxLives())
        {
            TimeUntilNextLife -= Time.deltaTime;
            if (TimeUntilNextLife <= 0)
            {
                AddLives(1);
                TimeUntilNextLife = GameConstants.GameDefaults.LifeReplenishMinutes * 60f;
            }
        }
    }
    
    public void HandleLeavingTheApp()
    {
        //Let the user know when they have full lives
        TimeSpan timeToFullLives = GetTimeUntilFullLives();
        if (! HasMaxLives())
        { 
            AVNotificationManager.ScheduleLocalNotification("Tropical Trip", Language.Translate("Notifications.LivesFull"), (long)timeToFullLives.TotalSeconds, 1);
        }else
        {
            // When lives are already full, timeToFullLives is zero, so the reminder fires 24 hours
            // from now.
            TimeSpan timeSinceFullLives = timeToFullLives.Add(new TimeSpan(24,0,0));
            
            AVNotificationManager.ScheduleLocalNotification("Tropical Trip", Language.Translate("Notifications.LivesFullReminder"), (long)timeSinceFullLives.TotalSeconds, 1);
        }    
    }
    
    public void AddLiveForEndOfLevel()
    {
        // A life is granted if none was lost since the last ConsumeALife, or if lives are below
        // the cap.
        if(Lives == livesAtLastConsume || Lives < MaxLives)
        {
            AddLives (1);     
        }
    }
    public void AddLives(int toAdd)
    {   
        Lives += toAdd;
    }

    public void RefillAllLives()
    {
        Lives = MaxLives;
    }
    
    public void ConsumeALife()
    {
        // The countdown starts only when leaving a full count; otherwise the running timer keeps
        // its progress.
        if (Lives == MaxLives)
        { 
            TimeUntilNextLife = GameConstants.GameDefaults.LifeReplenishMinutes * 60f;
        }
        Lives--;
        livesAtLastConsume = Lives;
    }

    public bool HasMaxLives()
    { 
        return Lives >= MaxLives;
    }

    public void CheckForMissingLives()
    {
        if (!HasMaxLives())
        {
            // With no saved time, the MaxValue default makes ts huge, so no lives are added.
            TimeSpan ts = AVPrefs.GetDateTimeSecure(GameData.Instance.GetProfileKey("avprefs_nextlifetime"), DateTime.MaxValue) - DateTime.Now;
            // Example with a 30-minute interval and a saved time 70 minutes past: ts goes -70,
            // -40, -10, then +20, adding three lives (cap allowing) and leaving 20 minutes.
            while (ts.TotalMilliseconds <= 0 && Lives < MaxLives)
            {
                ts = ts.Add(new TimeSpan(0, GameConstants.GameDefaults.LifeReplenishMinutes, 0));
                AddLives(1);
            }
            TimeUntilNextLife = ((float)ts.TotalSeconds);
            Save();
        }
    }

    public TimeSpan GetTimeUntilFullLives()
    {
        if (HasMaxLives())
        {
            return TimeSpan.Zero;
        }
        TimeSpan ts = AVPrefs.GetDateTimeSecure(GameData.Instance.GetProfileKey("avprefs_nextlifetime"), DateTime.MaxValue) - DateTime.Now;
        // One is subtracted because the life now pending is already covered by ts; with cap 5 and
        // 2 lives, two more intervals are added.
        int remainingLives = MaxLives - Lives - 1;
        ts = ts.Add(new TimeSpan(0, remainingLives * GameConstants.GameDefaults.LifeReplenishMinutes, 0));
        return ts;
    }

    void OnApplicationFocus(bool active)
    {
        if (active)
        {
            CheckForMissingLives();
        }
    }

    public bool HasUserPurchasedMaxLivesUpgrade()
    {
        return AVPrefs.GetBool(GameData.Instance.GetProfileKey("avprefs_maxlivespurchase"), false);
    }
    
    public void UserPurchasedMaxLivesUpgrade(bool refillLives = true)
    {
        AVPrefs.SetBool(GameData.Instance.GetProfileKey("avprefs_maxlivespurchase"), true);
        MaxLives = 8;
        if (refillLives)
        {
            RefillAllLives();
        }
        GameData.Instance.Save(true);
    }
}
