/*
 * Activates its GameObject when ShowForDemo is called, without reading the demo configuration.
 */
using Boardgame;
using UnityEngine;

namespace Boardgame
{
public class HideInDemo : ShowInDemoBase
{
	public override void ShowForDemo(DemoVersionConfiguration demoConfig)
	{
		gameObject.SetActive(true);
	}
}
}
