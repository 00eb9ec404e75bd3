/*
 * Deactivates its GameObject when ShowForDemo is called, without reading the demo configuration.
 */
using UnityEngine;

namespace Boardgame
{
public class ShowInDemoAlways : ShowInDemoBase
{
	public override void ShowForDemo(DemoVersionConfiguration demoConfig)
	{
		gameObject.SetActive(false);
	}
}
}
