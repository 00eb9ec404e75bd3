/*
 * Plays the intro timeline on start and, once it stops, shows the loading state and loads the
 * lobby half a second later.
 */
using System.Collections;
using System.Collections.Generic;
using Boardgame;
using Boardgame.NonVR.Ui;
using Fidelity;
using UnityEngine;
using UnityEngine.Playables;

public class NonVrIntroController : MonoBehaviour
{
    [SerializeField] private PlayableDirector introAnimation;
    
    private void Start() {
        introAnimation.Play();
        introAnimation.stopped += OnStopped;
    }

    private void OnStopped(PlayableDirector director) {
        // The handler unsubscribes itself, and it skips the load when play has ended or the object
        // is inactive, because a coroutine cannot start on an inactive object.
        introAnimation.stopped -= OnStopped;
        
        if (Application.isPlaying && gameObject.activeInHierarchy) {
            StartCoroutine(LoadLobbyCor());
        }
    }

    private IEnumerator LoadLobbyCor() {
        GlobalCanvasSystem.SetLoadingState(true, false);
        yield return new WaitForSeconds(0.5f);
        MotherbrainSceneUtil.LoadLobby();
    }
}
