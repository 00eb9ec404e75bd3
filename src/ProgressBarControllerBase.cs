/*
 * Runs the end-of-game XP animation and the scrollable window of rank cards, and leaves all
 * drawing to subclasses through abstract Set methods. Init must run first: it stores the context
 * and, on the first init that has a progression view, records the saved experience as the
 * session's starting experience. Each time the component is enabled, Animate rebuilds the display
 * from that starting value. If experience was gained, then after three seconds it tweens the bar
 * one rank at a time through AnimateXP and TriggerNewUnlock, which hand off to each other until
 * the saved experience is reached. Disabling during an animation stops the tweens and saves player
 * data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boardgame;
using Boardgame.NonVR;
using Boardgame.PlayerData;
using Prototyping;
using UnityEngine;

public abstract class ProgressBarControllerBase : MonoBehaviour
{
    private ProgressionViewBase progressionView;

    /// <summary>
    /// Rank shown on the first card. UpdateUnlockPosition keeps it between 0 and MaxLevelCount −
    /// DisplayedCardCount + 1.
    /// </summary>
    private int leftUnlockPosition;

    /// <summary>
    /// Rank the animation has reached so far. It starts at the rank from the new game and rises by
    /// one per unlock.
    /// </summary>
    private int currentRankInAnimation;

    /// <summary>
    /// How far, from 0 to 1, the bar is through currentRankInAnimation.
    /// </summary>
    private float currentRankProgress;

    /// <summary>
    /// Every class in this list gets a rank-up tracking event on each unlock.
    /// </summary>
    internal List<DataKeys.BoardPieceId> currentHeroClasses = new List<DataKeys.BoardPieceId>();

    private GameContext gameContext;

    private PlayerDataController playerDataController;

    private bool isInit;

    /// <summary>
    /// Set only when a delayed animation starts. OnDisable checks it to decide whether to stop and
    /// save.
    /// </summary>
    private Coroutine animationRoutine;

    protected abstract int DisplayedCardCount { get; }

    protected int LeftUnlockIndex => leftUnlockPosition;

    /// <summary>
    /// Returns zero before Init, so any clamp in UpdateUnlockPosition before Init pins the window
    /// at 0.
    /// </summary>
    protected int MaxLevelCount
    {
        get
        {
            if (!isInit)
            {
                return 0;
            }
            return gameContext.progressionDataController.GetNumberOfLevels();
        }
    }

    /// <summary>
    /// Raised with the new window start after every UpdateUnlockPosition call, including calls with
    /// 0.
    /// </summary>
    public event Action<int> unlockPositionUpdated;

    protected virtual void OnEnable()
    {
        Animate();
    }

    private void OnDisable()
    {
        // Runs only once an animation has started. It stops the delay coroutine, cancels all
        // LeanTween tweens on this object and resets the session's progress collector, then saves.
        // A disable with no animation saves nothing.
        if (animationRoutine != null)
        {
            StopCoroutine(animationRoutine);
            LeanTween.cancel(base.gameObject);
            playerDataController.ResetPlayerProgressCollector();
            playerDataController.SavePlayerDataToStorage(delegate
            {
                RG.Log("Player data saved successfully.");
            }, delegate
            {
                RG.Log("Player data save failed.");
            });
        }
    }

    public virtual void Init(GameContext gameContext, ProgressionViewBase progressionView = null)
    {
        this.gameContext = gameContext;
        playerDataController = gameContext.playerDataController;
        this.progressionView = progressionView;
        // The starting experience is captured only on the first Init that has a progression view.
        // Later Init calls keep the earlier value.
        if ((bool)progressionView && !isInit)
        {
            playerDataController.playSessionData.experienceAtNewGame = playerDataController.GetSavedExperience();
            UpdateRankDisplayFromSavedRank();
        }
        isInit = true;
    }

    public void UpdateRankDisplayFromSavedRank()
    {
        if (isInit)
        {
            int savedExperience = playerDataController.GetSavedExperience();
            int savedRank = playerDataController.GetSavedRank();
            SetCurrentXPTextDisplay(savedExperience);
            SetCurrentRankDisplay(savedRank);
        }
    }

    public void UpdateRankDisplayFromBeforeNewGame()
    {
        if (isInit)
        {
            // Experience before the game is saved minus accumulated, so 1700 saved with 500
            // accumulated shows 1200.
            int savedExperience = playerDataController.GetSavedExperience() - playerDataController.GetAccumulatedExperience();
            int rankFromNewGame = playerDataController.GetRankFromNewGame();
            SetCurrentXPTextDisplay(savedExperience);
            SetCurrentRankDisplay(rankFromNewGame);
        }
    }

    private void Animate()
    {
        if (!isInit)
        {
            return;
        }
        gameContext.progressionDataController.UpdateMenues();
        // Example: with a rank range of 1000 to 1500 and a starting experience of 1200, progress
        // is 200/500 = 0.4.
        int experienceIntoRank = playerDataController.playSessionData.experienceAtNewGame - playerDataController.GetRangeMinForExperience(playerDataController.playSessionData.experienceAtNewGame);
        int rankExperienceRange = playerDataController.GetRangeMaxForExperience(playerDataController.playSessionData.experienceAtNewGame) - playerDataController.GetRangeMinForExperience(playerDataController.playSessionData.experienceAtNewGame);
        // Experience that sits exactly on the range maximum shows as an empty bar, not a full one.
        if (playerDataController.GetRangeMaxForExperience(playerDataController.playSessionData.experienceAtNewGame) == playerDataController.playSessionData.experienceAtNewGame)
        {
            currentRankProgress = 0f;
        }
        else
        {
            currentRankProgress = (float)experienceIntoRank / (float)rankExperienceRange;
        }
        int rankFromNewGame = playerDataController.GetRankFromNewGame();
        SetCurrentRankDisplay(rankFromNewGame);
        SetCurrentXPTextDisplay(playerDataController.playSessionData.experienceAtNewGame);
        int ranksGained = playerDataController.GetSavedRank() - rankFromNewGame;
        int ranksToShow = Math.Max(1, ranksGained);
        int lastCardIndex = DisplayedCardCount - 1;
        // Places the starting rank so the gained ranks fit to its right. With five cards
        // (lastCardIndex 4), starting rank 6 and two ranks gained give 6 − (4 − 2) = 4, so ranks
        // 4–8 show and the gains sit on the last two cards. With no gain, ranksToShow is 1 and the
        // window starts at 3. UpdateUnlockPosition(0) then clamps the result.
        leftUnlockPosition = Math.Max(0, rankFromNewGame - (lastCardIndex - Math.Min(ranksToShow, lastCardIndex)));
        currentRankInAnimation = rankFromNewGame;
        SetEquipPageVisible(visible: false);
        UpdateUnlockPosition(0);
        UpdateCards();
        // An animation is scheduled only when experience changed during the game. Otherwise the
        // state just drawn stays as it is.
        if (playerDataController.playSessionData.experienceAtNewGame != playerDataController.GetSavedExperience())
        {
            animationRoutine = StartCoroutine(StartAnimation(3));
        }
    }

    private IEnumerator StartAnimation(int delay)
    {
        yield return new WaitForSeconds(delay);
        AnimateXP(playerDataController.playSessionData.experienceAtNewGame);
    }

    /// <summary>
    /// Animates one rank segment, starting at animationExperience. If that value lies exactly on
    /// its range maximum, it steps up one point by calling itself while saved experience is higher,
    /// or else draws the bar empty. Otherwise it tweens for three seconds to the lower of saved
    /// experience and the range maximum. Reaching that maximum hands over to TriggerNewUnlock.
    /// </summary>
    private void AnimateXP(int animationExperience)
    {
        if (playerDataController.GetRangeMaxForExperience(animationExperience) == animationExperience)
        {
            currentRankProgress = 0f;
            if (playerDataController.GetSavedExperience() > animationExperience)
            {
                AnimateXP(animationExperience + 1);
            }
            else
            {
                UpdateProgressBar();
            }
        }
        else
        {
            MotherbrainAudio.ProgressBarIsAnimating(GetAudioTransform());
            LeanTween.value(base.gameObject, animationExperience, Math.Min(playerDataController.GetSavedExperience(), playerDataController.GetRangeMaxForExperience(animationExperience)), 3f).setOnUpdate(delegate(float tweenedExperience)
            {
                // Example: with range 1000–1500, a tweened value of 1350 gives (1350 − 1000) / 500
                // = 0.7.
                currentRankProgress = (tweenedExperience - (float)playerDataController.GetRangeMinForExperience(animationExperience)) / (float)(playerDataController.GetRangeMaxForExperience(animationExperience) - playerDataController.GetRangeMinForExperience(animationExperience));
                SetCurrentXPTextDisplay((int)tweenedExperience);
                UpdateProgressBar();
            }).setOnComplete((Action)delegate
            {
                MotherbrainAudio.ProgressBarStoppedAnimating(base.transform);
                if (playerDataController.GetSavedExperience() >= playerDataController.GetRangeMaxForExperience(animationExperience))
                {
                    StartCoroutine(TriggerNewUnlock(playerDataController.GetRangeMaxForExperience(animationExperience)));
                }
            });
        }
    }

    /// <summary>
    /// Receives the range maximum just reached. It raises the animated rank by one, resets
    /// progress, redraws the window and plays the unlock effect. After two seconds it continues
    /// with AnimateXP from one point past that maximum, but only if saved experience is beyond it.
    /// Example: starting at 1200 with 1700 saved and a range of 1000–1500, the tween ends at 1500,
    /// the unlock fires, and the animation resumes at 1501.
    /// </summary>
    private IEnumerator TriggerNewUnlock(int animationExperience)
    {
        playerDataController.playSessionData.resetPlaytimeMinutesSinceLastLevel = true;
        int rank = playerDataController.GetHeroRankByExperience(animationExperience);
        foreach (DataKeys.BoardPieceId currentHeroClass in currentHeroClasses)
        {
            MotherTracker.TrackRankUp(rank, currentHeroClass);
        }
        SetCurrentRankDisplay(rank);
        currentRankInAnimation++;
        currentRankProgress = 0f;
        UpdateUnlockPosition(0);
        TriggerNewUnlockVFX(leftUnlockPosition, currentRankInAnimation);
        yield return new WaitForSeconds(2f);
        UpdateUnlockPosition(0);
        if (playerDataController.GetSavedExperience() > playerDataController.GetRangeMaxForExperience(animationExperience))
        {
            AnimateXP(animationExperience + 1);
        }
    }

    /// <summary>
    /// Moves the window by increment, clamps it, redraws the bar and cards, and notifies listeners.
    /// With 20 levels and five cards the start can be 0 to 16, so the last card can show rank 20.
    /// Pass 0 to re-clamp and redraw only.
    /// </summary>
    protected void UpdateUnlockPosition(int increment)
    {
        leftUnlockPosition += increment;
        leftUnlockPosition = Math.Max(0, Math.Min(MaxLevelCount - DisplayedCardCount + 1, leftUnlockPosition));
        UpdateProgressBar();
        UpdateCards();
        this.unlockPositionUpdated?.Invoke(leftUnlockPosition);
    }

    /// <summary>
    /// Uses the progression view given in Init, or the hand menu's view when none was given.
    /// </summary>
    protected void EquipUnlockable(Enum unlockable)
    {
        if ((bool)progressionView)
        {
            progressionView.SetUnlock(unlockable);
        }
        else
        {
            gameContext.handMenuController.progressionView.SetUnlock(unlockable);
        }
    }

    protected bool IsUnlockableEquipped(Enum unlockable)
    {
        if ((bool)progressionView)
        {
            return progressionView.IsUnlockEquipped(unlockable);
        }
        return gameContext.handMenuController.progressionView.IsUnlockEquipped(unlockable);
    }

    private void UpdateProgressBar()
    {
        SetCurrentXPProgressDisplay(leftUnlockPosition, currentRankInAnimation, currentRankProgress);
    }

    private void UpdateCards()
    {
        SetCardsDisplay(leftUnlockPosition, currentRankInAnimation, gameContext);
    }

    /// <summary>
    /// Maps the rank's place in the window to a mask width. It takes the start width for
    /// firstDisplayedRank, adds one per-rank step for each rank beyond it, and adds a partial step
    /// for progress. The result is clamped between 0 and two start widths plus one step per card
    /// after the first; that maximum is also returned so callers can test for a full bar.
    /// </summary>
    protected static (float maskScaleX, float maxMaskScaleX) CalculateXPMaskScaleX(float xpMaskStartScale, float xpMaskDiffScalePerRank, int displayedCardCount, int firstDisplayedRank, int currentRank, float progressTowardsNextRank)
    {
        int ranksIntoWindow = currentRank - firstDisplayedRank;
        float maxMaskScaleX = xpMaskStartScale * 2f + xpMaskDiffScalePerRank * (displayedCardCount - 1);
        float maskScaleX = Mathf.Clamp(xpMaskStartScale + (float)ranksIntoWindow * xpMaskDiffScalePerRank + progressTowardsNextRank * xpMaskDiffScalePerRank, 0f, maxMaskScaleX);
        return (maskScaleX: maskScaleX, maxMaskScaleX: maxMaskScaleX);
    }

    /// <summary>
    /// On VR the sound comes from this object; on the non-VR platform it comes from the camera's
    /// audio transform.
    /// </summary>
    protected Transform GetAudioTransform()
    {
        if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
        {
            return base.transform;
        }
        return NonVRCameraAudio.Transform;
    }

    protected abstract void SetCurrentRankDisplay(int rank);

    protected abstract void SetCurrentXPTextDisplay(int xp);

    protected abstract void SetCurrentXPProgressDisplay(int firstDisplayedRank, int currentRank, float progressTowardsNextRank);

    protected abstract void SetCardsDisplay(int firstDisplayedRank, int currentRank, GameContext gameContext);

    protected abstract void SetEquipPageVisible(bool visible);

    protected abstract void TriggerNewUnlockVFX(int firstDisplayedRank, int unlockedRank);
}
