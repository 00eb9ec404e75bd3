/*
 * Tints an avatar by player slot, setting its renderer's main texture offset to one of four fixed
 * values.
 */
using UnityEngine;

public class AvatarPlayerColorTag : MonoBehaviour
{
	private static readonly Vector2 uvOffsetGreen  = new Vector2(0.5f, 0.5f);
	private static readonly Vector2 uvOffsetBlue   = new Vector2(0f, 0f);
	private static readonly Vector2 uvOffsetYellow = new Vector2(0.0f, 0.5f);
	private static readonly Vector2 uvOffsetPurple = new Vector2(0.5f, 0.0f);
    
	/// <summary>
	/// Indexed by player slot: 0 yellow, 1 green, 2 blue, 3 purple.
	/// </summary>
	private Vector2[] playerBaseMaterialOffset = 
	{
		uvOffsetYellow,
		uvOffsetGreen,
		uvOffsetBlue,
		uvOffsetPurple
	};
	
	public void SetPlayerSlot(int playerSlot) {
		Renderer renderer = GetComponent<Renderer>();
		// Slots outside 0 to 3, and objects with no Renderer, are ignored; reading
		// renderer.material gives this renderer its own material instance.
		if(renderer != null && playerSlot >= 0 && playerSlot < 4) {
			renderer.material.SetTextureOffset("_MainTex", playerBaseMaterialOffset[playerSlot]);
		}
	}
}
