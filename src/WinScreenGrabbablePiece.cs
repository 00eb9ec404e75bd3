/*
 * Shows the stat window passed to Init while the piece's Grabbable reports a touch, and hides it
 * when the touch ends. Init must run before any touch.
 */
using Prototyping;
using UnityEngine;

public class WinScreenGrabbablePiece : MonoBehaviour
{
	private Grabbable grabbable;

	private GameObject statWindow;

	public void Init(GameObject statGO)
	{
		statWindow = statGO;
		grabbable = GetComponent<Grabbable>();
		grabbable.OnTouchStatusChanged += OnTouchStatusChanged;
	}

	private void OnTouchStatusChanged(Grabbable who, HandId handId, bool status)
	{
		statWindow.SetActive(status);
	}
}
