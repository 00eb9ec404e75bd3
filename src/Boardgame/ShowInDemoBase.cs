/*
 * Base for components that set their own visibility for the demo build; each subclass decides in
 * ShowForDemo.
 */
using Boardgame;
using UnityEngine;

namespace Boardgame
{
public abstract class ShowInDemoBase : MonoBehaviour
{
	public abstract void ShowForDemo(DemoVersionConfiguration demoConfig);
}
}
