/*
 * Registers a sibling TComponent with the TRegistry found by SingleInstanceComponentLookup when
 * this object wakes, and unregisters it on destroy.
 */
using UnityEngine;

public abstract class ComponentRegistration<TRegistry, TComponent> : MonoBehaviour
	where TRegistry : Component, IComponentRegistry<TComponent>
	where TComponent : Component
{
	private void Awake()
	{
		if (base.TryGetComponent<TComponent>(out var component))
		{
			GetRegistry().RegisterComponent(component);
		}
	}

	private void OnDestroy()
	{
		// Unregisters only when both the component and a registry are found, using the Try lookup
		// rather than GetRegistry.
		if (base.TryGetComponent<TComponent>(out var component) && TryGetRegistry(out var foundRegistry))
		{
			foundRegistry.UnregisterComponent(component);
		}
	}

	private static TRegistry GetRegistry()
	{
		return SingleInstanceComponentLookup<TRegistry>.GetComponent();
	}

	private static bool TryGetRegistry(out TRegistry foundRegistry)
	{
		return SingleInstanceComponentLookup<TRegistry>.TryGetComponent(out foundRegistry);
	}
}
