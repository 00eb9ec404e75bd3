/*
 * Forwards Unity's collision enter and exit messages to other code, through events for subscribers
 * and through assignable public delegate fields.
 */
using UnityEngine;

public class ColliderCollisionEvent : MonoBehaviour
{
	public delegate void collisionCallback(Collision other);

	public collisionCallback OnCollisionEnterCallback;

	public collisionCallback OnCollisionExitCallback;

	public event collisionCallback onCollisionEnter;

	public event collisionCallback onCollisionExit;

	/// <summary>
	/// Event subscribers run first, then the callback field; a null check on each keeps an empty
	/// one from throwing.
	/// </summary>
	private void OnCollisionEnter(Collision other)
	{
		if (onCollisionEnter != null)
		{
			onCollisionEnter(other);
		}
		if (OnCollisionEnterCallback != null)
		{
			OnCollisionEnterCallback(other);
		}
	}

	private void OnCollisionExit(Collision other)
	{
		if (onCollisionExit != null)
		{
			onCollisionExit(other);
		}
		if (OnCollisionExitCallback != null)
		{
			OnCollisionExitCallback(other);
		}
	}
}
