/*
 * Bobs the object above its starting local position along a cosine curve, and snaps back to the
 * start each time it is enabled.
 */
using UnityEngine;

public class BobArrow : MonoBehaviour {

	public float bobSpeed = 3f;
	public float bobHeight = 10f;

	private float bobCount;
	private Vector3 startPos;

	void Awake()
	{
		startPos = this.transform.localPosition;
	}

	void OnEnable()
	{
		this.bobCount = 0;
		this.transform.localPosition = this.startPos;
	}

	void Update()
	{
		// The offset runs from 0 to bobHeight; at count 0 the cosine is 1, so the bob starts at
		// the top.
		float yoffset = (Mathf.Cos(this.bobCount) * 0.5f + 0.5f) * bobHeight;
		this.bobCount += this.bobSpeed * Time.deltaTime;

		this.transform.localPosition = new Vector3(this.startPos.x, this.startPos.y + yoffset, this.startPos.z);
	}
}
