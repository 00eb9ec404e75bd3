/*
 * Registers and unregisters Unity components; because TComponent is contravariant, a registry of a
 * base component type can be used where a registry of a derived type is expected.
 */
using UnityEngine;

public interface IComponentRegistry<in TComponent> where TComponent : Component
{
    void RegisterComponent(TComponent component);
    void UnregisterComponent(TComponent component);
}
