/*
 * Records the distinct objects that stay inside this object's trigger, optionally filtered, and
 * clears that record at the first fixed step of each new frame, so GetTriggerStays reports what
 * stayed during the current frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class PollTriggerStays : MonoBehaviour
{
    /// <summary>
    /// Instance IDs seen since the last clear; checked first so that repeated stay callbacks for
    /// one object add it only once.
    /// </summary>
    private List<int> triggerStays = new List<int>( 30 );
    private List<GameObject> touching = new List<GameObject>( 20 );
    private int lastFrame;

    public delegate bool PollTriggerFilter(GameObject other);
    private PollTriggerFilter triggerFilter;

    private void Awake()
    {
    }

    private void OnTriggerStay( Collider other )
    {
        var otherGo = other.gameObject;
        if( triggerStays.Contains( otherGo.GetInstanceID() ) )
        {
            return;
        }

        triggerStays.Add( otherGo.GetInstanceID() );
        if( triggerFilter != null )
        {
            if( triggerFilter( otherGo ) )
            {
                touching.Add( otherGo );
            }
        }
        else
        {
            touching.Add( otherGo );
        }
    }

    private void FixedUpdate()
    {
        // Several fixed steps can run in one frame, and comparing against lastFrame clears only at
        // the first of them, so stays from every step of that frame accumulate.
        var frameCount = Time.frameCount;
        if( frameCount == lastFrame )
        {
            return;
        }

        lastFrame = frameCount;
        triggerStays.Clear();
        touching.Clear();
    }

    /// <summary>
    /// Returns a new array, so callers can keep it while the list is cleared.
    /// </summary>
    public GameObject[] GetTriggerStays()
    {
        return touching.ToArray();
    }
}
