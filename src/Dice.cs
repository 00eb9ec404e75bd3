/*
 * Drives one physical die from assembly through throw to a resolved outcome. OnAssemble caches the
 * rigidbody, grabbable, network mover and assets from the context, then subscribes to grab, touch
 * and throw events. Grabbing makes the body kinematic; throwing randomizes its rotation, enforces
 * a minimum spin and speed and starts waiting for rest. On the locally owned copy, Update polls
 * until the body sleeps or a timeout forces it to, reads the upward face, shows the result and
 * sends it by RPC so other clients take the same pose and outcome. A mocked outcome, set by
 * ResolveDice or ResolveDiceWithFakeThrow, overrides the face reading until the next assembly.
 */
using System;
using Boardgame;
using Boardgame.Haptic;
using Boardgame.Networking;
using Boardgame.PrefabRegistries;
using Fidelity.UnityMisc;
using Photon.Pun;
using Prototyping;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

[RequireComponent(typeof(DiceRolling))]
public class Dice : MonoBehaviour, AssembleDice.IAssembleDiceComponent
{
    /// <summary>
    /// None marks the absence of a result: GetOutcome returns it when no face points upward, and as
    /// mockedOutcome it means the physical reading is used.
    /// </summary>
    public enum Outcome
    {
        None,
        Miss,
        Hit,
        Crit
    }

    /// <summary>
    /// Height below which a rolling die counts as fallen. The owner resets the die to
    /// startPosition, and viewers in DiceBufferedNetMove use startPosition instead of a received
    /// position below this height.
    /// </summary>
    public const float LOWEST_Y = -0.5f;

    /// <summary>
    /// Raised by ShowDiceDisplay with the outcome already folded into Miss, Hit or Crit, and only
    /// when the assets do not skip the particle celebration.
    /// </summary>
    public Action<Outcome> PresentResult;

    /// <summary>
    /// When not None, GetOutcome returns this instead of reading the faces; OnAssemble clears it.
    /// </summary>
    Outcome mockedOutcome = Outcome.None;

    GameObject diceDisplay;
    public PhotonView pv = null;
    Rigidbody rb = null;
    Grabbable grabbable = null;
    private DiceBufferedNetMove netMove = null;
    DiceAssets diceAssets;
    /// <summary>
    /// Seconds after a throw before UpdateOnServer forces the rigidbody to sleep, so a die that
    /// keeps jittering still resolves.
    /// </summary>
    public float forceRestDelay = 4.0f;
    /// <summary>
    /// True from a throw until the die rests. DiceBufferedNetMove reads it to tell viewers the die
    /// is in flight, and AutoThrow ignores calls while it is set.
    /// </summary>
    public bool waitForRigidBodyToRest = false;
    public Vector3 startPosition = Vector3.zero;
    bool mayTriggerSoundOnCollision;
    /// <summary>
    /// Seconds left before the result display hides itself; counted down in UpdateOnServer.
    /// </summary>
    float showTimer;
    float timeThrown;
    bool hasResolved;
    IPs5Manager ps5Manager;
    IHapticModule hapticModule;
    bool useCustomGravity;
    float gravityStrength;
    bool isOwnedLocally;
    /// <summary>
    /// Angular speed a throw is raised to. It is also set as the rigidbody's maximum, so throws end
    /// up spinning at exactly this rate.
    /// </summary>
    float minAngularVelocity = 50.265484f;
    /// <summary>
    /// Computed once at field initialization from the gravity setting; for example, a gravity
    /// magnitude of 9.82 gives 1.5.
    /// </summary>
    float minLinearVelocity = Mathf.Abs(Physics.gravity.magnitude / 9.82f) * 1.5f;

    [field: SerializeField]
    public DiceType DiceType { get; set; }

    /// <summary>
    /// Picks a face uniformly from the registered prefab's face markers, with no physics involved.
    /// A die with six faces, two of them Hit, returns Hit one time in three.
    /// </summary>
    public static Outcome GetRandomOutcomeFromDice(DiceType diceType)
    {
        if (diceType == DiceType.None)
        {
            throw new Exception("Cannot get random outcome from dice of type None");
        }
        DiceFaceNormal[] diceFaceNormals = DiceRegistry.Instance.GetPrefab(diceType).ComponentOnGameObject<DiceAssets>().DiceFaceNormals;
        return diceFaceNormals[UnityEngine.Random.Range(0, diceFaceNormals.Length)].Value;
    }

    public bool HasResolved => hasResolved;

    public Grabbable GetGrabbable => grabbable;

    public void OnEnable()
    {
        showTimer = 0;
    }

    public void OnAssemble(AssembleDice.DiceContext context)
    {
        // Per-roll state is reset because the same component is assembled again for each use.
        // Gravity stays off until a grab turns it on.
        hasResolved = false;
        mockedOutcome = Outcome.None;
        waitForRigidBodyToRest = false;
        startPosition = transform.position;
        rb = context.rigidbody;
        rb.useGravity = false;
        grabbable = context.grabbable;
        netMove = context.bufferedNetMove;
        diceAssets = context.diceAssets;
        isOwnedLocally = context.isOwnedLocally;

        if (MotherbrainGlobalVars.IsRunningOnPlayStation5)
        {
            ps5Manager = Ps5ManagerFactory.GetOrCreatePs5Manager();
            hapticModule = ps5Manager.GetHapticModule();
        }

        RG.Log("T22", $"Dice assembled with viewId {grabbable.networkID}");

        // The result display is a separate scene object, not a child of the die, so OnDisassemble
        // and OnDestroy destroy it explicitly.
        diceDisplay = Object.Instantiate(diceAssets.diceDisplayPrefab);
        // The display is visible only on the owning client, and only when the die also has an idle
        // animation. It floats 1.4 units above the die, facing away from the camera.
        diceDisplay.SetActive(pv != null && pv.IsMine && GetComponent<DiceIdleAnimation>() != null);
        if (pv != null && pv.IsMine)
        {
            diceDisplay.transform.position = transform.position + new Vector3(0, 1.4f, 0);
            diceDisplay.transform.forward = transform.position - RG.ActiveCamera.transform.position;
        }

        // The throw prompt panel is used only on non-VR platforms.
        Find.ComponentOnChild<DiceThrowPromptPicker>(this, diceDisplay, "Panel").enabled = MotherbrainGlobalVars.IsRunningOnNonVRPlatform;

        gravityStrength = Physics.gravity.magnitude;
        useCustomGravity = false;

        // Each assembly adds these handlers and OnDisassemble removes them; without the removal, a
        // reassembled die would run every handler twice.
        grabbable.OnThrown += OnDiceThrown;
        grabbable.OnGrabStatusChanged += OnGrabbed;
        grabbable.OnLocalTouchStatusChanged += OnTouched;

        MotherbrainAudio.DiceAppear(gameObject.transform);
    }

    public void OnDisassemble()
    {
        grabbable.OnThrown -= OnDiceThrown;
        grabbable.OnGrabStatusChanged -= OnGrabbed;
        grabbable.OnLocalTouchStatusChanged -= OnTouched;

        if (MotherbrainGlobalVars.IsRunningOnPresto)
        {
            ps5Manager.UseAdaptiveTriggers(HandType.Invalid, false, HapticId.DiceFeedback, AdaptiveTriggerType.DiePickup);
        }

        if (diceDisplay)
        {
            Destroy(diceDisplay);
        }

        useCustomGravity = false;
    }

    private void OnGrabbed(Grabbable who, HandId handId, bool status)
    {
        // On grab: hide the result, cancel any pending rest wait and hold the body kinematic so
        // the hand drives it.
        if (status)
        {
            diceDisplay.SetActive(false);
            showTimer = 0f;
            waitForRigidBodyToRest = false;
            rb.isKinematic = true;
            rb.constraints = RigidbodyConstraints.None;

            if (MotherbrainGlobalVars.IsInAR)
            {
                // In AR with a tilted avatar, FixedUpdate applies gravity along the avatar's down
                // vector instead, so the built-in gravity is left off.
                if (StartupSingleInstanceBehaviour<AvatarController>.Instance.IsMyAvatarTilted())
                {
                    // Custom gravity is needed in situation where my avatar is tilted and the dice are unaligned with the table
                    useCustomGravity = true;
                    return;
                }
            }

            // Only the owning client simulates falling; other clients take their motion from
            // DiceBufferedNetMove.
            if (!isOwnedLocally) return;

            rb.useGravity = true;
        }
    }

    private void OnTouched(Grabbable who, HandId handId, bool status)
    {
        if (MotherbrainGlobalVars.IsRunningOnPresto)
        {
            // Adaptive trigger feedback turns on when a hand touches the die and off when the hand
            // leaves, except while the die is held, so the effect stays on during the grab.
            if (status)
            {
                // Hand is touching
                ps5Manager.UseAdaptiveTriggers(handId.HandType, status, HapticId.DiceFeedback, AdaptiveTriggerType.DiePickup);
            }
            else if (!grabbable.IsGrabbing)
            {
                // Hand goes hover
                ps5Manager.UseAdaptiveTriggers(handId.HandType, status, HapticId.DiceFeedback,
                    AdaptiveTriggerType.DiePickup);
            }
        }
    }

    /// <summary>
    /// Ensures a throw never looks like a limp drop. Angular velocity below the minimum is scaled
    /// up along its own axis, or given a random axis if it is near zero. With VelocityChange the
    /// torque adds to the current spin, so 10 plus 50.27 gives 60.27, which the maximum then caps
    /// at 50.27. Linear speed below the minimum is scaled up, or, if near zero, replaced by a
    /// launch tilted 15 to 44 degrees from vertical.
    /// </summary>
    private void EnforceVelocityConstraints()
    {
        Vector3 angularVel = rb.angularVelocity;
        float angularVelMag = angularVel.magnitude;
        Vector3 vel = rb.velocity;
        float velMag = vel.magnitude;

        diceDisplay.SetActive(false);

        rb.maxAngularVelocity = minAngularVelocity;
        if (angularVelMag < minAngularVelocity)
        {
            if (angularVelMag > float.Epsilon)
            {
                angularVel *= (minAngularVelocity / angularVelMag);
            }
            else
            {
                angularVel = Random.insideUnitSphere * minAngularVelocity;
            }

            rb.AddTorque(angularVel.x, angularVel.y, angularVel.z, ForceMode.VelocityChange);
        }
        if (velMag < minLinearVelocity)
        {
            if (velMag > float.Epsilon)
            {
                vel *= (minLinearVelocity / velMag);
            }
            else
            {
                vel = Quaternion.AngleAxis(Random.Range(15, 45), Vector3.left) *
                    Quaternion.AngleAxis(Random.Range(0, 359), Vector3.up) *
                    Vector3.up;

                vel *= minLinearVelocity;
            }
            rb.velocity = vel;
        }
    }


    private void OnDiceThrown(Grabbable who)
    {
        diceDisplay.SetActive(false);
        // A uniformly random orientation at release keeps the result independent of how the die
        // was held.
        transform.localRotation = Random.rotationUniform;
        EnforceVelocityConstraints();

        if(!MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
        {
            rb.isKinematic = false;
        }

        grabbable.isGrabbable = false; // Make it so the player can't grab the dice until it is resolved
        // Starts the rest wait in UpdateOnServer; timeThrown anchors the forceRestDelay timeout.
        waitForRigidBodyToRest = true;
        // Allows one bounce sound for this throw.
        mayTriggerSoundOnCollision = true;
        timeThrown = Time.time;

        if (MotherbrainGlobalVars.IsRunningOnPlayStation5)
        {
            if (MotherbrainGlobalVars.IsRunningOnPresto)
            {
                ps5Manager.UseAdaptiveTriggers(HandType.Invalid, false, HapticId.DiceFeedback, AdaptiveTriggerType.DiePickup);
            }

            hapticModule?.Play(HapticHand.Unspecified, "Grapple");
        }
    }

    private void Update()
    {
        // A die without a PhotonView neither resolves nor turns its display.
        if(pv == null)
        {
            return;
        }

        // Only the owning client decides when the die has stopped and what it shows.
        if(isOwnedLocally)
        {
            UpdateOnServer();
        }

        if(MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
        {
            // On non-VR platforms the display eases toward facing along the camera-to-die
            // direction, at a rate of 1.5 times the frame time.
            var rotation = Quaternion.LookRotation(transform.position - RG.ActiveCamera.transform.position, Vector3.up);
            diceDisplay.transform.rotation = Quaternion.Lerp(diceDisplay.transform.rotation, rotation, Time.deltaTime * 1.5f);
        }
    }

    private void FixedUpdate()
    {
        // For tilted AR avatars, this replaces built-in gravity with an acceleration along the
        // negative of the avatar's up vector, at the gravity magnitude captured on assembly.
        if (useCustomGravity)
        {
            rb.AddForce(-StartupSingleInstanceBehaviour<AvatarController>.Instance.GetUpVectorForAvatar(PlayerHub.MyPlayerSlot) * gravityStrength, ForceMode.Acceleration);
        }
    }

    /// <summary>
    /// Called from Update only when the die is owned locally.
    /// </summary>
    private void UpdateOnServer()
    {
        if (waitForRigidBodyToRest)
        {
            // After forceRestDelay seconds (4 by default) the body is put to sleep, so the check
            // below resolves it.
            if (Time.time - timeThrown >= forceRestDelay)
            {
                rb.Sleep();
            }

            // Resolution happens once per throw. Clearing the flag first stops this branch from
            // running again, stopping the buffer ends viewers' motion replay, and the outcome with
            // the final pose goes to the other clients.
            if (rb.IsSleeping())
            {
                waitForRigidBodyToRest = false;
                netMove.StopBuffer();
                Outcome outcome = GetOutcome();
                ShowDiceDisplay(outcome);

                if (pv != null && PhotonNetwork.IsConnected)
                {
                    pv.RPC(nameof(Dice.OnDiceStopped), RpcTarget.Others, outcome, transform.position, transform.rotation);
                }

                MotherTracker.TrackDieRoll(outcome);
            }
        }

        // Hides the result display 3 seconds after ShowDiceDisplay started the timer.
        if (showTimer > 0)
        {
            showTimer -= Time.deltaTime;
            if (showTimer <= 0f)
            {
                diceDisplay.SetActive(false);
            }
        }

        // Outside AR, a rolling die that falls below LOWEST_Y is put back at startPosition and
        // relaunched with fresh minimum velocities. Setting timeThrown to 0 measures the
        // force-rest timeout from the start of play, so once play has run forceRestDelay seconds
        // the next check puts the die to sleep.
        if (!MotherbrainGlobalVars.IsInAR && transform.position.y < LOWEST_Y && waitForRigidBodyToRest)
        {
            transform.position = startPosition;
            rb.velocity = new Vector3(0, 0, 0);
            rb.angularVelocity = new Vector3(0, 0, 0);
            EnforceVelocityConstraints();
            timeThrown = 0;
        }
    }

    private void OnCollisionEnter(Collision col)
    {
        // Only the first collision after a throw with one of the listed layers plays the bounce
        // sound, both locally and on the other clients.
        if (mayTriggerSoundOnCollision)
        {
            var colLayer = col.collider.gameObject.layer;
            if (colLayer == 10 || colLayer == 11 || colLayer == 29 || colLayer == 4096)
            {
                if (pv != null && PhotonNetwork.IsConnected)
                {
                    pv.RPC(nameof(PlayDiceBounceAudio), RpcTarget.Others);
                }

                PlayBounceAudio(col.transform);
                mayTriggerSoundOnCollision = false;
            }
        }
    }

    /// <summary>
    /// Runs on every client that receives the result: it stops motion, stops buffered playback and
    /// shows the result. Rotation is always taken from the sender; non-owners outside AR also snap
    /// to the owner's final position.
    /// </summary>
    public void OnDiceStopped(Outcome outcome, Vector3 position, Quaternion rot)
    {
        transform.rotation = rot;
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
        rb.Sleep();
        MotherbrainAudio.DiceStopped(transform);
        netMove.StopBuffer();
        if (!isOwnedLocally && !MotherbrainGlobalVars.IsInAR)
            transform.position = position;
        ShowDiceDisplay(outcome);
    }

    public void PlayDiceBounceAudio()
    {
        PlayBounceAudio(transform);
    }

    public void ResolveDice(Outcome outcome)
    {
        // Only the master client may force a result. The RPC goes to all clients, this one
        // included, so every copy stops and shows the same outcome.
        if (!PhotonNetwork.IsMasterClient)
            throw new Exception("Must be MasterClient");
        mockedOutcome = outcome;
        pv.RPC(nameof(OnDiceStopped), RpcTarget.All, outcome, transform.position, transform.rotation);
    }

    public void ResolveDiceWithFakeThrow(Outcome mockedValue)
    {
        // GetOutcome reads the mocked value when the simulated throw comes to rest.
        mockedOutcome = mockedValue;
        AutoThrow();
    }

   

    public void AutoThrow()
    {
        // Ignored while a previous roll is still waiting to rest.
        if (waitForRigidBodyToRest)
            return;
        // Simulates a grab and then a release with hand 0 through the grabbable's own handling.
        var throwHand = HandId.FromInt(0);
        // Grabbing
        grabbable.OnGrabbed(throwHand, true);
        // Throwing
        grabbable.OnGrabbed(throwHand, false);
    }

    private void ShowDiceDisplay(Outcome outcome)
    {
        // Marks the die resolved and freezes it.
        hasResolved = true;
        rb.isKinematic = true;

        showTimer = 3f;

        switch (outcome)
        {
            case Outcome.Crit:
                MotherbrainAudio.DiceOutcomeCriticalHit(gameObject.transform);
                break;
            case Outcome.Miss:
                MotherbrainAudio.DiceOutcomeFail(gameObject.transform);
                break;
            // Any other value, None included, is played and presented as Hit, so the particle
            // switch below sees only Miss, Hit or Crit.
            default:
                outcome = Outcome.Hit;
                MotherbrainAudio.DiceOutcomeHit(gameObject.transform);
                break;
        }

        if (!diceAssets.skipParticleCelebration)
        {
            PresentResult?.Invoke(outcome);
            // Non-VR platforms get the PresentResult callback but no particles.
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                return;
            }
            ParticleSystem ps;
            switch (outcome)
            {
                case Outcome.Miss:
                    ps = diceAssets.missParticle;
                    break;
                case Outcome.Hit:
                    ps = diceAssets.hitParticle;
                    break;
                case Outcome.Crit:
                    ps = diceAssets.critParticle;
                    break;
                default:
                    RG.LogError($"[Dice::ShowDiceDisplay] Invalid case {outcome}");
                    return;
            }
            // Particle scale grows with camera distance measured in player units. The distance is
            // mapped between the start and end distances (1 and 3 by default), then lerped from
            // particleMinScale to scaledParticleMaxScale times the player scale. With the
            // defaults, a player scale of 1 and a distance of 2 give 1.6 + (0.5 - 1.6) * 0.5 =
            // 1.05.
            float playerScale = StartupSingleInstanceBehaviour<AvatarController>.Instance.GetAvatarRoot(PlayerHub.MyPlayerSlot).localScale.x;
            float distanceToDiceInPlayerUnits = Vector3.Distance(transform.position, RG.ActiveCamera.transform.position) / playerScale;
            float particleScaleAdjustFactor = Mathf.InverseLerp(diceAssets.startParticleScalingCameraDistance, diceAssets.endParticleScalingCameraDistance, distanceToDiceInPlayerUnits);
            float scaledParticleScale = Mathf.Lerp(diceAssets.particleMinScale, diceAssets.scaledParticleMaxScale * playerScale, particleScaleAdjustFactor);
            ps.transform.localScale = scaledParticleScale * Vector3.one;
            ps.Play(true);
        }
    }

    /// <summary>
    /// Returns the mocked outcome if one is set; otherwise returns the value of the face marker
    /// whose normal points most nearly up, so dot products of 0.2 and 0.97 pick the second. Only
    /// positive dot products count, so if no face normal points above horizontal the result is
    /// None.
    /// </summary>
    public Outcome GetOutcome()
    {
        if (mockedOutcome != Outcome.None)
            return mockedOutcome;
        Vector3 upward = Vector3.up;
        float best = 0;
        Outcome outcome = Outcome.None;
        for (int i = 0; i < diceAssets.DiceFaceNormals.Length; i++)
        {
            float dot = Vector3.Dot(diceAssets.DiceFaceNormals[i].FaceNormal, upward);
            if (dot > best)
            {
                best = dot;
                outcome = diceAssets.DiceFaceNormals[i].Value;
            }
        }

        return outcome;
    }

    private void PlayBounceAudio(Transform trans)
    {
        // Coins and dice share the bounce path but use different sounds.
        if (DiceType == DiceType.Coin)
        {
            MotherbrainAudio.CoinFlip(trans);
        }
        else
        {
            MotherbrainAudio.DiceBounce(trans);
        }
    }

    /// <summary>
    /// The display object is not a child of the die, so it is destroyed here along with it.
    /// </summary>
    private void OnDestroy()
    {
        if (diceDisplay)
        {
            Destroy(diceDisplay);
        }
    }
}
