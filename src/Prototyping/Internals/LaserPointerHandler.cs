/*
 * Casts one hand's pointer ray and caches, once per frame, which Grabbable it hits, where it hits,
 * and how long the drawn pointer should be. UpdatePointerHit does the raycast and fills
 * lastPointerHit. GetCurrentPointerHit and Tick call it only when the cached frame number differs
 * from Time.frameCount, or when a recast is forced. While laserDisabled is set, callers get
 * disabledPointerHit instead.
 */
using Boardgame;
using UnityEngine;

namespace Prototyping.Internals
{
  public class
    LaserPointerHandler
  {
    public struct PointerHit
    {
      public Grabbable lastHit;
      public Grabbable currentHit;
      public int currentHitId;
      public float pointerLength;
      public Vector3 pointerHit;

      /// <summary>
      /// True on the update where the hovered Grabbable changes, including from null to an object
      /// and back to null.
      /// </summary>
      public bool NewHit() { return currentHit != lastHit; }
    }

    PointerHit lastPointerHit;
    PointerHit disabledPointerHit;
    int lastPointerHitFrame;
    HandType laserType;
    public bool laserDisabled;
    
    public static float defaultLaserPointerLength = 5f;
    readonly Boardgame.LaserPointerConfigData laserPointerConfigData;
    
    public LaserPointerHandler(HandType laserType, Boardgame.LaserPointerConfigData laserPointerConfigData)
    {
      this.laserType = laserType;
      this.laserPointerConfigData = laserPointerConfigData;
    }

    public void Reset()
    {
      lastPointerHit = default;
    }

    public PointerHit GetCurrentPointerHit(bool forceNew = false)
    {
      if (laserDisabled)
        return disabledPointerHit;

      if (lastPointerHitFrame != Time.frameCount || forceNew)
        UpdatePointerHit();
      return lastPointerHit;
    }

    public void Tick()
    {
      if (lastPointerHitFrame != Time.frameCount)
      {
        UpdatePointerHit();
      }
    }

    void UpdatePointerHit()
    {
      lastPointerHitFrame = Time.frameCount;
      Ray input = RG.GetPointerRay(laserType);
      // Moving currentHit into lastHit before recasting is what lets NewHit compare this update
      // with the previous one.
      lastPointerHit.lastHit = lastPointerHit.currentHit;

      // Prioritized layers are tried first, so an object on them wins even if an ordinary
      // interactable lies nearer. The second cast runs only on a miss, and both reach 99 units.
      var hitSomething = Physics.Raycast(input,
        out var hit,
        99,
        laserPointerConfigData.prioritizedInteractableLayers.value);
      if (!hitSomething)
        hitSomething = Physics.Raycast(input,
          out hit,
          99,
          laserPointerConfigData.interactableLayers.value);

      var pointerLength = defaultLaserPointerLength;
      if (hitSomething)
      {
        // The length comes from the original hit, before any proxy substitution below.
        pointerLength = (input.origin - hit.point).magnitude;

        if (hit.collider.CompareTag("GrabbableProxy"))
        {
          var grabbableProxy = hit.collider.GetComponent<GrabbableProxy>();
          if (grabbableProxy != null)
          {
            // A proxy may redirect the hit to another collider; its result is kept only if it
            // names a collider.
            RaycastHit newHit = grabbableProxy.RaycastProxy(hit);
            if (newHit.collider != null)
              hit = newHit;
          }
        }
      }

      if (hitSomething)
      {
        int id = lastPointerHit.currentHitId;
        // GetComponent runs only when the hit GameObject changes, so a steady hover reuses the
        // cached Grabbable, which stays null if the object has none.
        if (hit.collider.gameObject.GetInstanceID() != id)
        {
          lastPointerHit.currentHit = hit.collider.gameObject.GetComponent<Grabbable>();
          lastPointerHit.currentHitId = hit.collider.gameObject.GetInstanceID();
        }

        lastPointerHit.pointerHit = hit.point;
        lastPointerHit.pointerLength = pointerLength;
      }
      else
      {
        lastPointerHit.currentHit = null;
        lastPointerHit.currentHitId = 0;
        lastPointerHit.pointerHit = Vector3.zero;
        // On a miss the pointer keeps defaultLaserPointerLength, 5 units unless changed, and the
        // hit point reads as zero.
        lastPointerHit.pointerLength = pointerLength;
      }
    }
  }
}
