/*
 * Shrinks the die's sphere collider over time once a roll first hits something. Assembly restores
 * the original radius and reads the curve and duration from the dice assets. The first qualifying
 * collision starts the shrink coroutine, and disassembly stops it.
 */
using System.Collections;
using Boardgame;
using Fidelity.UnityMisc;
using UnityEngine;

/// <summary>
/// This class manipulates various parts when the dice is rolling
/// </summary>
[RequireComponent(typeof(Dice))]
public class DiceRolling : MonoBehaviour, AssembleDice.IAssembleDiceComponent
{
    private SphereCollider sphereCollider;
    private bool modifyingRoll;
    private float sphereColliderStartRadius;
    private bool firstTimeAssembled;
    private float sphereColliderScaleDownTime;
    private AnimationCurve sphereColliderScale;
    private Dice dice;

    public void OnAssemble(AssembleDice.DiceContext diceContext)
    {
        // The original radius is read only once, so later assemblies restore it rather than a
        // shrunken value.
        if (!firstTimeAssembled)
        {
            sphereCollider = this.ComponentOnGameObject<SphereCollider>();
            sphereColliderStartRadius = sphereCollider.radius;
            firstTimeAssembled = true;
            sphereColliderScaleDownTime = diceContext.diceAssets.sphereShrinkDuration;
        }
        sphereCollider.radius = sphereColliderStartRadius;
        sphereColliderScale = diceContext.diceAssets.sphereColliderScale;
        modifyingRoll = false;
        dice = GetComponent<Dice>();
    }

    public void OnDisassemble()
    {
        StopAllCoroutines();
    }

    #region Unity Hooks
    private void OnCollisionEnter()
    {
        if (dice?.pv == null)
        {
            return;
        }

        // The shrink is skipped without a PhotonView and, in AR, on clients that do not own the
        // die. modifyingRoll limits it to one shrink per assembly.
        if (!dice.pv.IsMine && MotherbrainGlobalVars.IsInAR)
        {
            return;
        }

        if (modifyingRoll)
        {
            return;
        }
        StartCoroutine(ScaleDownSphereCollider());
        modifyingRoll = true;
    }

    #endregion

    #region Roll Modification

    private IEnumerator ScaleDownSphereCollider()
    {
        float time = 0;
        while (time <= sphereColliderScaleDownTime)
        {
            var normalizedTime = Mathf.Clamp01(time / sphereColliderScaleDownTime);
            var radiusScale = sphereColliderScale.Evaluate(normalizedTime);
            // The radius follows the curve over normalized time, floored at a tenth of the start
            // radius; a curve value of 0.05 still gives 0.1 times the start radius.
            sphereCollider.radius = sphereColliderStartRadius * Mathf.Max(0.1f, radiusScale);
            time += Time.deltaTime;
            yield return null;
        }
    }

    #endregion
}
