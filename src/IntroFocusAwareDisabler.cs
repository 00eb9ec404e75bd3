using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// This is a helper component meant for in scene timelines.
/// It hides the hands and pauses the timeline while input focus is lost, and restores them when focus returns.
/// </summary>
public class IntroFocusAwareDisabler : MonoBehaviour
{
    public GameObject hands;
    public PlayableDirector timelineAnim;

    private bool isPaused = false;
    
    /// <summary>
    /// The first frame always marks the component active, because focusAware starts true.
    /// </summary>
    private bool hasBeenActive = false;
    private bool focusAware = true;

    private void Awake()
    {
        // The component runs only on Quest or Rift. Elsewhere Update never runs.
        enabled = MotherbrainGlobalVars.IsRunningOnQuestOrRift;
    }
    
    private void OnEnable()
    {
    }
    
    private void OnDisable()
    {
    }

    private void Update()
    {
        if (!hasBeenActive)
        {
            if (focusAware)
            {
                hasBeenActive = true;
            }
            
            focusAware = true;
        }

        // isPaused stops the pause or resume from repeating every frame. Nothing shown here sets
        // focusAware to false.
        if (focusAware && isPaused)
        {
            InputFocusAquired();
        }
        else if (!focusAware && !isPaused)
        {
            InputFocusLost();
        }
    }

    /**
     * Handles the state transition from backgrounded to regaining input focus.
     */
    private void InputFocusAquired()
    {
        hands.SetActive(true);
        
        if(isPaused)
        {
            isPaused = false;
            // Resuming forces timeScale to 1 and does not restore any earlier value.
            Time.timeScale = 1;
            timelineAnim.Resume();
        }
    }

    /**
     * Handles the state transition from focused to unfocused(backgrounded). Disables the hands and pauses the game.
     */
    private void InputFocusLost()
    {
        // Make the hands go away in this and pause by setting the timescale to 0 and pausing the timeline processing where it could be running.
        hands.SetActive(false);
        if (!isPaused)
        {
            isPaused = true;
            Time.timeScale = 0;
            timelineAnim.Pause();
        }
    }
}
