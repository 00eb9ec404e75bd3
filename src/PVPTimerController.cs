/*
 * Counts a duration down by Time.deltaTime on each Tick call, pushes the remaining seconds to
 * every registered view, and raises TimerExpired once time is used up. Registered blockers can
 * hold back expiry: while any blocker is blocked, the timer keeps running past zero. Tick must be
 * called every frame for the countdown to advance. Tick and StopTimer do nothing while the
 * brain-test flag is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PVPTimerController
{
    private double endTime;
    private bool isTimerRunning;
    private double timeLeft;

    public event Action TimerExpired;

    private List<PVPTimerViewBase> views = new List<PVPTimerViewBase>();
    private List<IExpireBlocker> timerExpiredBlockers;

    public bool IsTimerRunning => isTimerRunning;
    public double TimeLeft => timeLeft;

    public PVPTimerController()
    {
        timerExpiredBlockers = new List<IExpireBlocker>();
    }

    /// <summary>
    /// Calling this while the timer is running restarts the countdown from the new duration.
    /// </summary>
    public void StartTimer(double duration)
    {
        timeLeft = duration;
        isTimerRunning = true;

        foreach (var view in views)
        {
            view.Show(endTime);
        }
    }

    public void StopTimer(bool hideViews, bool setTimeTo0 = false)
    {
        // During brain tests the timer is left running and the views are left untouched.
        if (MotherbrainGlobalVars.isRunningBrainTests) return;

        if (setTimeTo0)
        {
            timeLeft = 0;
            foreach (var view in views)
            {
                view.UpdateText(timeLeft);
            }
        }

        isTimerRunning = false;

        if (hideViews)
        {
            foreach (var view in views)
            {
                view.Hide();
            }
        }
    }

    public void Tick()
    {
        if (MotherbrainGlobalVars.isRunningBrainTests) return;

        if (isTimerRunning)
        {
            timeLeft -= Time.deltaTime;
            foreach (var view in views)
            {
                view.UpdateText(timeLeft);
            }

            // With blockers active, timeLeft keeps going negative. For example, 0.01 minus a 0.016
            // frame gives -0.006, and expiry fires on the first tick when no blocker is blocked.
            if (timeLeft <= 0 && CanTimerExpire())
            {
                // The flag is cleared before the event is raised, so the event fires once, and a
                // handler may call StartTimer to restart.
                isTimerRunning = false;
                timeLeft = 0;
                TimerExpired?.Invoke();
            }
        }
    }

    public void RegisterView(PVPTimerViewBase view)
    {
        views.Add(view);
    }

    public void AddExpireBlocker(IExpireBlocker blocker)
    {
        timerExpiredBlockers.Add(blocker);
    }

    /// <summary>
    /// With no blockers registered, expiry is always allowed.
    /// </summary>
    protected bool CanTimerExpire()
    {
        foreach (var blocker in timerExpiredBlockers)
        {
            if (blocker.IsBlocked)
                return false;
        }

        return true;
    }
}
