/*
 * Forwards this die component's assemble and disassemble events to the single shared
 * DiceBehaviourSystem instance, passing itself so that system can react to this die.
 */
using static AssembleDice;
using UnityEngine;

#pragma warning disable 618

namespace Boardgame.NonVR.DiceHandling
{
    public class BaseDiceMonitor : MonoBehaviour, IAssembleDiceComponent
    {
        public void OnAssemble(DiceContext diceContext)
        {
            StartupSingleInstanceBehaviour<DiceBehaviourSystem>.Instance.InvokeDiceAssembled(this);
        }

        public void OnDisassemble()
        {
            StartupSingleInstanceBehaviour<DiceBehaviourSystem>.Instance.InvokeDiceDisassembled(this);
        }
    }
}
