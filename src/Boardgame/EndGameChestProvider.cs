/*
 * Exposes the EndGameChest assigned in the inspector so other code can reach it through this
 * object.
 */
using UnityEngine;

namespace Boardgame
{
public class EndGameChestProvider : MonoBehaviour
{
	[SerializeField]
	private EndGameChest endGameChest;

	public EndGameChest GetEndGameChest()
	{
		return endGameChest;
	}
}
}
