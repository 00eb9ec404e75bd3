/*
 * Supplies the list of ambient events available to the caller.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Boardgame.AmbientEvents
{
	public interface IAmbientEventProvider
	{
		public List<IAmbientEvent> GetAmbientEvents();
	}
}
