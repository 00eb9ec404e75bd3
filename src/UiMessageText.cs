/*
 * Places a floating text panel along a ray from a helper transform under the active camera. The
 * panel sits at maxDist (scaled by the local avatar), is pulled nearer by the first box-cast hit
 * or by a speaking piece's height marker, and is clamped at minDist. Show sets the text at once
 * with an optional timed Hide; Speak reveals it word by word in a coroutine and then runs a
 * callback. Both register OnTick on RG.OnTickListener once, guarded by isTicking, and OnTick eases
 * the panel toward its wanted position. Hide unregisters it and resets state, and IsSpeaking makes
 * Show ignore calls during speech.
 */
using System;
using System.Collections;
using Boardgame;
using Boardgame.BoardEntities;
using Fidelity.UnityMisc;
using Prototyping;
using TMPro;
using UnityEngine;

public class UiMessageText : MonoBehaviour {

  [SerializeField] private bool debug;

  private TextMeshProUGUI textField;
  private CanvasGroup canvasGroup;
  /// <summary>
  /// Set by Speak and cleared when the word coroutine ends or Hide runs.
  /// </summary>
  public bool IsSpeaking { get; private set; }

  private Transform cameraForward;
  private Transform pieceTransform;


  [SerializeField] private float maxDist;
  [SerializeField] private float minDist;

  //Debug stuff
  private GameObject debugNear;
  private GameObject debugFar;
  private GameObject debugHit;

  private GameObject dialougeIndicator;

  /// <summary>
  /// Set in OnDestroy so StartAutoAdjustTextField never registers a tick handler on a destroyed
  /// object.
  /// </summary>
  private bool isDestroyed;
  private bool isTicking;
  private float countdown;
  private float longCountdown;

  private void Awake() {
    textField = Find.ComponentInChildren<TextMeshProUGUI>(this);
    canvasGroup = Find.ComponentInChildren<CanvasGroup>(this);

    // The panel starts hidden until Show or Speak activates it.
    gameObject.SetActive(false);

    string goName = "MessageRayForward";
    // Reuses a child of the camera with this name if one is found; if the lookup throws, the child
    // is created under the camera at zero offset and tilted 10 degrees about X.
    try {
      cameraForward = Find.ChildByName(this, RG.ActiveCamera.gameObject, goName)!.transform;
    } catch {
      var go = new GameObject(goName);
      cameraForward = go.transform;
      cameraForward.SetParent(RG.ActiveCamera.transform);
      cameraForward.localPosition = Vector3.zero;
      cameraForward.localScale = Vector3.one;
      cameraForward.localRotation = Quaternion.Euler(10, 0, 0);
    }

    //Debug
    debugNear = Find.ChildByName(this, "Near")!;
    debugFar = Find.ChildByName(this, "Far")!;
    debugHit = Find.ChildByName(this, "Hit")!;

    // Outside debug mode the markers are hidden, though GetTextPosition still moves them on every
    // call.
    if (!debug) {
      debugNear.SetActive(false);
      debugFar.SetActive(false);
      debugHit.SetActive(false);
    }
  }


  public void Show(string text, float seconds = -1) {
    if (IsSpeaking) {
      return;
    } 
    
    canvasGroup.alpha = 1;
    gameObject.SetActive(true);
    textField.text = text;

    // Cancels any pending auto-hide or move tween from an earlier message.
    LeanTween.cancel(gameObject);
    // The default of -1 keeps the message up until Hide; for example, Show("Hi", 3) hides it after
    // 3 seconds.
    if (seconds > -1) {
      LeanTween.delayedCall(gameObject, seconds, Hide);
    }
    
    // AdjustDistance snaps into place at once, and later ticks only ease toward the target.
    StartAutoAdjustTextField();
  }

  private void StartAutoAdjustTextField() {
    if (isTicking || isDestroyed) {
      return;
    }
    AdjustDistance();
    RG.OnTickListener += OnTick;
    isTicking = true;
  }

  private void OnTick() {
    Vector3 wantedPos = GetTextPosition();

    // The position check runs about every 0.1 seconds; the offset is measured in avatar-scale
    // units. Normally it moves past 0.07, but on a check where the 5-second timer has expired,
    // including the first, it moves only past 0.7. At avatar scale 1, a drift of 0.1 moves on a
    // normal check and not on a 5-second one.
    if (countdown <= 0) {
      countdown = 0.1f; //every 0.1s

      float offset = Vector3.Distance(transform.position, wantedPos) / GetAvatarScale().x;
      float longOffset = 0.7f;
      float shortOffset = 0.07f;

      bool movePosition = offset > shortOffset;

      if (longCountdown <= 0) {
        longCountdown = 5f; //every 5s
        movePosition = offset > longOffset;
      }

      if (movePosition) {
        LeanTween.move(gameObject, wantedPos, 1).setEase(LeanTweenType.easeOutSine);
      }
    }

    // Scale is refreshed on every tick, outside the 0.1-second throttle.
    transform.localScale = GetTextScale();
    countdown -= Time.deltaTime;
    longCountdown -= Time.deltaTime;
  }


  private void AdjustDistance() {
    transform.position = GetTextPosition();
    transform.localScale = GetTextScale();
  }

  private Vector3 GetAvatarScale() {
    int playerSlot = PlayerHub.MyPlayerSlot;
    return AvatarController.Instance.GetAvatarRoot(playerSlot).localScale;
  }

  private Vector3 GetTextScale() {
    // For example, an avatar scale of 30 gives a text scale of 1.
    return GetAvatarScale() / 30;
  }

  private Vector3 GetTextPosition() {
    float scale = GetTextScale().x;
    // The cast box matches the panel size at the current scale, and the origin is pushed forward
    // by its depth.
    Vector3 boxSize = new Vector3(4.5f, 2.2f, 0.01f) * scale;
    Vector3 cameraPos = cameraForward.position;
    Vector3 cameraDir = cameraForward.forward;

    cameraPos += cameraDir * boxSize.z;

    float tMax = maxDist * scale;

    //If there's a piece, then TMax = Piece Distance or MaxDist
    if (pieceTransform != null) {
      float pieceDistance = Vector3.Distance(cameraPos, pieceTransform.position);
      if (pieceDistance < tMax) {
        tMax = pieceDistance;
      }
    }

    float tMin = minDist * scale;
    float distance = tMax;

    string collided = "";

    debugHit.gameObject.SetActive(false);

    // The box is cast with the panel's own rotation out to tMax; a hit brings the text in to the
    // hit distance.
    if (Physics.BoxCast(cameraPos, boxSize, cameraDir, out var hit, transform.rotation, distance)) {
      float hitDistance = hit.distance;
      collided = hit.collider.name;
      distance = hitDistance;

      if (debug) {
        debugHit.gameObject.SetActive(true);
        debugHit.transform.position = hit.point;
      }
    }

    if (debug) {
      // In debug mode the text shows the collision result instead, and SpeakCoroutine stops
      // appending words.
      textField.text = $"collided with '{collided}', dist: {distance}";
    }

    // For example, with minDist 0.5, maxDist 2 and scale 1, a hit at 0.2 still places the text at
    // 0.5.
    distance = Mathf.Clamp(distance, tMin, tMax);

    Vector3 clampedPosition = cameraPos + cameraDir * distance;

    debugNear.transform.position = cameraPos + cameraDir * tMin;
    debugFar.transform.position = cameraPos + cameraDir * tMax;
    return clampedPosition;
  }

  public void Speak(Piece piece, string text, bool showIndicator, Action callback) {
    if (IsSpeaking) {
      // Interrupting a speech stops its coroutine, so that speech's callback never runs.
      StopAllCoroutines();
    }
    
    DestroyDialougeIndicator();
    IsSpeaking = true;

    // This marker is what GetTextPosition measures against to cap the distance.
    pieceTransform = piece.GetPieceInternalAssets().characterHeightMarker;

    canvasGroup.alpha = 1;
    LeanTween.cancel(gameObject);

    gameObject.SetActive(true);
    // Cleared here so the coroutine can append the text one word at a time.
    textField.text = "";

    StartAutoAdjustTextField();

    StartCoroutine(SpeakCoroutine(text, () => {
      DestroyDialougeIndicator();
      callback?.Invoke();
    }));
  }

  private void DestroyDialougeIndicator() {
    if (dialougeIndicator != null) {
      Destroy(dialougeIndicator);
    }

    dialougeIndicator = null;
  }
  
  
  private IEnumerator SpeakCoroutine(string text, Action callback) {
    string[] words = text.Split(' ');
    for (var i = 0; i < words.Length; i++) {
      if (!debug) {
        textField.text += words[i] + " ";
      }

      // Words ending in '.', ',' or '!' pause 1 second and others 0.13; the last word always waits
      // 2. For example, "Hello there." waits 0.13 after "Hello" and 2 after "there.".
      float pause = words[i].EndsWith(".") || words[i].EndsWith(",") || words[i].EndsWith("!") ? 1f : 0.13f;

      if (i == words.Length - 1) {
        pause = 2f;
      }

      // Waits frame by frame using deltaTime, one yield per frame.
      while (pause > 0) {
        pause -= Time.deltaTime;
        yield return null;
      }
    }

    // The panel stays visible after speech ends; only Hide or FadeOutAndHide removes it.
    IsSpeaking = false;
    callback?.Invoke();
  }

  public void Hide() {
    pieceTransform = null;
    // Resetting isTicking lets the next Show or Speak register the tick handler again.
    RG.OnTickListener -= OnTick;
    isTicking = false;

    LeanTween.cancel(gameObject);
    // Deactivating the object also stops a running SpeakCoroutine, so its callback does not run.
    gameObject.SetActive(false);
    IsSpeaking = false;
  }

  public void FadeOutAndHide(Action callback) {
    // Fades the alpha to 0 over 1 second before hiding; Show and Speak reset it to 1.
    LeanTween.alphaCanvas(canvasGroup, 0, 1).setOnComplete(() => {
      Hide();
      callback?.Invoke();
    });
  }

  private void OnDestroy() {
    LeanTween.cancel(gameObject);
    // Unregistering here keeps the tick event from calling into a destroyed object.
    RG.OnTickListener -= OnTick;
    isDestroyed = true;
  }
}
