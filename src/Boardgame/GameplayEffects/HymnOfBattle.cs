/*
 * Declares a gameplay sequence type that adds no members of its own.
 */
using Boardgame.BoardEntities.Abilities;
using Boardgame.Sequence;
using UnityEngine;

namespace Boardgame.GameplayEffects
{
	public class HymnOfBattle : GameplaySequence
	{
	}
}
