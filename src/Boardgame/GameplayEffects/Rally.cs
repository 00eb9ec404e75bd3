/*
 * Holds only a coroutine that waits 1.5 seconds and then disables this component.
 */
using System.Collections.Generic;
using Boardgame.PrefabRegistries;
using Fidelity.Singleton;
using Fidelity.UnityMisc;
using UnityEngine;
using UnityEngine.Audio;
using Utils;
using Sequence = Boardgame.Sequence;

namespace Boardgame.GameplayEffects
{
    public class Rally : GameplaySequence
    {
        System.Collections.IEnumerator DelayAnimation()
        {
            yield return new WaitForSeconds(1.5f);
            enabled = false;
        }
    }
}
