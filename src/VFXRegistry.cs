/*
 * Maps each VFXId to its prefab, built from a VFXMappings list. The constructor also stores itself
 * in the static Instance, so the newest registry replaces any earlier one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VFXRegistry
{
	public static VFXRegistry Instance;

	private readonly Dictionary<DataKeys.VFXId, GameObject> _mappings = new Dictionary<DataKeys.VFXId, GameObject>();

	public VFXRegistry(VFXMappings mappings)
	{
		foreach (var mapping in mappings.vfxList)
		{
			// Dictionary.Add throws if the list repeats an id.
			_mappings.Add(mapping.vfxId, mapping.prefab);
		}

		Instance = this;
	}

	public GameObject GetVFX(DataKeys.VFXId id)
	{
		// None yields null; any other id that is not registered throws.
		if (id == DataKeys.VFXId.None) return null;

		if (_mappings.TryGetValue(id, out var result)) return result;

		throw new Exception($"VFX with id '{id}' not registered in VFXRegistry for platform {MotherbrainGlobalVars.SelectedPlatform}");
	}
}
