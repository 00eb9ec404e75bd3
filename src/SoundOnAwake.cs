/*
 * Plays the named MasterAudio sound at this object's transform once, delay seconds after Start,
 * and skips it silently if no MasterAudio instance exists.
 */
using Boardgame;
using DarkTonic.MasterAudio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SoundOnAwake : MonoBehaviour
{
    public string soundEventName = "nothing";
    public float delay = 0F;

    IEnumerator Start()
    {
        yield return new WaitForSeconds(delay);

        if(MasterAudio.Instance != null)
        {
            MasterAudio.PlaySound3DAtTransform(soundEventName, transform);
        }
    }
}
