/*
 * Asset holding two view prefabs for status-effect keys, a normal one and a boss one.
 */
using UnityEngine;

namespace Boardgame.Ui
{
	[CreateAssetMenu(menuName = "ScriptableObjects/AbovePieceInfo/KeyConfig")]
	public class AbovePieceInfoKeyConfig : ScriptableObject
	{
		public GameObject keyStatusEffectKeyViewGO;
		public GameObject bossKeyStatusEffectKeyViewGO;
	}
}
