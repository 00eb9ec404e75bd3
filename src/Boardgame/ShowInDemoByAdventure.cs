/*
 * Deactivates its GameObject whenever ShowForDemo runs, whatever demo configuration is passed in.
 */
using Boardgame;
using UnityEngine;

namespace Boardgame
{
public class ShowInDemoByAdventure : ShowInDemoBase
{
	[SerializeField]
	private LevelSequence.GameType hideIfAdventureAllowed;

	public override void ShowForDemo(DemoVersionConfiguration demoConfig)
	{
		var isActive = false;
		
		gameObject.SetActive(isActive);
	}
}
}
