/*
 * Finds the Grabbables inside a sphere around this object or around a tracked index fingertip, and
 * caches the list once per frame. Init must be called first, because the overlap uses the layers
 * in laserPointerConfigData and the finger variant reads the hand tracking controller. Both
 * getters hand out the same reused list.
 */
using System;
using System.Collections.Generic;
using Fidelity.UnityMisc;
using UnityEngine;

namespace Prototyping.Internals
{
  public class PollTouchingObjects : MonoBehaviour
  {
    public float radius;
    BaseHandTrackingController handTrackingController;
    Boardgame.LaserPointerConfigData laserPointerConfigData;
    readonly HashSet<int> overlappingGameObjects = new HashSet<int>(30);
    readonly List<Grabbable> grabbables = new List<Grabbable>(20);

    readonly Collider[] overlappingColliders = new Collider[32];

    int lastUpdated = -1;

    public void Init(BaseHandTrackingController handTrackingController,
      Boardgame.LaserPointerConfigData laserPointerConfigData)
    {
      this.handTrackingController = handTrackingController;
      this.laserPointerConfigData = laserPointerConfigData;
    }

    public IReadOnlyList<Grabbable> GetGrabbables()
    {
      if (lastUpdated != Time.frameCount)
      {
        UpdateGrabbables(transform.position);
      }

      return grabbables;
    }

    /// <summary>
    /// Shares the per-frame cache with GetGrabbables, so every call in a frame returns the list
    /// built by that frame's first call, whichever position it used.
    /// </summary>
    public IReadOnlyList<Grabbable> GetGrabbablesAtIndexFingerPosition(HandType hand)
    {
      if (lastUpdated != Time.frameCount)
      {
        var pos = hand switch
        {
          HandType.Left => handTrackingController.indexLeft.position,
          HandType.Right => handTrackingController.indexRight.position,
          _ => throw new ArgumentOutOfRangeException()
        };
        UpdateGrabbables(pos);
      }

      return grabbables;
    }

    void UpdateGrabbables(Vector3 pos)
    {
      overlappingGameObjects.Clear();
      grabbables.Clear();

      var tf = transform;

      // The radius follows the object's x scale: a radius of 0.05 under scale 2 gives 0.1. Only
      // the first 32 colliders fit the buffer.
      var count = Physics.OverlapSphereNonAlloc(
        pos,
        radius * tf.lossyScale.x,
        overlappingColliders,
        laserPointerConfigData.interactableLayers.value);
      for (var i = 0; i < count; i++)
      {
        var gameObj = overlappingColliders[i].gameObject;
        var id = gameObj.GetInstanceID();
        // One GameObject can own several overlapping colliders; the ID set keeps it from being
        // added twice.
        if (overlappingGameObjects.Contains(id))
          continue;
        overlappingGameObjects.Add(id);
        var grabbable = Find.ComponentOrNull<Grabbable>(gameObj);
        if (grabbable)
          grabbables.Add(grabbable);
      }

      lastUpdated = Time.frameCount;
    }
  }
}
