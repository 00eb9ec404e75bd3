/*
 * Builds the runtime components of one board piece exactly once, driven by its config's piece
 * types, whether it carries an Interactable, and the running platform. DoAssemble first fills a
 * BoardPieceContext from the piece, its config and tagged child objects, then adds components.
 * Each component added through the private AddComponent helpers is recorded in
 * boardPieceComponents. After all are added, it calls OnAssembled on each recorded one in the
 * order it was added. The StatusEffectsController is added and assembled after that loop, and
 * interactables and NPCs are initialised last. ConfigureInternalPieceAssets depends on the
 * PieceTags cache built earlier in DoAssemble, and OnDisable releases the hand-grab helper created
 * for grabbable pieces.
 */
using System;
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.NonVR;
using Boardgame.NonVR.BoardPiece;
using Boardgame.NonVR.Effects;
using Boardgame.Ui;
using Fidelity.UnityMisc;
using Prototyping;
using UnityEngine;
namespace Boardgame.BoardPiece
{
    /// <summary>
    /// MonoBehaviour on the piece's root GameObject; every component it adds goes onto that same
    /// GameObject.
    /// </summary>
    public class AssembleBoardPiece : MonoBehaviour
    {
        /// <summary>
        /// Filled in addition order; OnAssembled is later called in that same order, so a component
        /// added earlier is assembled earlier.
        /// </summary>
        private List<IBoardPieceComponent> boardPieceComponents = new List<IBoardPieceComponent>();
        /// <summary>
        /// Set in DoAssemble before ConfigureInternalPieceAssets runs, because that method reads it
        /// for every tagged lookup.
        /// </summary>
        private PieceTags tags;
        /// <summary>
        /// Set before any work is done, so a second DoAssemble call adds nothing, even if the first
        /// call threw partway through.
        /// </summary>
        private bool isInitiated = false;
        /// <summary>
        /// Only assigned for grabbable pieces; for all others it stays null, which is why OnDisable
        /// uses the null-conditional call.
        /// </summary>
        private ITouchHandGrab touchHandGrabOculus;
        private void OnDisable()
        {
            touchHandGrabOculus?.OnDisable();
        }
        /// <summary>
        /// Same assembly with PlayerId.Invalid as the owning player.
        /// </summary>
        public void DoAssembleWithoutPlayer(Piece piece,GameContext gameContext)
        {
            DoAssemble(piece, gameContext, PlayerId.Invalid);
        }
        /// <summary>
        /// The Interactable found here decides the grab rule, the POI arrow flag, the visual-state
        /// handler and the tile setup at the end.
        /// </summary>
        public void DoAssemble(Piece piece, GameContext gameContext, PlayerId playerId)
        {
            if (isInitiated)
            {
                return;
            }
            isInitiated = true;

            int networkId = piece.networkID;
            DataKeys.BoardPieceId bpId = piece.boardPieceId;

            // Moves only the root object onto the "MiniaturePiece" layer; children keep their own
            // layers.
            gameObject.layer = LayerMask.NameToLayer("MiniaturePiece");
            tags = new PieceTags(gameObject);

            PieceConfigData piececonfig = piece.GetPieceConfig();
            bool isPlayer = piececonfig.HasPieceType(DataKeys.PieceType.Player);
            bool isCreature = piececonfig.HasPieceType(DataKeys.PieceType.Creature);
            bool isBot = piececonfig.HasPieceType(DataKeys.PieceType.Bot);

            // isInteractable is tested again at several later steps, so all of them follow from
            // whether this one component is present.
            Interactable interact = Find.ComponentOrNull<Interactable>(gameObject);
            bool isInteractable = interact != null;

            // Hides the arrow when the local player's team may not interact with this piece's
            // team; the value is read back below for non-NPCs.
            if (isInteractable
                && !interact.TeamCanInteract(piece.Team, PlayerHub.GetPlayerTeam(PlayerHub.MyPlayerID)))
            {
                interact.showPoiArrow = false;
            }

            // For example, a plain creature with no Interactable is grabbable, while an
            // Interactable is grabbable only if tagged GrabbableInteractable. EndLevelChest and
            // NonGrabbable override both cases.
            bool shouldBeGrabbable = (!isInteractable || piece.HasPieceType(DataKeys.PieceType.GrabbableInteractable))
                                     && !piece.HasPieceType(DataKeys.PieceType.EndLevelChest)
                                     && !piece.HasPieceType(DataKeys.PieceType.NonGrabbable);

            bool isBoss = piececonfig.HasPieceType(DataKeys.PieceType.Boss);

            // This check runs after the layer change and tag caching, so a piece that throws here
            // has already been modified.
            if (networkId == -1)
            {
                throw new Exception("Invalid piece id on: " + gameObject.name + ", was: " + networkId);   
            }

            
            BoardPieceContext boardPieceContext = new BoardPieceContext()
            {
                piece = piece,
                pieceConfig = piececonfig,
                
                pieceId = networkId,
                playerId = playerId,
                pieceType = bpId,

                pieceTransform = transform,
                
                isInteractable = isInteractable,
                interactableType = isInteractable ? interact.type : Interactable.Type.None
            };

            // NPCs always show the arrow; other interactables copy the flag that may have just
            // been cleared above, and non-interactables get false.
            bool isNpc = piececonfig.HasPieceType(DataKeys.PieceType.NPC);
            if (isNpc)
            {
                boardPieceContext.interactableShowPoiArrow = true;
            } else
            {
                boardPieceContext.interactableShowPoiArrow = isInteractable ? interact.showPoiArrow : false;
            }

            boardPieceContext.tags = tags;
            // GetTagged gives the first tagged child or null, and GetAllTagged an empty list when
            // none match.
            boardPieceContext.baseplateGameObject = tags.GetTagged(BoardPieceTag.Tags.Baseplate);
            boardPieceContext.heroSkinGameObject = tags.GetTagged(BoardPieceTag.Tags.HeroFigure);
            boardPieceContext.wobbleHolder = tags.GetTagged(BoardPieceTag.Tags.WobbleAnimator);
            boardPieceContext.characterHeightMarker = tags.GetTagged(BoardPieceTag.Tags.CharacterHeightMarker);
            boardPieceContext.highlightRenderer = tags.GetAllTagged(BoardPieceTag.Tags.BodyRenderer);

            // Must come after the tagged objects above are stored, because
            // ConfigureInternalPieceAssets falls back to ctx.wobbleHolder and reads
            // ctx.characterHeightMarker.
            boardPieceContext.pieceInternalAssets = ConfigureInternalPieceAssets(gameObject.AddComponent<PieceInternalAssets>(), boardPieceContext);

            if (boardPieceContext.pieceInternalAssets.pieceAnimator)
            {
                // Keeps the animator's state when the object is disabled and re-enabled.
                boardPieceContext.pieceInternalAssets.pieceAnimator.keepAnimatorStateOnDisable = true;
            }

            boardPieceContext.gameContext = gameContext;   

            // Links the model piece back to this GameObject before any component is assembled.
            piece.GameObject = gameObject;

            if (shouldBeGrabbable)
            {
                // Whether the grabbable can actually be picked up depends on the platform and game
                // state; see ConfigureGrabbable.
                boardPieceContext.grabbable = ConfigureGrabbable(gameObject.AddComponent<Grabbable>(), boardPieceContext.gameContext);

                BaseHandTrackingController handTrackingController = gameContext.handTrackingController;
                touchHandGrabOculus = new DummyTouchHandGrab(handTrackingController);
                touchHandGrabOculus.UpdateGrabbable(boardPieceContext.grabbable, piece);

                boardPieceContext.grabbable.networkedWithoutPhotonView = true;
                boardPieceContext.grabbable.networkID = boardPieceContext.pieceId;

                // Registers the grabbable in the static grabbables collection under the piece's
                // network id.
                Grabbable.grabbables.Add(boardPieceContext.pieceId, boardPieceContext.grabbable);

                // Exactly one miniature behaviour is added: the non-VR variant or the VR one.
                if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
                {
                    this.AddComponent<NonVrGrabbableMiniature>();
                }
                else
                {
                    this.AddComponent<GrabbableMiniature>();
                }

                this.AddComponent<PieceGhostController>();
                // Kinematic with no gravity, so the piece moves only when scripts move it.
                ConfigureRigidBody(gameObject.AddComponent<Rigidbody>());
            }

            // Rift, non-VR, SteamVR and Presto use PieceHighlightRift; every other platform uses
            // PieceHighlightQuest.
            if (MotherbrainGlobalVars.IsRunningOnRift || MotherbrainGlobalVars.IsRunningOnNonVRPlatform ||
                MotherbrainGlobalVars.IsRunningOnSteamVR || MotherbrainGlobalVars.IsRunningOnPresto)
            {
                PieceHighlightRift pieceHighlightRift = this.AddComponent<PieceHighlightRift>();
                if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
                {
                    // Scale the wobbleHolder so wobble animation scales with it
                    pieceHighlightRift.ScaledChildGameObject = boardPieceContext.wobbleHolder;
                }
                boardPieceContext.pieceHighlight = pieceHighlightRift;
            }
            else
            {
                boardPieceContext.pieceHighlight = this.AddComponent<PieceHighlightQuest>();
            }
            

            // fogOfWar is set only here; for pieces without fog of war it keeps its default in the
            // context.
            if (piececonfig.fogOfWarEnabled)
            {
               boardPieceContext.fogOfWar = this.AddComponent<PieceFogOfWar>();

                if (isBoss)
                {
                    this.AddComponent<BossRevealedMusicSwitcher>();
                }
            }

            if (isInteractable)
            {
                this.AddComponent<InteractableVisualStateHandler>();
            }

            if (isNpc)
            {
                this.AddComponent<NPCVisualStateHandler>();
            }

            // Only the first matching case in this chain applies. A piece that is both a SnakeBoss
            // and a MadElvenKingHand gets only the snake head handler.
            if (bpId == DataKeys.BoardPieceId.SnakeBoss)
            {
                this.AddComponent<SnakeBossHeadVisualStateHandler>();
            }
            else if (bpId == DataKeys.BoardPieceId.SnakeTailBoss)
            {
                this.AddComponent<SnakeBossTailVisualStateHandler>();
            }
            else if (bpId == DataKeys.BoardPieceId.WizardBoss)
            {
                boardPieceContext.fogOfWar.StayRevealed();
            }
            else if (boardPieceContext.piece.HasPieceType(DataKeys.PieceType.MadElvenKingHand))
            {
                this.AddComponent<BossRevealedMusicSwitcher>();
                this.AddComponent<BossHandVisualStateHandler>();
            }
            else if (bpId == DataKeys.BoardPieceId.BossTown)
            {
                this.AddComponent<ElvenKingVisualStateHandler>();
            }

            // Player pieces get animation events, sound, a turn indicator and skin swapping.
            if (isPlayer)
            {
                this.AddComponent<AnimationEventHandler>();
                this.AddComponent<charactersoundlistener>();
                this.AddComponent<TurnIndicator>();
                this.AddComponent<SkinSwapper>();
            }

            // Non-VR picks one outline type per piece, checked in this order: WarlockMinion,
            // player, bot, creature, then listed props. Most branches also replace colliders, with
            // a different final argument: 16, 6, 6 or 0.
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                if (bpId == DataKeys.BoardPieceId.WarlockMinion)
                {
                    this.AddComponent<HeroMinionOutline>()
                        .InjectContext(gameContext);

                    // Works around known collider priority for units overlapping the quiver token
                    PieceColliderUtils.ReplacePieceCollidersWithRaycastSuitable(gameObject, boardPieceContext.highlightRenderer, boardPieceContext.baseplateGameObject, 16);
                }
                else if (isPlayer)
                {
                    this.AddComponent<CharacterOutline>()
                        .InjectContext(gameContext);
                    this.AddComponent<Boardgame.NonVR.CameraControl.CameraTargetCharacter>();
                    this.AddComponent<CharacterColliderSetup>();
                }
                else if (isBot)
                {
                    this.AddComponent<BotOutline>()
                        .InjectContext(gameContext);

                    PieceColliderUtils.ReplacePieceCollidersWithRaycastSuitable(gameObject, boardPieceContext.highlightRenderer, boardPieceContext.baseplateGameObject, 6);
                }
                else if (isCreature)
                {
                    this.AddComponent<EnemyOutline>()
                        .InjectContext(gameContext);

                    // Works around known collider priority for units overlapping the quiver token
                    PieceColliderUtils.ReplacePieceCollidersWithRaycastSuitable(gameObject, boardPieceContext.highlightRenderer, boardPieceContext.baseplateGameObject, 6);
                }
                else if (piececonfig.HasPieceType(DataKeys.PieceType.ExplodingLamp) || boardPieceContext.pieceType == DataKeys.BoardPieceId.TreasureChest || boardPieceContext.pieceType == DataKeys.BoardPieceId.Lure || boardPieceContext.pieceType == DataKeys.BoardPieceId.WaterBottleChest)
                {
                    var propOutline = this.AddComponent<PropOutline>();
                    propOutline.pieceType = boardPieceContext.pieceType;
                    propOutline.InjectContext(gameContext);
                    // Works around known collider priority for units overlapping the quiver token
                    PieceColliderUtils.ReplacePieceCollidersWithRaycastSuitable(gameObject, boardPieceContext.highlightRenderer, null, 0);
                }
            }

            // Player, creature and bot pieces get the baseplate handler.
            if (isPlayer || isCreature || isBot)
            {
                this.AddComponent<BasePlateHandler>();
            }

            // A CharacterHeightMarker-tagged child is required; with none, GetTagged returns null
            // and this access fails.
            Transform characterHeightMarker = boardPieceContext.characterHeightMarker.transform;
            // The above-piece info prefab is parented to the height marker. It is registered
            // through the non-generic overload so that it also receives OnAssembled in the loop
            // below.
            boardPieceContext.abovePieceInfo = Instantiate(CommonRegistry.Instance.abovePieceInfo, characterHeightMarker);
            AddComponent(boardPieceContext.abovePieceInfo);

            // Added before the loop, so it is assembled there; below it is also handed to the
            // status effects controller as a view.
            StatusEffectParticlesView statusEffectParticlesView = this.AddComponent<StatusEffectParticlesView>();

            string debugString = "Assemble boardpiece components for "+gameObject.name+"\n";
            // Assembles components in the order they were added above. debugString only collects
            // the names for the log.
            for (int i = 0; i < boardPieceComponents.Count; i++)
            {
                debugString += "Assemble boardpiece component " + boardPieceComponents[i] + "\n";
                boardPieceComponents[i].OnAssembled(boardPieceContext);
            }
            
            // Still recorded in the component list, but the loop has already finished, so its
            // OnAssembled is called directly after its views are attached.
            StatusEffectsController statusEffectsController = this.AddComponent<StatusEffectsController>();
            statusEffectsController.AddViews(boardPieceContext.abovePieceInfo.GetStatusEffectViews());
            statusEffectsController.AddView(statusEffectParticlesView);
            statusEffectsController.AddView(new StatusEffectMaterialView(gameContext.statusEffectMaterialRegistry));
            statusEffectsController.OnAssembled(boardPieceContext);
            debugString += "Assemble boardpiece component StatusEffectsController \n";

            // Runs once the status effects controller is assembled, so animations can reflect the
            // piece's current effects.
            piece.UpdateAnimationsFromStatusEffects();

            RG.Log("AssembleBoardPiece", debugString);

            // Interactables are initialised only after every component has been assembled.
            if (isInteractable)
            {
                // Ugly hack for pieces having multiple tile pos markers.
                // Will go through and detect what tiles this piece is on.
                StaticBoardPieceTileMarker[] markers = GetComponentsInChildren<StaticBoardPieceTileMarker>();
                // Tile rect from marker positions, e.g. markers at (3,4) and (4,5) give min (3,4)
                // and max (4,5). Min and max are taken per axis, and the 99,99 starting min
                // assumes coordinates under 99.
                if (markers.Length != 0)
                {
                    IntPoint2D min = new IntPoint2D(99, 99);
                    IntPoint2D max = new IntPoint2D(0, 0);
                    for (int i = 0, len = markers.Length; i < len; i++)
                    {
                        IntPoint2D tilePos = gameContext.boardModel.GetTileCoordinatesAtLocalPos(markers[i].transform.position);
                        min = new IntPoint2D(Math.Min(min.x, tilePos.x), Math.Min(min.y, tilePos.y));
                        max = new IntPoint2D(Math.Max(max.x, tilePos.x), Math.Max(max.y, tilePos.y));
                    }
                    // gridPos is overwritten only when markers exist; otherwise the piece's
                    // existing gridPos is used.
                    piece.gridPos = TileRect.FromMinMax(min, max);
                }

                // Copies every point of the tile rect into an array, because InitInteractable
                // takes the tiles as an array.
                List<IntPoint2D> pointList = new List<IntPoint2D>();
                foreach (var p in piece.gridPos.Points)
                {
                    pointList.Add(p);
                }
                interact.InitInteractable(piece, boardPieceContext.fogOfWar, pointList.ToArray(), gameContext.pieceAndTurnController, gameContext.boardModel);
            }

            // NPC setup runs last, after the interactable setup.
            if (isNpc)
            {
                piece.MyNPC.Init(piece, gameContext);
            }
        }

        private void ConfigureRigidBody(Rigidbody rb)
        {
            rb.isKinematic = true;
            rb.useGravity = false;
        }

        /// <summary>
        /// Serialization is always on. In VR the piece is grabbable; on non-VR it is grabbable only
        /// in a PVP game in PVPShoppingState.
        /// </summary>
        private Grabbable ConfigureGrabbable(Grabbable g, GameContext gameContext)
        {
            g.serialize = true;

            if (GameHub.IsPVPGameType)
            {
                g.isGrabbable = !MotherbrainGlobalVars.IsRunningOnNonVRPlatform;
                
                if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform && gameContext.gameStateMachine.GetCurrentGameState() == GameStates.PVPShoppingState)
                {
                    //if this is a web game and the game state is shopping state
                    g.isGrabbable = true;
                }
            }
            else
            {
                //web games are not grabbable
                g.isGrabbable = !MotherbrainGlobalVars.IsRunningOnNonVRPlatform;
            }
            
            return g;
        }

        /// <summary>
        /// Fills PieceInternalAssets from tagged children, using fallbacks so optional markers are
        /// never left empty. If CharacterMidMarker is missing, mid becomes the wobble holder's
        /// transform. Shoot, left hand, right hand and head then fall back to mid. A piece with no
        /// tagged markers therefore has all five on the wobble holder.
        /// </summary>
        private PieceInternalAssets ConfigureInternalPieceAssets(PieceInternalAssets internalAssets, BoardPieceContext ctx)
        {   
            // Stores the network id and board piece id from the context.
            internalAssets.pv = ctx.pieceId;
            internalAssets.pieceType = ctx.pieceType;

            internalAssets.wobbleAnimator = tags.TryGetComponentOnTaggedGameObject<Animator>(BoardPieceTag.Tags.WobbleAnimator);

            internalAssets.midTransform = tags.TryGetComponentOnTaggedGameObject<Transform>(BoardPieceTag.Tags.CharacterMidMarker);
            if (internalAssets.midTransform == null)
            {
                internalAssets.midTransform = ctx.wobbleHolder.transform;
            }

            internalAssets.shootTransform = tags.TryGetComponentOnTaggedGameObject<Transform>(BoardPieceTag.Tags.CharacterShootMarker);
            if (internalAssets.shootTransform == null)
            {
                internalAssets.shootTransform = internalAssets.midTransform;
            }
            
            // The hero figure's Animator wins when that child exists; otherwise the
            // AttackAnimator-tagged child is used.
            if (ctx.heroSkinGameObject != null)
            {
                internalAssets.pieceAnimator = ctx.heroSkinGameObject.GetComponent<Animator>();
            }
            else
            {
                internalAssets.pieceAnimator = tags.TryGetComponentOnTaggedGameObject<Animator>(BoardPieceTag.Tags.AttackAnimator);
            }

            if (internalAssets.pieceAnimator != null)
            {
                // Looks for the event handler only on the animator's own GameObject.
                internalAssets.animEventHandler = internalAssets.pieceAnimator.gameObject.GetComponent<AnimationEventHandler>();
            }

            internalAssets.attackHitParticles = tags.TryGetComponentOnTaggedGameObject<ParticleSystem>(BoardPieceTag.Tags.ParticleSystemAttack);
            internalAssets.criticalHitParticles = tags.TryGetComponentOnTaggedGameObject<ParticleSystem>(BoardPieceTag.Tags.ParticleSystemCrit);

            // Uses the baseplate object from the context if present, else queries the Baseplate
            // tag through PieceTags.
            if (ctx.baseplateGameObject != null)
            {
                internalAssets.basePlateMR = ctx.baseplateGameObject.GetComponent<MeshRenderer>();
                internalAssets.basePlateTransform = ctx.baseplateGameObject.transform;
            }
            else
            {
                internalAssets.basePlateMR = tags.TryGetComponentOnTaggedGameObject<MeshRenderer>(BoardPieceTag.Tags.Baseplate);
                internalAssets.basePlateTransform = tags.TryGetComponentOnTaggedGameObject<Transform>(BoardPieceTag.Tags.Baseplate);
            }

            // Keeps only the tagged body objects that carry a Renderer; objects without one are
            // skipped.
            if (ctx.highlightRenderer != null)
            {
                internalAssets.bodyRenderers = new List<Renderer>();
                for (int i = 0, len = ctx.highlightRenderer.Count; i < len; i++)
                {
                    if(ctx.highlightRenderer[i].TryGetComponent<Renderer>(out Renderer renderer))
                    {
                        internalAssets.bodyRenderers.Add(renderer);
                    }
                }
            }
            else
            {
                internalAssets.bodyRenderers = tags.TryGetComponentsOnTaggedGameObject<Renderer>(BoardPieceTag.Tags.BodyRenderer);
                foreach(Renderer r in internalAssets.bodyRenderers)
                {
                    if(r != null)
                    {
                        internalAssets.bodyRenderers.Remove(r);
                    }
                }
            }

            internalAssets.rightHandTransform = tags.TryGetComponentOnTaggedGameObject<Transform>(BoardPieceTag.Tags.RightHand);
            if (internalAssets.rightHandTransform == null)
            {
                internalAssets.rightHandTransform = internalAssets.midTransform;
            }

            internalAssets.leftHandTransform = tags.TryGetComponentOnTaggedGameObject<Transform>(BoardPieceTag.Tags.LeftHand);
            if (internalAssets.leftHandTransform == null)
            {
                internalAssets.leftHandTransform = internalAssets.midTransform;
            }

            internalAssets.headTransform = tags.TryGetComponentOnTaggedGameObject<Transform>(BoardPieceTag.Tags.Head);
            if (internalAssets.headTransform == null)
            {
                internalAssets.headTransform = internalAssets.midTransform;
            }

            internalAssets.trail = tags.TryGetComponentOnTaggedGameObject<ParticleSystem>(BoardPieceTag.Tags.Trail);

            // Also requires the CharacterHeightMarker tag, like DoAssemble.
            internalAssets.characterHeightMarker = ctx.characterHeightMarker.transform;

            return internalAssets;
        }

        // Maintains a list of board piece components added to all boardpieces, and automatically calls OnAssembled on them.
        private T AddComponent<T>() where T : Component
        {
            T component = gameObject.AddComponent<T>();
            boardPieceComponents.Add(component as IBoardPieceComponent);
            return component;
        }
        /// <summary>
        /// Used for objects not created through AddComponent&lt;T&gt;, such as the instantiated
        /// above-piece info.
        /// </summary>
        private void AddComponent(IBoardPieceComponent comp)
        {
            boardPieceComponents.Add(comp);
        }

        /// <summary>
        /// For debug purposes
        /// </summary>
        private void AssertComponentExists<T>() where T:Component
        {
            Find.ComponentOrNull<T>(gameObject);
        }
    }
}
