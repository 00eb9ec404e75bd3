/*
 * Builds a pooled dice object and rebinds it each time it is taken from the pool. The first
 * assembly adds the platform-specific components and collects them in a list. Every assembly then
 * rebinds the networked view fetched from PhotonGrabbedController, adds a fresh grabbable and
 * resets the rigidbody. It builds a DiceContext and passes it to each collected component's
 * OnAssemble, in insertion order. ReturnToObjectPool undoes this by calling OnDisassemble on each
 * component, destroying that grabbable and releasing the object to the pool. DoAssemble must
 * therefore precede each ReturnToObjectPool.
 */
using System.Collections.Generic;
using Boardgame;
using Boardgame.BoardPiece;
using Boardgame.NonVR.CameraControl;
using Boardgame.NonVR.DiceHandling;
using Boardgame.NonVR.Effects;
using Boardgame.PrefabRegistries;
using Fidelity.UnityMisc;
using Prototyping;
using UnityEngine;

public class AssembleDice : MonoBehaviour
{
    /// <summary>
    /// Guards the component setup so repeated pool reuse does not add duplicate components.
    /// </summary>
    bool isAssembledFirstTime = false;

    Grabbable grabbable;
    Rigidbody diceRigidbody;
    DiceBufferedNetMove bufferedNetMove;
    DiceIdleAnimation diceIdleAnimation;
    Dice dice;
    /// <summary>
    /// Holds every component that receives OnAssemble and OnDisassemble calls. The non-VR branch
    /// adds four components before the shared ones; the VR branch adds one.
    /// </summary>
    List<IAssembleDiceComponent> components = new List<IAssembleDiceComponent>();
    DiceAssets diceAssets;
    PooledGameObject pooledGameObject;
    ITouchHandGrab touchHandGrabOculus;

    void TryAssembleFirstTime(GameContext gameContext)
    {
        if (!isAssembledFirstTime)
        {
            bufferedNetMove = Find.ComponentOrCreate<DiceBufferedNetMove>(gameObject);
            dice = Find.ComponentOrCreate<Dice>(gameObject);

            components = new List<IAssembleDiceComponent>();

            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                diceIdleAnimation = gameObject.AddComponent<NonVRDiceIdleAnimation>();
                components.Add(diceIdleAnimation);
                components.Add(gameObject.AddComponent<BaseDiceMonitor>());
                DiceOutline diceOutline = gameObject.AddComponent<DiceOutline>();
                diceOutline.InjectContext();
                components.Add(diceOutline);
                components.Add(gameObject.AddComponent<CameraTargetDice>());
            }
            else
            {
                diceIdleAnimation = gameObject.AddComponent<DiceIdleAnimation>();
                components.Add(diceIdleAnimation);
            }

            diceRigidbody = GetComponent<Rigidbody>();
            diceAssets = Find.ComponentOnGameObject<DiceAssets>(this);

            components.Add(bufferedNetMove);
            components.Add(dice);
            components.Add(gameObject.AddComponent<GrowthAnimation>());

            // The rolling component is added only when the dice assets enable a sphere collider
            // for rolling.
            if (diceAssets.useSphereColliderWhenRolling)
            {
                components.Add(gameObject.AddComponent<DiceRolling>());
            }

            var handTracking = gameContext.handTrackingController;
            touchHandGrabOculus = new DummyTouchHandGrab(handTracking);

            isAssembledFirstTime = true;
        }

        // Runs on every call, not just the first, so the idle animation, buffered mover and dice
        // are bound to the view obtained for this assembly.
        PhotonDiceView photonView = PhotonGrabbedController.Instance.GetPhotonDiceView();

        diceIdleAnimation.photonView = photonView.view;
        bufferedNetMove.pv = photonView.view;
        dice.pv = photonView.view;

        photonView.SetDiceIdleAnimation(diceIdleAnimation);
        photonView.SetDiceBufferedNetMove(bufferedNetMove);
        photonView.SetDice(dice);
    }

    public void DoAssemble(PlayerId ownerId, PooledGameObject pooledGameObject, DiceType diceType, bool isOwnedLocally, GameContext gameContext)
    {
        TryAssembleFirstTime(gameContext);

        this.pooledGameObject = pooledGameObject;

        // A new grabbable is added per assembly, and ReturnToObjectPool destroys it.
        if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
        {
            grabbable = gameObject.AddComponent<NonVRGrabbableDice>();
        }
        else
        {
            grabbable = gameObject.AddComponent<Grabbable>();
            touchHandGrabOculus.UpdateGrabbable(grabbable, null);
        }

        grabbable.serialize = true;
        grabbable.isGrabbable = isOwnedLocally;
        grabbable.isThrowable = true;
        grabbable.NeverNetworkSync = false;
        grabbable.serialize = false;

        // Dice not owned locally are kinematic. Both velocities are zeroed so a reused pooled die
        // starts at rest.
        diceRigidbody.isKinematic = !isOwnedLocally;
        diceRigidbody.angularVelocity = Vector3.zero;
        diceRigidbody.velocity = Vector3.zero;

        DiceContext diceContext = new DiceContext()
        {
            grabbable = grabbable,
            rigidbody = diceRigidbody,
            diceAssets = diceAssets,
            bufferedNetMove = bufferedNetMove,
            isOwnedLocally = isOwnedLocally,
        };

        // Only the two D12 types take the owner's dice12 cosmetic.
        if (diceType == DiceType.D12_Anticipation || diceType == DiceType.D12_Quick)
        {
            CosmeticHandler.ChangeCosmeticsForDice12(PlayerHub.GetPlayerCosmeticsForPlayer(ownerId).dice12Cosmetic, this.gameObject);
        }

        for (int i = 0; i < components.Count; i++)
        {
            components[i].OnAssemble(diceContext);
        }
    }

    public Dice GetDiceScript()
    {
        return dice;
    }

    public void ReturnToObjectPool()
    {
        for (int i = 0; i < components.Count; i++)
        {
            components[i].OnDisassemble();
        }

        // Destroys the grabbable that DoAssemble added, so the next assembly adds a fresh one.
        Destroy(grabbable);

        StartupSingleInstanceBehaviour<GameObjectPool>.Instance.ReleaseGameObject(pooledGameObject);
    }

    /// <summary>
    /// Null-conditional because the hand-grab helper is only created during the first assembly.
    /// </summary>
    void OnDisable()
    {
        touchHandGrabOculus?.OnDisable();
    }

    /// <summary>
    /// Shared per-assembly state that is handed by value to every component's OnAssemble.
    /// </summary>
    public struct DiceContext
    {
        public Rigidbody rigidbody;
        public Grabbable grabbable;
        public DiceAssets diceAssets;
        public DiceBufferedNetMove bufferedNetMove;
        public bool isOwnedLocally;
    }

    public interface IAssembleDiceComponent
    {
        void OnAssemble(DiceContext diceContext);
        void OnDisassemble();
    }
}
