/*
 * Builds and runs the camera-facing views that float above one board piece: health bar, name
 * plate, card and minion powder bars, status-effect views and a status-effect key view.
 * OnAssembled reads the piece's types from its config and keeps only the views that suit those
 * types, destroying the rest and setting their fields to null. It then initializes each kept view
 * and hands the surviving views that can be height-aligned to a HeightAlignmentController. Each
 * frame, Update turns the view root toward the main camera and decides for each kept view whether
 * it is shown. Touch state comes from the grabbable's event, which is subscribed in OnAssembled
 * and removed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using Boardgame.Ui;
using Photon.Pun;
using UnityEngine;

namespace Boardgame.BoardPiece
{
    public class AbovePieceInfo : MonoBehaviour, IBoardPieceComponent
    {
        /// <summary>
        /// Supplies the key-view prefabs, chosen by the current game config, in
        /// AddStatusEffectViews.
        /// </summary>
        [SerializeField] private AbovePieceInfoConfigContainer configContainer;
        [SerializeField] private HealthBarController healthBarController;

        [SerializeField] private PlayerFacingInfo statusEffectSmallIconsCycleView;
        [SerializeField] private PlayerFacingInfo statusEffectTransitionView;
        [SerializeField] private PlayerFacingInfo statusEffectCycleView;
        /// <summary>
        /// Views that display status effects, filled during OnAssembled and handed out by
        /// GetStatusEffectViews; it also holds the minion powder bar and the runtime key view, so
        /// it is not limited to the serialized status views.
        /// </summary>
        private List<StatusEffectViewBase> statusEffectViews = new List<StatusEffectViewBase>();
        /// <summary>
        /// Created at runtime from a config prefab under heightAlignmentViewsParentTf rather than
        /// serialized; every assembled piece gets one.
        /// </summary>
        private StatusEffectKeyView statusEffectKeyView;
        [SerializeField] private PlayerFacingInfo statusEffectDownedView;
        [SerializeField] private Transform heightAlignmentBasePositionTf;
        /// <summary>
        /// Looked up by child path in OnAssembled, before AddStatusEffectViews parents the key view
        /// under it.
        /// </summary>
        private Transform heightAlignmentViewsParentTf;
        private HeightAlignmentController heightAlignmentController;
        [SerializeField] private TurnIndicator indicatorActivePiece;
        [SerializeField] private CardPowderBar cardPowderBar;
        [SerializeField] private MinionPowderBar minionPowderBar;
        private IPieceNameController pieceNameController;
        [SerializeField] private NameViewBase playerNameView;
        [SerializeField] private NameViewBase nonPlayerNameView;
        /// <summary>
        /// Rotated toward the camera each frame, so everything under it faces the player.
        /// </summary>
        [SerializeField] private Transform playerFacingTrans;
        [SerializeField] private GrabbedPieceHudInstantiator grabbedPieceHudInstantiator;
        public Prototyping.Button simulateSecondHandButton;
        /// <summary>
        /// Cached from Camera.main at assembly; Update reads its position every frame.
        /// </summary>
        Transform mainCamera;
        /// <summary>
        /// The piece-type flags from here to showNameplate are filled by SetupPieceTypes, and every
        /// Add method reads them, so SetupPieceTypes has to run first.
        /// </summary>
        bool isPlayer;
        bool isCreature;
        bool showHealthbar;
        bool isExit;
        bool isDownable;
        bool isLamp;
        bool isBoss;
        bool isMinion;
        bool isPortal;
        bool showNameplate;
        /// <summary>
        /// The views kept for this piece, polled every frame by UpdateLayout; it stays null until
        /// OnAssembled, which Update checks.
        /// </summary>
        private List<PlayerFacingInfo> playerFacingInfos;
        Boardgame.BoardEntities.Piece piece;
        PieceAndTurnController pieceAndTurnController;
        /// <summary>
        /// Set only at the end of OnAssembled; until then Update does nothing.
        /// </summary>
        bool isInitialized;
        BoardPieceContext context;
        /// <summary>
        /// Set by other code; a held card shows views with showOnTouch in the same way a touch
        /// does.
        /// </summary>
        public bool IsShowingDueToHeldCard;
        
        public List<StatusEffectViewBase> GetStatusEffectViews()
        {
            return statusEffectViews;
        }

        public bool IsPlayer()
        {
            return isPlayer;
        }

        /// <summary>
        /// Written only by OnTouchChanged from the grabbable's touch event.
        /// </summary>
        public bool IsTouching { get; private set; }

        #region Setup

        /// <summary>
        /// Called once when the piece is assembled. Each step depends on the earlier ones: the
        /// flags must exist before the views are chosen, and the views must be chosen before height
        /// alignment and the grabbed-piece HUD are set up.
        /// </summary>
        public void OnAssembled(BoardPieceContext context)
        {
            this.context = context;
            // Found before AddStatusEffectViews, because the instantiated key view is parented
            // here.
            heightAlignmentViewsParentTf = Fidelity.UnityMisc.Find.ChildTransformByName(this, "PlayerFacing/HeightAlignedViews");
            // Resets the local offset and rotation so the views sit on the piece's origin.
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            Transform pieceTransform = context.pieceTransform;
            piece = context.piece;
            pieceAndTurnController = context.gameContext.pieceAndTurnController;
            SetupPieceTypes();
            // Only the transform is kept; Update reads its position every frame.
            mainCamera = Camera.main.transform;
            // Only pieces that show a health bar or a name, and that have a grabbable, listen for
            // touch; the others leave IsTouching false.
            if (CanBeTouchedAndGrabbed())
            {
                context.grabbable.OnLocalTouchStatusChanged += OnTouchChanged;
            }
            // The Add calls below fill this list, and their order is the order in which views are
            // initialized and polled.
            playerFacingInfos = new List<PlayerFacingInfo>();
            AddStatusEffectViews();
            AddHealthBar();
            AddCardManaBar();
            AddMinionPowderBar();
            AddPieceNameController();
            // Each kept view gets the same piece, owner and controller; destroyed views are not in
            // the list, so they are never initialized.
            for (int m = 0, n = playerFacingInfos.Count; m < n; m++)
            {
                playerFacingInfos[m].Initialize(piece, this, pieceTransform, pieceAndTurnController);
            }
            // Runs after all Add calls because it picks up only the view fields that were not set
            // to null.
            AddViewsToHeightAlignmentController();
            // healthBarController is null here for pieces that are not players or creatures and
            // have no ShowHealthbar type.
            grabbedPieceHudInstantiator.Setup(context.piece, healthBarController, pieceNameController, pieceAndTurnController);
            // From now on Update runs the layout.
            isInitialized = true;
            return;
        }

        /// <summary>
        /// Sets pieceNameController and adds the matching name view to playerFacingInfos,
        /// destroying whichever name view is not used; in PVP it then applies a team color.
        /// </summary>
        private void AddPieceNameController()
        {
            if (isPlayer)
            {
                int playerSlotForPiece = pieceAndTurnController.GetProspectivePlayerSlotForPiece(context.piece, context.playerId);
                // Skirmish shows the localized piece name; other modes show the owning player's
                // nickname.
                string pieceName = (GameHub.GameModeSkirmish
                                   ? PieceDataUtil.GetLocalizedPieceName(context.piece)
                                   : PieceDataUtil.GetPlayerNickNameFromPiece(context.piece, pieceAndTurnController));
                int playerPieceIndex;
                pieceAndTurnController.TryGetPlayerPieceIndexFromPieceId(context.piece.networkID, out playerPieceIndex);
                pieceNameController = new PlayerPieceNameController(playerNameView, playerSlotForPiece, playerPieceIndex, pieceName);
                playerFacingInfos.Add(playerNameView);
            }
            else
            {
                // Non-player pieces never use the player name view, so it is removed from the
                // hierarchy.
                Destroy(playerNameView.gameObject);
                playerNameView = null;
            }

            // Reads as (isCreature && !isPlayer) || showNameplate, so a player piece with
            // ShowNameplate gets both views, and this controller replaces the player one in
            // pieceNameController.
            if (isCreature && !isPlayer || showNameplate)
            {
                // The label stays empty unless the piece belongs to a player with an id above
                // zero; then the piece's localization key is formatted with that player's filtered
                // nickname.
                string pieceDisplayPlayerName = String.Empty;
                if (context.playerId.Value > 0)
                {
                    string playerNickName = PlayerHub.GetFilteredPlayerNickName(context.playerId);
                    pieceDisplayPlayerName = Fidelity.Localization.Locale.Instance
                       .Format(piece.GetPieceConfig().PieceNameLocalizationKey, playerNickName);
                }
                var namingContr = new NonPlayerPieceNameController(context.piece, nonPlayerNameView, pieceDisplayPlayerName);

                // A bot takes the color of its associated piece's player slot and piece index, but
                // only when it has an AI, that AI remembers an associated piece, and both lookups
                // succeed.
                if (context.piece.IsBot())
                {
                    var pAI = context.piece.pieceAI;
                    // The && chain stops early, so the lookups run only when pAI is not null and
                    // has an associated piece.
                    if (pAI != null &&
                        pAI.memory.HasAssociatedPiece &&
                        pieceAndTurnController.TryGetPlayerSlotFromPieceId(pAI.memory.AssociatedPiece,
                            out int playerSlot) &&
                        pieceAndTurnController.TryGetPlayerPieceIndexFromPieceId(pAI.memory.AssociatedPiece,
                            out int pieceIndex))
                    {
                        namingContr.SetNameColor(CommonRegistry.Instance.colorConfigs.GetColorForPlayerPieceName(playerSlot, pieceIndex));
                    }
                    else if (context.piece.boardPieceId == DataKeys.BoardPieceId.HeroBot)
                    {
                        // A HeroBot with no associated piece gets the slot 1, index 0 color, but
                        // only during onboarding.
                        if(GameHub.IsOnboarding)
                            namingContr.SetNameColor(CommonRegistry.Instance.colorConfigs.GetColorForPlayerPieceName(1,0));
                    }
                }
                pieceNameController = namingContr;
                playerFacingInfos.Add(nonPlayerNameView);
            }
            else
            {
                Destroy(nonPlayerNameView.gameObject);
                nonPlayerNameView = null;
            }

            // Runs after the colors above, so in PVP the team color replaces any bot color on
            // creatures and players.
            if (GameHub.GetGameMode == GameHub.GameMode.PVP)
            {
                if (isCreature || isPlayer)
                {
                    // UncharmedBaseTeam keeps the name color tied to the piece's base team while
                    // it is charmed.
                    SetNameColor(Boardgame.BoardEntities.TeamData.GetColor(context.piece.UncharmedBaseTeam));
                }
            }

            return;
        }

        /// <summary>
        /// Only players outside PVP keep the card powder bar; everyone else has it destroyed.
        /// </summary>
        private void AddCardManaBar()
        {
            if (isPlayer && GameHub.GetGameMode != GameHub.GameMode.PVP)
            {
                playerFacingInfos.Add(cardPowderBar);
            }
            else
            {
                Destroy(cardPowderBar.gameObject);
                cardPowderBar = null;
            }

            return;
        }

        /// <summary>
        /// The minion powder bar goes into both lists, so it is polled for visibility and also
        /// handed out as a status-effect view.
        /// </summary>
        private void AddMinionPowderBar()
        {
            if (isMinion)
            {
                playerFacingInfos.Add(minionPowderBar);
                statusEffectViews.Add(minionPowderBar);
            }
            else
            {
                Destroy(minionPowderBar.gameObject);
                minionPowderBar = null;
            }

            return;
        }
        
        /// <summary>
        /// Players, creatures and pieces typed ShowHealthbar keep the health bar; the others lose
        /// it, and later code handles the null field.
        /// </summary>
        private void AddHealthBar()
        {
            if (isPlayer || isCreature || showHealthbar)
            {
                playerFacingInfos.Add(healthBarController);
            }
            else
            {
                Destroy(healthBarController.gameObject);
                healthBarController = null;
            }

            return;
        }

        /// <summary>
        /// Chooses which status-effect views survive, always creates a key view, and keeps the
        /// downed view only for downable pieces.
        /// </summary>
        private void AddStatusEffectViews()
        {
            // Creatures, exits, lamps and portals keep all three status views; the casts need
            // those serialized references to be StatusEffectViewBase.
            if (isCreature || isExit || isLamp || isPortal)
            {
                playerFacingInfos.Add(statusEffectSmallIconsCycleView);
                playerFacingInfos.Add(statusEffectTransitionView);
                playerFacingInfos.Add(statusEffectCycleView);
                statusEffectViews.Add((StatusEffectViewBase)statusEffectSmallIconsCycleView);
                statusEffectViews.Add((StatusEffectViewBase)statusEffectTransitionView);
                statusEffectViews.Add((StatusEffectViewBase)statusEffectCycleView);
                if (isExit)
                {
                    // Exits keep their cycle view on screen with no touch, because ShouldShow
                    // honors alwaysShow.
                    statusEffectCycleView.defaultVisibility.alwaysShow = true;
                }
            }
            else
            {
                Destroy(statusEffectSmallIconsCycleView.gameObject);
                Destroy(statusEffectTransitionView.gameObject);
                Destroy(statusEffectCycleView.gameObject);
                statusEffectSmallIconsCycleView = null;
                statusEffectTransitionView = null;
                statusEffectCycleView = null;
            }

            if (isBoss)
            {
                // Bosses get the boss key prefab for the current config.
                statusEffectKeyView = GameObject
                                     .Instantiate(configContainer.GetBossKeyStatusEffectKeyViewGO(MotherbrainGlobalVars.CurrentConfig),
                                          heightAlignmentViewsParentTf)
                                     .GetComponent<StatusEffectKeyView>();
            }
            else if (MotherbrainGlobalVars.CurrentConfig == GameConfigType.PVP)
            {
                // Elven room is the default fallback for PVP
                statusEffectKeyView = GameObject
                                     .Instantiate(configContainer.GetKeyStatusEffectKeyViewGO(GameConfigType.Elven),
                                          heightAlignmentViewsParentTf)
                                     .GetComponent<StatusEffectKeyView>();
            }
            else
            {
                // Every other case uses the key prefab for the current config.
                statusEffectKeyView = GameObject
                                     .Instantiate(configContainer.GetKeyStatusEffectKeyViewGO(MotherbrainGlobalVars
                                         .CurrentConfig), heightAlignmentViewsParentTf).GetComponent<StatusEffectKeyView>();
            }
            // The key view joins statusEffectViews but not playerFacingInfos, so UpdateLayout
            // never shows or hides it.
            statusEffectViews.Add(statusEffectKeyView);

            // Only downable pieces keep the downed view; ShouldShow checks the Downed state only
            // when isDownable is set.
            if (isDownable)
            {
                playerFacingInfos.Add(statusEffectDownedView);
                statusEffectViews.Add((StatusEffectViewBase)statusEffectDownedView);
            }
            else
            {
                Destroy(statusEffectDownedView.gameObject);
                statusEffectDownedView = null;
            }

            return;
        }

        /// <summary>
        /// Reads the type flags and context.grabbable, so it works only after SetupPieceTypes.
        /// </summary>
        private bool CanBeTouchedAndGrabbed()
        {
            return (isCreature || showHealthbar || showNameplate) && context.grabbable != null;
        }

        private void SetupPieceTypes()
        {
            PieceConfigData pieceConfigData = piece.GetPieceConfig();
            isPlayer         = pieceConfigData.HasPieceType(DataKeys.PieceType.Player);
            isCreature       = pieceConfigData.HasPieceType(DataKeys.PieceType.Creature);
            showHealthbar    = pieceConfigData.HasPieceType(DataKeys.PieceType.ShowHealthbar);
            isExit           = pieceConfigData.HasPieceType(DataKeys.PieceType.LevelExit);
            isLamp           = pieceConfigData.HasPieceType(DataKeys.PieceType.ExplodingLamp);
            isDownable       = pieceConfigData.HasPieceType(DataKeys.PieceType.Downable);
            showNameplate    = pieceConfigData.HasPieceType(DataKeys.PieceType.ShowNameplate);
            isBoss           = pieceConfigData.HasPieceType(DataKeys.PieceType.Boss);
            isMinion         = pieceConfigData.HasPieceType(DataKeys.PieceType.HasMinionPowder);
            isPortal         = pieceConfigData.HasPieceType(DataKeys.PieceType.Portal);
            return;
        }
        
        /// <summary>
        /// Gathers the views that survived assembly and builds the controller; fields set to null
        /// by the Add methods are skipped.
        /// </summary>
        private void AddViewsToHeightAlignmentController()
        {
            List<IHeightAlignable> heightAlignableViews = new List<IHeightAlignable>();
            if (healthBarController != null)
            {
                heightAlignableViews.Add(healthBarController);
            }
            if (pieceNameController != null)
            {
                // The name view is added only when it carries an IHeightAlignable component.
                var nameViewHeightAlignable = pieceNameController.GetNameView().GetComponent<IHeightAlignable>();
                if (nameViewHeightAlignable != null)
                {
                    heightAlignableViews.Add(nameViewHeightAlignable);
                }
            }
            if (minionPowderBar != null)
            {
                heightAlignableViews.Add(minionPowderBar.gameObject.GetComponent<IHeightAlignable>());
            }
            if (statusEffectSmallIconsCycleView != null)
            {
                heightAlignableViews.Add(statusEffectSmallIconsCycleView.gameObject.GetComponent<IHeightAlignable>());
            }
            if (statusEffectCycleView != null)
            {
                heightAlignableViews.Add(statusEffectCycleView.gameObject.GetComponent<IHeightAlignable>());
            }
            if (statusEffectDownedView != null)
            {
                heightAlignableViews.Add(statusEffectDownedView.gameObject.GetComponent<IHeightAlignable>());
            }
            if (statusEffectTransitionView != null)
            {
                heightAlignableViews.Add(statusEffectTransitionView.gameObject.GetComponent<IHeightAlignable>());
            }
            if (statusEffectKeyView != null)
            {
                heightAlignableViews.Add(statusEffectKeyView.gameObject.GetComponent<IHeightAlignable>());
            }
            
            // The list order follows the checks above, and heightAlignmentBasePositionTf is the
            // base that alignment measures from.
            heightAlignmentController = new HeightAlignmentController(heightAlignableViews, heightAlignmentBasePositionTf);
        }

        #endregion

        /// <summary>
        /// For each kept view: if PollForChange reports new content, it is shown for a while;
        /// otherwise the computed visibility is applied. Height alignment then runs after
        /// visibility is settled.
        /// </summary>
        private void UpdateLayout()
        {
            for (int i = 0, infoCount = playerFacingInfos.Count; i < infoCount; i++)
            {
                PlayerFacingInfo playerFacingInfo = playerFacingInfos[i];
                if (playerFacingInfo.PollForChange(context.gameContext.pieceAndTurnController))
                {
                    playerFacingInfo.ShowForDuration();
                }
                else
                {
                    bool visibility = ShouldShow(playerFacingInfo);
                    // Show is called only when the wanted state differs from activeSelf, so
                    // unchanged views are not toggled every frame.
                    if (visibility != playerFacingInfo.gameObject.activeSelf)
                    {
                        playerFacingInfo.Show(visibility);
                    }
                }
            }

            if (heightAlignmentController != null)
            {
                heightAlignmentController.UpdateAlignment();
            }

            return;
        }

        /// <summary>
        /// A downed downable piece uses the downedVisibility rules, and a timed display does not
        /// count there; otherwise the default rules apply. For example, an exit's cycle view with
        /// alwaysShow set stays visible with nobody touching it.
        /// </summary>
        private bool ShouldShow(PlayerFacingInfo info)
        {
            if (isDownable && piece.effectSink.HasEffectState(DataKeys.EffectStateType.Downed))
            {
                return (ShowFromTouchOrCard(info.downedVisibility) || info.downedVisibility.alwaysShow);
            }
            return (ShowFromTouchOrCard(info.defaultVisibility) || ShowFromContentChange(info) || info.defaultVisibility.alwaysShow);
        }
        
        private bool ShowFromTouchOrCard(PlayerFacingInfo.ViewVisibility viewVisibility)
        {
            // Both parts are needed: a touch or held card, and the view opting in with
            // showOnTouch.
            return (IsTouching || IsShowingDueToHeldCard) && viewVisibility.showOnTouch;
        }
        
        private bool ShowFromContentChange(PlayerFacingInfo info)
        {
            return info.isShowingForDuration;
        }

        /// <summary>
        /// Only the status is used; the grabbable and the hand are ignored.
        /// </summary>
        void OnTouchChanged(Prototyping.Grabbable who, Prototyping.HandId handId, bool status)
        {
            IsTouching = status;
            return;
        }

        /// <summary>
        /// Skips everything until OnAssembled has finished.
        /// </summary>
        private void Update()
        {
            if (!isInitialized || playerFacingInfos == null)
            {
                return;
            }
            Vector3 targetPosition = mainCamera.transform.position;
            // The target gets the view root's own height, so LookAt turns it only around the
            // vertical axis and the views stay upright.
            targetPosition.y = playerFacingTrans.position.y;
            playerFacingTrans.LookAt(targetPosition, Vector3.up);
            UpdateLayout();
            return;
        }

        /// <summary>
        /// context is null if the piece was never assembled; removing a handler that was never
        /// added has no effect on a C# event.
        /// </summary>
        private void OnDestroy()
        {
            if (context != null && context.grabbable != null)
            {
                context.grabbable.OnLocalTouchStatusChanged -= OnTouchChanged;
            }
            return;
        }

        #region Public Accessors

        /// <summary>
        /// The key view is created in every OnAssembled, so this works on any assembled piece.
        /// </summary>
        public Transform GetKeyTransform()
        {
            return statusEffectKeyView.transform;
        }

        public void SetNameColor(Color color)
        {
            // The null-conditional calls make this do nothing when there is no name controller or
            // no name view.
            pieceNameController?.GetNameView()?.UpdateNameColor(color);
        }

        #endregion

        
    }
}
