using UnityEngine;

namespace Boardgame.Haptic
{
	// Abstract for inheritance
	public abstract class Haptic : ScriptableObject
	{
	}
}
