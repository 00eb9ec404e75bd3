/*
 * Blinks the renderer by flipping its enabled flag each time a countdown runs out.
 */
using UnityEngine;
using Fidelity.UnityMisc;

public class BlinkingLight : MonoBehaviour {
	
	private Renderer rend;
	private float counter;
	public bool blinkFast = false;

	void Awake()
	{
		this.rend = Find.ComponentOnGameObject<Renderer> (this);
		
	}
	// Update is called once per frame
	void Update()
	{
		this.counter -= Time.deltaTime;
		if(  this.counter <= 0 )
		{
			this.rend.enabled = !this.rend.enabled;
			// Fast mode waits 0.08 s in both states; normal mode stays on for 0.3 s and off for
			// 1.0 s.
			if( this.blinkFast )
				this.counter = this.rend.enabled ? 0.08f : 0.08f;
			else
				this.counter = this.rend.enabled ? 0.3f : 1.0f;
		}
	}
}
