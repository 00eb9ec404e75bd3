/*
 * Finds one TComponent in the active scene and caches it in a static field, one field for each
 * component type. TryGetComponent returns the cached instance while it still exists and otherwise
 * searches again, including inactive objects. GetComponent throws MissingComponentException when
 * nothing is found.
 */
using Fidelity;
using Fidelity.UnityMisc;
using UnityEngine;

public class SingleInstanceComponentLookup<TComponent> : MonoBehaviour where TComponent : Component
{
    private static TComponent component;

    public static TComponent GetComponent()
    {
        if (!TryGetComponent(out TComponent foundComponent))
        {
            throw new MissingComponentException("Unable to find required Component in scene: " + typeof(TComponent).FullName);
        }

        return foundComponent;
    }

    public static bool TryGetComponent(out TComponent foundComponent)
    {
        // A destroyed Unity object tests false, so a stale cache triggers a fresh search.
        if (component)
        {
            foundComponent = component;
            return true;
        }
        
        var components = Find.ComponentsInActiveScene<TComponent>(includeInactive:true);
        // Only the first match is kept; with none, the cache stays null and the next call searches
        // again.
        component = components.Count > 0 ? components[0] : default;
        
        foundComponent = component;
        return foundComponent != null;
    }
}
