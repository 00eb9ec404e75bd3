/*
 * Delegate for hand trigger events that passes the hand's HandType and the other GameObject.
 */
using Prototyping.Gui;
using UnityEngine; 

namespace Prototyping 
{ 
    public delegate void HandTriggerEvent( HandType handType, GameObject other );
}
