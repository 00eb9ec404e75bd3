/*
 * Exercises a camera fade controller from the keyboard, passing 0.4 and false on every call. G
 * alternates between fading out and fading in. H fades out and then fades back in from the
 * fade-out callback.
 */
using Boardgame.Rendering;
using UnityEngine;

public class TestFader : MonoBehaviour
{
    public CameraFadeView view;

    CameraFadeController controller;
    bool faded;
    
	void Start ()
	{
	    controller = new CameraFadeController(view);
	}
	
	void Update ()
	{
		if (Input.GetKeyDown(KeyCode.G))
		{
		    if (!faded)
		    {
		        controller.FadeOut(() => Debug.Log("Faded out!"), 0.4f, false);
		    }
		    else
		    {
		        controller.FadeIn(0.4f, false);
		    }

		    // H never changes faded, so a later G press still follows the last state G set.
		    faded = !faded;
		}
		
		if (Input.GetKeyDown(KeyCode.H))
		{
		    controller.FadeOut(() =>
		    {
		        controller.FadeIn(0.4f, false);
		    }, 0.4f, false);
		}
	}
}
