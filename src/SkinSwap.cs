/*
 * Base for skin components; each subclass's UpdateSkin writes its assigned meshes and materials
 * into its renderers.
 */
using UnityEngine;

public abstract class SkinSwap : MonoBehaviour
{
	public abstract void UpdateSkin();
}
