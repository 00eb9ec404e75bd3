/*
 * Reports trigger enter and exit to event subscribers and callback fields, at most once per
 * collider while it is tracked. Each entered collider's object gets a TriggerDisabledEvent hook,
 * so disabling that object raises an exit for its colliders; the two lists hold the hooks and the
 * tracked colliders.
 */
using System.Collections.Generic;
using Fidelity.UnityMisc;
using UnityEngine;

public class ColliderTriggerEvent : MonoBehaviour
{
	/// <summary>
	/// Hook added to the other object; its OnDisable raises OnDisableEvent with itself as the
	/// argument.
	/// </summary>
	private class TriggerDisabledEvent : MonoBehaviour
	{
		public delegate void DisableEventListener(TriggerDisabledEvent who);

		public event DisableEventListener OnDisableEvent;

		private void OnDisable()
		{
			if (this.OnDisableEvent != null)
			{
				this.OnDisableEvent(this);
			}
		}
	}

	public delegate void triggerCallback(Collider other);

	public triggerCallback OnTriggerEnterCallback;

	public triggerCallback OnTriggerExitCallback;

	private List<TriggerDisabledEvent> disableEvents = new List<TriggerDisabledEvent>();

	private List<Collider> colliders = new List<Collider>();

	public event triggerCallback onTriggerEnter;

	public event triggerCallback onTriggerExit;

	private void OnTriggerEnter(Collider other)
	{
		// A repeated enter for a collider already tracked is ignored, so listeners see one enter
		// per collider.
		if (colliders.Contains(other))
		{
			return;
		}
		// The disable hook is subscribed before listeners run, so a listener that disables the
		// object still gets its exit; each entry pairs with one collider.
		TriggerDisabledEvent triggerDisabledEvent = Find.ComponentOrCreate<TriggerDisabledEvent>(other.gameObject);
		triggerDisabledEvent.OnDisableEvent += OnTriggerBecameInactive;
		disableEvents.Add(triggerDisabledEvent);
		colliders.Add(other);
		if (this.onTriggerEnter != null)
		{
			this.onTriggerEnter(other);
		}
		if (OnTriggerEnterCallback != null)
		{
			OnTriggerEnterCallback(other);
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (!colliders.Contains(other))
		{
			return;
		}
		// Listeners run while the collider is still tracked; the bookkeeping is undone only after
		// them.
		if (this.onTriggerExit != null)
		{
			this.onTriggerExit(other);
		}
		if (OnTriggerExitCallback != null)
		{
			OnTriggerExitCallback(other);
		}
		TriggerDisabledEvent triggerDisabledEvent = null;
		// Takes the first hook whose GameObject is the exiting collider's, then unsubscribes it
		// and drops it from the list.
		for (int i = 0; i < disableEvents.Count; i++)
		{
			if (other.gameObject.Equals(disableEvents[i].gameObject))
			{
				triggerDisabledEvent = disableEvents[i];
				break;
			}
		}
		if (triggerDisabledEvent != null)
		{
			triggerDisabledEvent.OnDisableEvent -= OnTriggerBecameInactive;
			disableEvents.Remove(triggerDisabledEvent);
		}
		colliders.Remove(other);
	}

	/// <summary>
	/// Called from a hook's OnDisable: detaches from it, then raises an exit through OnTriggerExit
	/// for each collider on that object still tracked.
	/// </summary>
	private void OnTriggerBecameInactive(TriggerDisabledEvent other)
	{
		other.OnDisableEvent -= OnTriggerBecameInactive;
		disableEvents.Remove(other);
		Collider[] components = other.gameObject.GetComponents<Collider>();
		for (int i = 0; i < components.Length; i++)
		{
			if (colliders.Contains(components[i]))
			{
				OnTriggerExit(components[i]);
			}
		}
	}

	/// <summary>
	/// Unsubscribes from every hook so that a later disable of those objects does not call into
	/// this destroyed component.
	/// </summary>
	private void OnDestroy()
	{
		for (int i = 0; i < disableEvents.Count; i++)
		{
			disableEvents[i].OnDisableEvent -= OnTriggerBecameInactive;
		}
		disableEvents.Clear();
		colliders.Clear();
	}
}
