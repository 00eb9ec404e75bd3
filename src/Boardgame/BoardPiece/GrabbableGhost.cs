using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.PrefabRegistries;
using DataKeys;
using Photon.Pun;
using Prototyping;
using UnityEngine;

namespace Boardgame.BoardPiece
{
    /// <summary>
    /// Factory for ghost copies of board pieces; the nested behaviour is never exposed, callers
    /// only see the Ghost interface.
    /// </summary>
    public class GrabbableGhost
    {
        /// <summary>
        /// Handle to a spawned ghost, keyed by its own network id and by the id of the piece it
        /// copies.
        /// </summary>
        public interface Ghost
        {
            int GetNetworkId();

            int GetOriginalNetworkId();

            Grabbable GetGrabbable();

            void Release();
        }

        // If we decide to use Photon ownership transfer, just implement Ghost-interface with a custom PhotonView which just replies "mine", and use that for "view". Then call OnOwnershipTransfer on grab.
        private class GrabbableGhostMonoBehaviour : MonoBehaviour, Ghost
        {
            private bool isSetup;

            private Grabbable grabbable;

            // This network id is already given to us before init, like ownerView.ViewID
            private int networkId;

            // This network id is never expected to be used for the network, hence allocatedViewId. Usually ownerView.ViewID.
            private int allocatedViewId;

            private bool isDestroyed;
            private bool isReleased;

            // See comment where originalPieceNetworkId is set in this file
            private int originalPieceNetworkId;

            // If false, then we are either sure we are the grabbed ghost in this HH, or we are a remote client. Either case, we do not need to release mesh and colliders.
            private bool needsRelease;

            private const float TimeIntervalBetweenInactivityChecks = 30f;
            private float timeLeftUntilInactivityCheck = TimeIntervalBetweenInactivityChecks;

            private PieceAndTurnController pieceAndTurnController;
            private StatusEffectMaterialRegistry statusEffectMaterialRegistry;
            private Vector3 pos;

            public void Setup(int preAllocatedId, int originalPieceNetworkId, PieceAndTurnController pieceAndTurnController, StatusEffectMaterialRegistry statusEffectMaterialRegistry, BoardModel boardModel)
            {
                // Setup runs once; a second call would add a second Grabbable and Rigidbody and
                // register the id again.
                if (isSetup)
                {
                    return;
                }

                isSetup = true;

                networkId = preAllocatedId;
                // Compatibility with Photon's PhotonView object
                allocatedViewId = preAllocatedId;

                // Store this ID for reference in Release()
                this.originalPieceNetworkId = originalPieceNetworkId;

                // Grabbable is added before the Rigidbody and reads networkId, so networkId must
                // already be assigned here.
                ConfigureGrabbable(gameObject.AddComponent<Grabbable>());
                ConfigureRigidBody(gameObject.AddComponent<Rigidbody>());

                this.pieceAndTurnController = pieceAndTurnController;
                this.statusEffectMaterialRegistry = statusEffectMaterialRegistry;

                // Fog of war: the ghost starts active if the piece's tile is visible, or if the
                // piece has no fog component or is itself visible.
                Piece piece = pieceAndTurnController.GetPiece(originalPieceNetworkId, PieceAndTurnController.SearchPiece.All);
                bool setVisible = boardModel.IsVisibleInFogOfWar(piece.gridPos);
                PieceFogOfWar pieceFogOfWar = piece.GetPieceFogOfWar();
                if (pieceFogOfWar == null || pieceFogOfWar.IsVisible)
                {
                    setVisible = true;
                }
                gameObject.SetActive(setVisible);
            }

            public int GetNetworkId()
            {
                return allocatedViewId;
            }

            public int GetOriginalNetworkId()
            {
                return originalPieceNetworkId;
            }

            public Grabbable GetGrabbable()
            {
                return grabbable;
            }

            /// <summary>
            /// Safe to call repeatedly: restoring runs once via isReleased and Destroy is skipped
            /// once OnDestroy has run.
            /// </summary>
            public void Release()
            {
                if (!isReleased)
                {
                    RestoreOriginalObject();
                }

                if (!isDestroyed)
                {
                    Destroy(gameObject);
                }
            }

            /// <summary>
            /// isReleased is set first so the OnDestroy path triggered by Destroy does not restore
            /// a second time.
            /// </summary>
            private void RestoreOriginalObject()
            {
                isReleased = true;

                // Only the local non-ghost path sets needsRelease, because only that path switches
                // the original piece to ghost look.
                if (needsRelease)
                {
                    if (pieceAndTurnController.TryGetPiece(originalPieceNetworkId, out Piece originalPiece, PieceAndTurnController.SearchPiece.All))
                    {
                        GameObject originalPieceGameObject = originalPiece.GameObject;
                        // The original piece may already be destroyed; Unity's null check covers
                        // that and the piece is then left as is.
                        if (originalPieceGameObject != null)
                        {
                            PieceGhostController pieceGhostController = originalPieceGameObject.GetComponent<PieceGhostController>();
                            pieceGhostController.ShowAsGhost(false);
                        }
                    }

                    needsRelease = false;
                }
            }

            private void ConfigureGrabbable(Grabbable g)
            {
                grabbable = g;

                grabbable.OnGrabStatusChanged += this.OnGrabStatusChanged;

                // Register with network management
                Grabbable.grabbables.TryGetValue(networkId, out Grabbable instantiatedGrabbable);

                // Add the grabbable if a local ghost has not been instantiated for this particular network id
                if (instantiatedGrabbable == null)
                {
                    g.networkedWithoutPhotonView = true;
                    g.networkID = networkId;
                    g.ghost = this;
                    Grabbable.grabbables.Add(networkId, g);
                }
            }

            /// <summary>
            /// Covers destruction from anywhere, including the inactivity check in Update, so the
            /// original piece is always restored.
            /// </summary>
            private void OnDestroy()
            {
                isDestroyed = true;

                grabbable.OnGrabStatusChanged -= this.OnGrabStatusChanged;

                // Release the grabbable in the case where this event was not already triggered
                if (!isReleased)
                {
                    RestoreOriginalObject();
                }
            }

            private void OnGrabStatusChanged(Grabbable who, HandId handId, bool status)
            {
                // Only the registered ghost broadcasts: on grab it first asks remote clients to
                // create their ghost, then sends the grab status with the same id.
                if (status && grabbable.networkedWithoutPhotonView)
                {
                    var photonGrabbedSerializeView = PhotonGrabbedController.Instance.GetPhotonGrabbedSerializeView(PlayerHub.MyPlayerSlot, handId);
                    photonGrabbedSerializeView.SendEventCreateRemoteGhost(originalPieceNetworkId, networkId);
                    photonGrabbedSerializeView.SendGrabbedStatusChanged(handId.ToInt(), handId.HandType, status, networkId);
                }
                // NOTE: This one is sent even if the ghost is not a spawned ghost. In that case, the other clients receive this event but ignores it due to not having the ghost id in their dictonaries
                if (!status && grabbable.networkedWithoutPhotonView)
                {
                    var photonGrabbedSerializeView = PhotonGrabbedController.Instance.GetPhotonGrabbedSerializeView(PlayerHub.MyPlayerSlot, handId);
                    photonGrabbedSerializeView.SendEventReleaseRemoteGhost(networkId);
                }
                // We need the two ifs above because we want to release in specific cases, and other times we can use the base class representation (this class is close to an extension of the Grabbable class)
                else if (!status)
                {
                    Release();
                }
            }

            private void ConfigureRigidBody(Rigidbody rb)
            {
                // Grabbable requires a rigidbody
                // These serve no purpose.
                rb.isKinematic = true;
                rb.useGravity = false;
            }

            /// <summary>
            /// showAsGhost is true for remote copies (ghost meshes from the prefab) and false for
            /// the local grab (pooled live model plus HUD).
            /// </summary>
            public void CreateGhostFromPiece(GameObject pieceGo, bool showAsGhost)
            {
                // Transform into place
                Transform originalTransform = pieceGo.transform;
                // Parent is copied first so the local position, scale and world rotation below
                // match the piece in the same space.
                transform.SetParent(originalTransform.parent, true);
                transform.localPosition = originalTransform.localPosition;
                transform.rotation = originalTransform.rotation;
                transform.localScale = originalTransform.localScale;

                if (showAsGhost)
                {
                    // Use prefab for the ghost
                    var model = PieceSpawner.GetPrefabTemplate(pieceGo);
                    // No prefab template means no visuals; the ghost stays empty but keeps its
                    // grabbable.
                    if (model == null)
                    {
                        return;
                    }
                    model = Fidelity.UnityMisc.Find.ChildByName(this, model, "WobbleHolder");

                    var ghostClone = GameObjectPool.Instance.AquireGameObject(model, transform, "ghost of " + pieceGo.name);

                    PieceGhostController.ChangeToGhostMeshes(ghostClone.gameObject.GetComponentsInChildren<Renderer>());

                    // this behaviour (animator) revert to idle when grabbed
                    Animator originalAnimator = new PieceTags(pieceGo).TryGetComponentOnTaggedGameObject<Animator>(BoardPieceTag.Tags.AttackAnimator);
                    Animator ghostAnimator = new PieceTags(ghostClone.gameObject).TryGetComponentOnTaggedGameObject<Animator>(BoardPieceTag.Tags.AttackAnimator);
                    if (originalAnimator != null && ghostAnimator != null)
                    {
                        PieceGhostController.CopyAnimatorParameters(ghostAnimator, originalAnimator);
                        PieceGhostController.CopyParticleSystemParameters(ghostClone.gameObject, pieceGo);
                    }

                    DisabledTaggedObjectsOnGrabGhost(ghostClone.gameObject);

                    ParticleSystem[] particleSystems = ghostClone.gameObject.GetComponentsInChildren<ParticleSystem>();
                    // Particles are stopped and hidden but kept, since their settings are still
                    // read as the source of the weapon effect.
                    foreach (ParticleSystem particleSystem in particleSystems)
                    {
                        particleSystem.Stop();
                        // The ghost object's particle system (above) rotates strangely. This part fixes that. The above particle system is still needed to act as the source of the weapon effect, though, which is checked and copied in PieceAnimator
                        particleSystem.GetComponent<ParticleSystemRenderer>().enabled = false;
                    }
                }
                else
                {
                    // Desktop version (non-VR) should not show a ghost (there is no hud anyway)
                    if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
                    {
                        return;
                    }

                    // Get model
                    var model = Fidelity.UnityMisc.Find.ChildByName(this, pieceGo, "WobbleHolder");
                    var pooledModel = GameObjectPool.Instance.AquireGameObject(model, transform);

                    // Make a copy of the existingHud, move it to the local position, and set it to active
                    var hudObject = Fidelity.UnityMisc.Find.ComponentInChildren<Ui.GrabbedPieceHudInstantiator>(this, pieceGo).CloneCurrentHudState();
                    hudObject.transform.SetParent(transform);
                    hudObject.SetActive(true);

                    // With controllers the whole ghost turns to the camera and the HUD follows;
                    // with hand tracking only the HUD turns.
                    if (!MotherbrainGlobalVars.IsUsingHandTracking())
                    {
                        // Make ghost face camera
                        FaceCamera(transform);
                        hudObject.transform.forward = transform.forward;
                    }
                    else
                    {
                        // Also face camera using hand tracking, otherwise it looks off
                        FaceCamera(hudObject.transform);
                    }

                    // Make DataObject ghost
                    Fidelity.UnityMisc.Find.ComponentOnGameObject<PieceGhostController>(this, pieceGo).ShowAsGhost(true);

                    PieceTags ghostTags = new PieceTags(pooledModel.gameObject);
                    DataKeys.EffectStateType[] effectStateTypes = GetStatusEffectsForPiece();
                    UpdateAllGhostRenderers(effectStateTypes, ghostTags);

                    // The collider will also move. Note the pooled piece has its colliders disabled and should not block rays

                    var originalTags = new PieceTags(pieceGo);

                    {
                        // Copy animation state
                        Animator ghostAnimator = ghostTags.TryGetComponentOnTaggedGameObject<Animator>(BoardPieceTag.Tags.AttackAnimator);
                        if (ghostAnimator != null)
                        {
                            // Status effects may stop animations on the ghost, e.g. a frozen piece
                            // stays still.
                            var animationsShouldPlay = statusEffectMaterialRegistry.GetAnimationsShouldPlay(effectStateTypes);
                            ghostAnimator.enabled = animationsShouldPlay;

                            Animator pieceAnimator = originalTags.TryGetComponentOnTaggedGameObject<Animator>(BoardPieceTag.Tags.AttackAnimator);
                            if (pieceAnimator != null)
                            {
                                PieceGhostController.CopyAnimatorParameters(ghostAnimator, pieceAnimator);
                                PieceGhostController.CopyParticleSystemParameters(pooledModel.gameObject, model);
                            }
                        }
                    }

                    // Makes sure health baseplates match, e.g. when boosting you
                    Renderer ghostRenderer = ghostTags.TryGetComponentOnTaggedGameObject<Renderer>(BoardPieceTag.Tags.Baseplate);
                    Renderer originalRenderer = originalTags.TryGetComponentOnTaggedGameObject<Renderer>(BoardPieceTag.Tags.Baseplate);
                    if (ghostRenderer != null && originalRenderer != null)
                    {
                        // Copies per-renderer overrides such as health values without creating new
                        // material instances.
                        var materialPropertyBlock = new MaterialPropertyBlock();
                        originalRenderer.GetPropertyBlock(materialPropertyBlock);
                        ghostRenderer.SetPropertyBlock(materialPropertyBlock);
                    }

                    DisabledTaggedObjectsOnGrabGhost(pooledModel.gameObject);

                    needsRelease = true;
                }
            }

            /// <summary>
            /// Falls back to an empty array when the piece is gone, which makes
            /// UpdateAllGhostRenderers return without changes.
            /// </summary>
            private DataKeys.EffectStateType[] GetStatusEffectsForPiece()
            {
                if (pieceAndTurnController.TryGetPiece(originalPieceNetworkId, out Piece piece, PieceAndTurnController.SearchPiece.All))
                {
                    return piece.effectSink.GetActiveStatusEffects();
                }
                else
                {
                    return new DataKeys.EffectStateType[] { };
                }
            }


            private void UpdateAllGhostRenderers(DataKeys.EffectStateType[] effects, PieceTags tags)
            {
                if (effects.Length == 0)
                {
                    // Early out
                    return;
                }

                List<Material> effectMaterials = statusEffectMaterialRegistry.GetEffectMaterials(effects);

                // Pieces with BodyRenderer tags use those; older pieces fall back to HeroFigure
                // tagged renderers.
                List<GameObject> bodyRenderers = tags.GetAllTagged(BoardPieceTag.Tags.BodyRenderer);
                if (bodyRenderers != null)
                {
                    foreach (var go in bodyRenderers)
                    {
                        Renderer pieceRenderer = go.GetComponent<Renderer>();
                        SetGhostRendererMaterial(pieceRenderer, effectMaterials);
                    }
                }
                else
                {
                    // Legacy
                    List<Renderer> renderers = tags.TryGetComponentsOnTaggedGameObject<Renderer>(BoardPieceTag.Tags.HeroFigure);
                    foreach (var pieceRenderer in renderers)
                    {
                        SetGhostRendererMaterial(pieceRenderer, effectMaterials);
                    }
                }
            }

            /// <summary>
            /// Keeps the first material and appends effect materials, e.g. two effects give three
            /// materials; any other original slots are dropped.
            /// </summary>
            private void SetGhostRendererMaterial(Renderer renderer, List<Material> effectMaterials)
            {
                if (renderer != null)
                {
                    Material[] materials = new Material[effectMaterials.Count + 1];
                    materials[0] = renderer.materials[0];
                    for (int i = 0, len = effectMaterials.Count; i < len; i++)
                    {
                        materials[i + 1] = effectMaterials[i];
                    }
                    renderer.materials = materials;
                }
            }

            /// <summary>
            /// Only the passed transform is turned.
            /// </summary>
            private void FaceCamera(Transform faceTransform)
            {
                /*
                 *  This code can be used to make the ghost look at the player's camera
                 */
                if (Prototyping.RG.ActiveCamera != null)
                {
                    faceTransform.forward = (Prototyping.RG.ActiveCamera.transform.position - faceTransform.position);
                }
            }

            private void DisabledTaggedObjectsOnGrabGhost(GameObject ghost)
            {
                PieceTags tags = new PieceTags(ghost);
                foreach (var go in tags.GetAllTagged(BoardPieceTag.Tags.DisableOnGrabCopy))
                {
                    go.SetActive(false);
                }
            }

            /// <summary>
            /// Every 30 seconds the ghost is destroyed if it moved less than 0.001 since the last
            /// check, as a stale ghost left behind.
            /// </summary>
            private void Update()
            {
                //disable ghost if it somehow stays around too long => it's probably stale
                timeLeftUntilInactivityCheck -= Time.deltaTime;
                if (timeLeftUntilInactivityCheck <= 0)
                {
                    //set next test
                    timeLeftUntilInactivityCheck = TimeIntervalBetweenInactivityChecks; //test once in a while!

                    //check if it's moving
                    if (Vector3.Distance(pos, this.transform.localPosition) < 0.001)
                    {
                        Destroy(gameObject);
                        return;
                    }
                    pos = transform.localPosition;
                }
            }
        }
        /// <summary>
        /// Local grab: takes a fresh ghost id and builds the live-model version.
        /// </summary>
        public static Ghost CreateGrabbableGhost(GameObject pieceGo, int networkID, PieceAndTurnController pieceAndTurnController, StatusEffectMaterialRegistry statusEffectMaterialRegistry, BoardModel boardModel)
        {
            return Create(pieceGo, NetworkIDController.GetGhostPieceID(), false, networkID, pieceAndTurnController, statusEffectMaterialRegistry, boardModel);
        }

        /// <summary>
        /// Remote side: reuses the id sent by the grabbing client so later grab and release events
        /// match this ghost.
        /// </summary>
        public static void CreateRemote(int ghostNetworkID, GameObject pieceGo, int networkID, PieceAndTurnController pieceAndTurnController, StatusEffectMaterialRegistry statusEffectMaterialRegistry, BoardModel boardModel)
        {
            Create(pieceGo, ghostNetworkID, true, networkID, pieceAndTurnController, statusEffectMaterialRegistry, boardModel);
        }

        private static Ghost Create(GameObject pieceGo, int ghostNetworkID, bool createAsGhost, int networkID, PieceAndTurnController pieceAndTurnController, StatusEffectMaterialRegistry statusEffectMaterialRegistry, BoardModel boardModel)
        {
            var pieceName = pieceGo.name;
            var newGameObject = new GameObject("GhostOf" + pieceName + " (nw: " + ghostNetworkID + ")");
            var mb = newGameObject.AddComponent<GrabbableGhostMonoBehaviour>();
            // Setup must run before CreateGhostFromPiece, which needs the controller, the registry
            // and the original piece id.
            mb.Setup(ghostNetworkID, networkID, pieceAndTurnController, statusEffectMaterialRegistry, boardModel);

            mb.CreateGhostFromPiece(pieceGo, createAsGhost);
            return mb;
        }
    }
}
