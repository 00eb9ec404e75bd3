/*
 * Holds a piece's visual references (animators, anchor transforms, particles and renderers) and
 * wraps animator calls so a piece without a piece animator does nothing. Floating-text positions
 * get a random vertical jitter. Particle anchors resolve through a fallback chain that ends at the
 * component's own transform.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;

namespace Boardgame
{
  public class PieceInternalAssets : MonoBehaviour
  {
    [HideInInspector] public DataKeys.BoardPieceId pieceType;
    [HideInInspector] public Animator wobbleAnimator;

    [HideInInspector] public Animator pieceAnimator;

    /// <summary>
    /// These parameter IDs are hashed once and shared by all instances; other parameters are set by
    /// string name.
    /// </summary>
    private static readonly int Wobble = Animator.StringToHash("Wobble");
    private static readonly int IsActive = Animator.StringToHash("IsActive");

    [HideInInspector] public ParticleSystem attackHitParticles;
    [HideInInspector] public ParticleSystem criticalHitParticles;

    [HideInInspector] public Transform midTransform;
    [HideInInspector] public Transform shootTransform;
    [HideInInspector] public Transform rightHandTransform;
    [HideInInspector] public Transform basePlateTransform;
    [HideInInspector] public Transform characterHeightMarker;

    [HideInInspector] public int pv = 0;

    [HideInInspector] public AnimationEventHandler animEventHandler;
    
    [HideInInspector] public MeshRenderer basePlateMR;
    [HideInInspector] public HeroSkinSwap heroSkinRef;
    [HideInInspector] public Transform leftHandTransform;
    [HideInInspector] public Transform headTransform;
    [HideInInspector] public List<Renderer> bodyRenderers;

    [HideInInspector] public ParticleSystem trail;

    /// <summary>
    /// One static generator is shared by all pieces.
    /// </summary>
    private static IRnd rnd = Rnd.NetworkUnsafeRandom();

    public Vector3 GetTextStartPosition()
    {
      var pos = characterHeightMarker.position;
      // Text starts 0.75 to 1.2 units above the height marker, so a marker at y 1.8 puts it
      // between 2.55 and 3.0.
      return new Vector3(pos.x, pos.y + rnd.Range(0.75f, 1.2f), pos.z);
    }

    public void AnimateIsDowned(bool isDowned)
    {
      if (pieceAnimator == null)
        return;
      pieceAnimator.SetBool("IsDowned", isDowned);
    }

    public void AnimatePieceSpawned()
    {
      if (pieceAnimator == null)
        return;
      pieceAnimator.SetTrigger("Spawn");
    }

    /// <summary>
    /// Does a linear scan over the animator's parameters on each call.
    /// </summary>
    public bool HasAnimationParameter(string trigger)
    {
      if (pieceAnimator == null)
        return false;
      foreach (var param in pieceAnimator.parameters)
      {
        if (param.name == trigger)
          return true;
      }
      return false;
    }

    public void TriggerPieceAnimation(string trigger)
    {
      if(pieceAnimator==null)
        return;
      pieceAnimator.SetTrigger(trigger);
    }

    public void AnimateWobble()
    {
      if (wobbleAnimator == null)
        return;
      wobbleAnimator.SetTrigger(Wobble);
    }

    public void SetAnimationBool(string name, bool value)
    {
      if (pieceAnimator == null)
        return;

      pieceAnimator.SetBool(name, value);
    }

    public void SetAnimationInt(string name, int value)
    {
      if (pieceAnimator == null)
        return;

      pieceAnimator.SetInteger(name, value);
    }

    public void SetAnimationFloat(string name, float value)
    {
      if (pieceAnimator == null)
        return;

      pieceAnimator.SetFloat(name, value);
    }

    public void SetAnimationIsActive(bool isActive)
    {
      if (pieceAnimator == null)
        return;

      // The parameter is looked up first, so controllers without IsActive only log instead of
      // being set.
      var hasIsActive = false;
      foreach (var param in pieceAnimator.parameters)
      {
        if (param.name == "IsActive")
        {
          hasIsActive = true;
          break;
        }
      }
      if (hasIsActive)
        pieceAnimator.SetBool(IsActive, isActive);
      else
        Debug.Log($"Piece {pieceType} has no IsActive bool on animator, so not playing active animation");
    }

    public Sequence.ISequenceNode CreateWaitForAnimationSequence()
    {
      if (animEventHandler != null)
        return animEventHandler.CreateWaitForAnimationSequence();
      // Without an animation event handler there is nothing to wait for, so null is returned and
      // callers must handle it.
      return null;
    }

    /// <summary>
    /// Head falls back to Mid when no head transform exists. If the chosen anchor is still missing,
    /// or the anchor is neither Head nor Mid, the wobble animator's transform is used, then this
    /// component's own transform.
    /// </summary>
    public Transform GetParticleHolderFromAnchor(EffectConfig.Config.ParticleAnchor anchor)
    {
      Transform anchorHolder = null;

      if (anchor == EffectConfig.Config.ParticleAnchor.Head)
      {
        anchorHolder = headTransform;
        if (anchorHolder == null)
          anchor = EffectConfig.Config.ParticleAnchor.Mid;
      }

      if (anchor == EffectConfig.Config.ParticleAnchor.Mid)
      {
        anchorHolder = midTransform;
      }

      if (anchorHolder == null && wobbleAnimator != null)
      {
        anchorHolder = wobbleAnimator.transform;
      }

      //No special anchor found so returning root pos
      if (anchorHolder == null)
      {
        anchorHolder = transform;
      }

      return anchorHolder;
    }
  }
}
