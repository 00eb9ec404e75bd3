/*
 * Tracks where a piece will move or what an ability will target while the pointer roams the board,
 * and keeps tile highlights, markers, piece highlights and healthbars in step with it. A
 * constructor or CreateForPVPStartingPhase fills a MoveSet of reachable or targetable tiles
 * through Setup. Pointer positions then go through TryUpdateHoverCoords, which drops unchanged or
 * barely shifted positions before UpdateHoverTile rebuilds the area of effect, validates the tile
 * and resolves CurrentMoveTo. Pieces and healthbars it turns on are kept in lists so ClearOutline
 * can undo each kind of outline separately.
 */
#region

using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.BoardPiece;
using Photon.Pun;
using System;
using System.Collections.Generic;
using UnityEngine;
using Boardgame.Board;
using Boardgame.Data;
using Boardgame.LevelLoading;
using DataKeys;

#endregion

namespace Boardgame.Ui
{
    public class ActionSelect
    {
        /// <summary>
        /// Tiles the piece may move to or act on. When null or empty, CurrentHoverTileActionType
        /// reports Invalid and ValidateHoverTile rejects every tile.
        /// </summary>
        private MoveSet movesInRange;
        /// <summary>
        /// Area of effect for the current hover tile, rebuilt by every UpdateHoverTile. It stays
        /// null when there is no ability or the hover tile is Invalid.
        /// </summary>
        private MoveSet areaOfEffect;
        /// <summary>
        /// Optional component on the ability. When present it is cleared, or told about the hover
        /// tile, alongside the standard markers.
        /// </summary>
        private ICustomAbilityActionSelect customAbilityActionSelect;

        private TileHighlight tileHighlight;
        private TileHighlight.HighlightType highlightType;
        private Piece piece;
        private Ability ability;
        private PieceAndTurnController pieceAndTurnController;
        private BoardModel boardModel;

        /// <summary>
        /// Highlights switched on by HighlightTargetedPieces, kept so ClearHighlightedPieces can
        /// switch them off again before the next hover tile is processed.
        /// </summary>
        private List<IPieceHighlight> highlightedPieces = new List<IPieceHighlight>();
        /// <summary>
        /// Healthbars forced visible by ShowRelevantHealthbars, kept so ClearHealthbars can reset
        /// their flag.
        /// </summary>
        private List<AbovePieceInfo> healthbarPieces = new List<AbovePieceInfo>();

        public IntPoint2D CurrentMoveTo { get; private set; }
        public IntPoint2D CurrentPiecePosition { get; private set; }

        public Piece CurrentHoverTilePiece { get; private set; }

        public ActionType CurrentHoverTileActionType
        {
            get
            {
                // Returns Invalid when there is no hover tile or nothing is in range. An in-range
                // tile holding an action reports its action type, and any other tile, such as a
                // plain move tile, reports None.
                if (CurrentHoverTile == IntPoint2D.Invalid
                    || movesInRange == null
                    || movesInRange.Count == 0)
                    return ActionType.Invalid;

                // Copied to a local because the explicit in modifier needs a variable, not a
                // property.
                var hoverTile = CurrentHoverTile;
                if (movesInRange.IsAction(in hoverTile))
                    return movesInRange.GetAction(CurrentHoverTile).actionType;

                return ActionType.None;
            }
        }

        public IntPoint2D CurrentHoverTile => lastKnownHoverTile;
        public bool CurrentHoverTileIsValid { get; private set; }

        public bool ShowMoveOriginMarker { get; private set; }

        /// <summary>
        /// True for plain moves with no ability, and for abilities whose movesCaster is anything
        /// but No.
        /// </summary>
        public bool MovesPiece => ability == null || ability != null && ability.movesCaster != Ability.MovesCaster.No;

        /// <summary>
        /// Both default to true, so plain moves may end on empty tiles and on the piece's own tile;
        /// SetupForAbility replaces them with the ability's settings.
        /// </summary>
        private bool mayTargetEmptyTile = true;
        private bool mayTargetSelf = true;

        /// <summary>
        /// Invalid both before the first hover and after the pointer leaves the board. While it is
        /// Invalid the hysteresis check is skipped, so the next on-board tile is always accepted.
        /// </summary>
        private IntPoint2D lastKnownHoverTile = IntPoint2D.Invalid;

        public bool IsAreaOfEffectAbility => ability != null && ability.areaOfEffectRange > 0;

        /// <summary>
        /// Builds a plain move from the board's range for the piece when ability is null, and an
        /// ability selection otherwise. With startAtPiecePosition the hover is seeded from the
        /// piece's world position, so markers appear before the pointer moves.
        /// </summary>
        public ActionSelect(Piece piece,
            PieceAndTurnController pieceAndTurnController,
            BoardModel boardModel,
            Ability ability = null,
            bool startAtPiecePosition = true)
        {
            this.pieceAndTurnController = pieceAndTurnController;
            this.boardModel = boardModel;
            if (ability == null)
            {
                var movesInRange = boardModel.GetMovesInRange(piece);
                SetupForPieceMove(piece, movesInRange);
            }
            else
            {
                SetupForAbility(piece, ability, pieceAndTurnController);
            }

            if (startAtPiecePosition)
            {
                var go = piece.GameObject;
                if (go != null)
                    TryUpdateHoverCoords(go.transform.position);
            }
        }

        /// <summary>
        /// Leaves the move set, highlight and piece unset, so Setup must run before any hover
        /// update, as CreateForPVPStartingPhase does.
        /// </summary>
        private ActionSelect(PieceAndTurnController pieceAndTurnController,
            BoardModel boardModel)
        {
            this.pieceAndTurnController = pieceAndTurnController;
            this.boardModel = boardModel;
        }

        private void SetupForPieceMove(Piece piece, MoveSet movesInRange)
        {
            // Plain moves draw on the turn highlight in the Friendly style and pass true so the
            // move origin marker is shown.
            var tileHighlight = TileHighlightController.PlayerPieceTurnHighlight;
            var highlightType = TileHighlight.HighlightType.Friendly;

            Setup(tileHighlight, highlightType, movesInRange, piece, true);
        }

        /// <summary>
        /// Setup must run before the highlight calls below, because they read the tileHighlight and
        /// movesInRange fields it assigns. The other highlight layers are cleared so only the
        /// ability's range remains, drawn without an area of effect until the first hover.
        /// </summary>
        private void SetupForAbility(Piece piece,
            Ability ability,
            PieceAndTurnController pieceAndTurnController)
        {
            var attacks = TileHighlightController.TileHighLight;
            var highlightType = TileHighlight.HighlightType.Ability;
            var abilityMoveSet = ability.CreateMoveSet(piece, pieceAndTurnController, boardModel);

            Setup(attacks, highlightType, abilityMoveSet, piece, false);

            this.ability = ability;

            customAbilityActionSelect = ability.GetComponent<ICustomAbilityActionSelect>();

            // The ability's own targeting rules replace the defaults, and ValidateHoverTile reads
            // them for every hover tile.
            mayTargetEmptyTile = ability.mayTargetEmptyTiles;
            mayTargetSelf = ability.mayTargetSelf;

            TileHighlightController.PlayerPieceTurnHighlight.Clear();
            TileHighlightController.NPCInteractRangeHighLight.Clear();
            TileHighlightController.ElvenKingShockwaveHighLight.Clear();

            this.tileHighlight.UpdateHighlights(movesInRange, highlightType, null);
            this.tileHighlight.FadeIn();

            // show healthbars
            if (ability.showHealthbarsOnTargets)
                ShowRelevantHealthbars(piece, ability);
        }

        /// <summary>
        /// Resets CurrentMoveTo to Invalid so no stale destination survives, and takes the piece's
        /// position from the minimum corner of its grid rectangle.
        /// </summary>
        private void Setup(TileHighlight tileHighlight,
            TileHighlight.HighlightType highlightType,
            MoveSet movesInRange,
            Piece piece,
            bool showMoveOriginMarker)
        {
            this.movesInRange = movesInRange;
            this.CurrentMoveTo = IntPoint2D.Invalid;
            this.tileHighlight = tileHighlight;
            this.highlightType = highlightType;
            this.piece = piece;
            this.CurrentPiecePosition = piece.gridPos.min;
            this.ShowMoveOriginMarker = showMoveOriginMarker;
        }

        /// <summary>
        /// Lets a piece pick its placement among its team's starting points, each of which becomes
        /// a move entry. No ability is set, so MovesPiece is true and hovering a starting point
        /// makes it CurrentMoveTo. Without a GameObject the hover stays unset until the first
        /// pointer update.
        /// </summary>
        public static ActionSelect CreateForPVPStartingPhase(Piece piece, PieceAndTurnController pieceAndTurnController, LevelManager levelManager,
            BoardModel boardModel)
        {
            ActionSelect actionSelect = new ActionSelect(pieceAndTurnController, boardModel);

            var startingPoints = levelManager.GetStartingPoints(piece.Team);

            MoveSet startingPointsMoveSet = new MoveSet(default(TileRect));

            Debug.Log($"Setting up moveset with {startingPoints.Count} starting points");
            startingPoints.ForEach(point => { startingPointsMoveSet.AddMove(in point, 1); });

            actionSelect.Setup(TileHighlightController.StartingPositionHighlight,
                TileHighlight.HighlightType.Friendly,
                startingPointsMoveSet,
                piece, false);

            var go = piece.GameObject;
            if (go != null)
                actionSelect.TryUpdateHoverCoords(go.transform.position);

            return actionSelect;
        }

        /// <summary>
        /// Flags that can be combined to choose what ClearOutline removes; All is 15, with every
        /// bit set.
        /// </summary>
        [Flags]
        public enum OutlineType
        {
            RangeAndMarkers = 1 << 0,
            AreaOfEffect = 1 << 1,
            HighlightedPieces = 1 << 2,
            Healthbars = 1 << 3,

            All = RangeAndMarkers | AreaOfEffect | HighlightedPieces | Healthbars
        }

        #region UI

        /// <summary>
        /// With AreaOfEffect but not RangeAndMarkers, the range is redrawn with a null area, so
        /// only the area of effect disappears. RangeAndMarkers clears the whole highlight, which
        /// already covers the area of effect. For example, AreaOfEffect | Healthbars (10) keeps the
        /// range and drops the area of effect and the healthbars.
        /// </summary>
        public void ClearOutline(OutlineType type)
        {
            bool showAreaOfEffect = (type & OutlineType.AreaOfEffect) != 0;
            bool showRangeAndMarkers = (type & OutlineType.RangeAndMarkers) != 0;
            bool showHighlightedPieces = (type & OutlineType.HighlightedPieces) != 0;
            bool showHealthbars = (type & OutlineType.Healthbars) != 0;
            
            if (showAreaOfEffect && !showRangeAndMarkers)
                UpdateAbilityOutlines(movesInRange, null);
            
            if (showRangeAndMarkers)
            {
                this.tileHighlight.Clear();
                customAbilityActionSelect?.Clear();
            }

            if (showHighlightedPieces)
                ClearHighlightedPieces();

            if (showHealthbars)
                ClearHealthbars();
        }

        /// <summary>
        /// Switches every stored highlight off and empties the list, so a second call does nothing.
        /// </summary>
        private void ClearHighlightedPieces()
        {
            if (highlightedPieces.Count > 0)
            {
                foreach (var pieceHighlight in highlightedPieces)
                    pieceHighlight.ShowHighlight(false);

                highlightedPieces.Clear();
            }
        }

        /// <summary>
        /// Resets only the healthbars recorded by ShowRelevantHealthbars, then forgets them.
        /// </summary>
        private void ClearHealthbars()
        {
            foreach (var pieceHealthbar in healthbarPieces)
                pieceHealthbar.IsShowingDueToHeldCard = false;

            healthbarPieces.Clear();
        }

        /*
         * Return a new move set which represents the attack/ability outline.
         * In many cases it will return the same as CurrentMovesInRange, but
         * it can be useful for abilities with area of effects outside
         * normal attack range.
         * Returns null if we don't have an ability set.
         */
        private MoveSet CreateAbilityAreaOfEffect(BoardModel boardModel)
        {
            if (ability == null)
                return null;

            TileRect abilityCasterRectPosition;
            if (ability.targetingMode == Ability.TargetingMode.MinionLineOfSight)
            {
                // when targeting for a minion, we need the minion position to create the AOE properly,
                // not the position of the influencer (who is current piece).
                var casterIntPosition = CurrentPiecePosition;
                // If no minion is found for the piece, the area of effect falls back to the
                // piece's own position.
                var minion = pieceAndTurnController.GetMinionForPiece(piece.networkID);
                if (minion != null)
                    casterIntPosition = minion.gridPos.min;
                
                abilityCasterRectPosition = new TileRect(casterIntPosition);
            }
            else
            {
                abilityCasterRectPosition = new TileRect(CurrentPiecePosition);
            }

            // Reads CurrentHoverTile, so the caller must store the new hover tile first, as
            // UpdateHoverTile does.
            return ability.CreateAreaOfEffect(CurrentHoverTile, abilityCasterRectPosition, pieceAndTurnController, boardModel, piece.Team);
        }

        /// <summary>
        /// Redraws the range together with the area of effect stored by the last hover update.
        /// </summary>
        public void UpdateAbilityOutlines()
        {
            UpdateAbilityOutlines(movesInRange, areaOfEffect);
        }

        /// <summary>
        /// Does nothing without an ability. It always draws on TileHighLight, the same highlight
        /// SetupForAbility assigned.
        /// </summary>
        private void UpdateAbilityOutlines(MoveSet abilityRange, MoveSet areaOfEffect)
        {
            if (ability == null)
                return;

            TileHighlightController.TileHighLight
                .UpdateHighlights(abilityRange, highlightType, areaOfEffect);
        }

        #endregion

        #region Hover Tile

        /// <summary>
        /// Returns false when the pointer has not moved to a new tile, so callers can skip
        /// redrawing; otherwise it processes the new tile fully.
        /// </summary>
        public bool TryUpdateHoverCoords(Vector3 worldPosition)
        {
            if (!CheckHoverCoordChangedSinceLastTime(worldPosition, out IntPoint2D tile))
                return false;

            UpdateHoverTile(tile);
            return true;
        }

        public bool TryUpdateHoverCoords(TileSet.TileHoverData hoverTile)
        {
            if (!CheckHoverCoordChangedSinceLastTime(hoverTile, out IntPoint2D tile))
                return false;

            UpdateHoverTile(tile);
            return true;
        }

        /// <summary>
        /// Converts the world position to board hover data, then applies the same change test as
        /// the hover-data overload.
        /// </summary>
        private bool CheckHoverCoordChangedSinceLastTime(Vector3 worldPosition, out IntPoint2D tile)
        {
            var tileSet = boardModel.GetTileHoverData(worldPosition);
            return CheckHoverCoordChangedSinceLastTime(tileSet, out tile);
        }

        private bool CheckHoverCoordChangedSinceLastTime(TileSet.TileHoverData hoverData, out IntPoint2D tile)
        {
            tile = hoverData.tile;

            // Off the board, validity and the hovered piece are reset on every call. True is
            // returned only on the first off-board call, with tile set to Invalid, so the Invalid
            // tile is processed once.
            if (!boardModel.TileExist(tile))
            {
                CurrentHoverTileIsValid = false;
                CurrentHoverTilePiece = null;

                if (lastKnownHoverTile == IntPoint2D.Invalid)
                    return false;

                lastKnownHoverTile = IntPoint2D.Invalid;
                tile = IntPoint2D.Invalid;
                return true;
            }

            // Only move the highlight if we move towards the new tile
            if (lastKnownHoverTile != IntPoint2D.Invalid)
            {
                // if we're inside the HYSTERESIS_RANGE limits, will be <0,25
                float xOffsetFromMiddle = Mathf.Abs(hoverData.normalizedCoordsInsideTile.x - .5f);
                float yOffsetFromMiddle = Mathf.Abs(hoverData.normalizedCoordsInsideTile.y - .5f);
                float HYSTERESIS_RANGE = 0.36f;
                // Hysteresis: normalized coordinates are measured from the tile centre at 0.5, and
                // a new tile is ignored while the pointer sits in one of its corners. For example,
                // (0.9, 0.95) gives offsets 0.4 and 0.45, both above 0.36, so the old tile is
                // kept. (0.9, 0.5) gives a y offset of 0, and the change is accepted.
                if (xOffsetFromMiddle > HYSTERESIS_RANGE && yOffsetFromMiddle > HYSTERESIS_RANGE)
                    return false;
            }

            return tile != lastKnownHoverTile;
        }

        /// <summary>
        /// Processes a hover tile without the change test; TryUpdateHoverCoords and
        /// DebugUpdateHoverTile both end here.
        /// </summary>
        public void UpdateHoverTile(IntPoint2D hoverTile)
        {
            // Stored first because CreateAbilityAreaOfEffect reads CurrentHoverTile from it.
            lastKnownHoverTile = hoverTile;

            // Highlights and the area of effect from the previous tile are dropped before anything
            // is recomputed.
            ClearHighlightedPieces();
            areaOfEffect = null;
            bool isInsideTileMap = boardModel.TileExist(hoverTile);

            CurrentHoverTilePiece =
                pieceAndTurnController.FindPieceWithPosition(hoverTile, PieceAndTurnController.SearchPiece.All);

            if (hoverTile != IntPoint2D.Invalid)
                areaOfEffect = CreateAbilityAreaOfEffect(boardModel);

            CurrentHoverTileIsValid = ValidateHoverTile(hoverTile, areaOfEffect, boardModel, out var actionTile);

            // CurrentMoveTo changes here only on a valid tile. An invalid tile keeps the previous
            // destination unless ValidateHoverTile assigned one itself.
            if (CurrentHoverTileIsValid)
                CurrentMoveTo = actionTile;

            if (!CurrentHoverTileIsValid)
            {
                customAbilityActionSelect?.Clear();

                // Off the board all markers are cleared, while on the board the tile gets an
                // Invalid marker. Either way the range is redrawn without an area of effect.
                if (!isInsideTileMap)
                {
                    tileHighlight.ClearMarkers();
                }
                else
                {
                    // cannot use the markerType here, since this marker is "active" and should always be
                    // invalid
                    tileHighlight.SetMarkerTypeAtTile(hoverTile,
                        TileMarkers.MarkerType.Invalid,
                        false,
                        CurrentMoveTo,
                        ShowMoveOriginMarker,
                        CurrentPiecePosition);
                }

                UpdateAbilityOutlines(movesInRange, null);
                return;
            }

            // For a valid tile, markers, piece highlights and outlines are refreshed, and then the
            // custom selector, if any, is given the tile.
            UpdateSelectionMarkers(hoverTile, CurrentMoveTo, CurrentHoverTilePiece);
            HighlightTargetedPieces(CurrentHoverTilePiece, areaOfEffect);
            UpdateAbilityOutlines(movesInRange, areaOfEffect);

            customAbilityActionSelect?.ShowHoverTile(boardModel, pieceAndTurnController, piece.Team, piece.gridPos.min, hoverTile);
        }

        /// <summary>
        /// Decides whether the hover tile is a usable target and, through moveToPos, where the
        /// piece would stand. moveToPos starts as the current CurrentMoveTo, so a false result
        /// leaves the destination as it was.
        /// </summary>
        private bool ValidateHoverTile(IntPoint2D hoverTile,
            MoveSet areaOfEffect,
            BoardModel boardModel,
            out IntPoint2D moveToPos)
        {
            moveToPos = CurrentMoveTo;

            if (movesInRange == null || movesInRange.Count == 0)
                return false;

            bool isValidMoveOrActionTile = movesInRange.IsValidMoveOrAction(in hoverTile);
            bool isValidEmptyTile = movesInRange.IsMove(in hoverTile);

            // A piece the team cannot see counts as an empty tile, so validity does not depend on
            // its presence.
            var pieceAtTile = pieceAndTurnController.FindPieceWithPosition(hoverTile, PieceAndTurnController.SearchPiece.All);
            if (pieceAtTile != null && !VisibilityHelper.IsVisibleByTeamConsideringStatusEffects(pieceAtTile, piece.Team))
                isValidEmptyTile = true;

            bool tileWithPieceIsSelf = hoverTile.Equals(CurrentPiecePosition);

            bool ignoreEmptyTile = isValidEmptyTile && !mayTargetEmptyTile;
            bool ignoreSelf = tileWithPieceIsSelf && !mayTargetSelf;


            /*
             * The attack is limited to specific tiles types such as water,
             * tall grass and so on. So we need to check if the tile you're
             * hiutting is valid.
             */
            if (ability != null)
            {
                // If the tile has any of the ability's allowed tile effects active, an empty tile
                // becomes targetable even when mayTargetEmptyTile is false.
                if (ability.validTileEffectTargets.Length != 0)
                {
                    TileEffectState tileEffectState = boardModel.GetTileEffectState(hoverTile);
                    foreach (var tileEffect in ability.validTileEffectTargets)
                    {
                        if (tileEffectState.IsActive(tileEffect))
                            ignoreEmptyTile = false;
                    }
                }

                // Requires at least one Attack or Interact entry in the area of effect; an area
                // holding only other action types rejects the tile.
                if (ability.onlyAllowCastIfPiecesAffected && areaOfEffect != null)
                {
                    bool ok = false;
                    areaOfEffect.ForEach((_, actionType, _) => ok |= actionType == ActionType.Attack || actionType == ActionType.Interact);

                    if (!ok)
                        return false;
                }
            }

            // For pieces that move, an ignored tile still sets CurrentMoveTo directly, and then
            // fails validation. For example, with mayTargetSelf false and an ability that moves
            // the caster, hovering the piece's own tile sets CurrentMoveTo there and returns
            // false.
            if ((ignoreEmptyTile || ignoreSelf))
            {
                if ((MovesPiece && (isValidMoveOrActionTile || tileWithPieceIsSelf)))
                    CurrentMoveTo = hoverTile;

                // we don't want to treat EMPTY_TILE as a valid hover tile, 
                // because we need to treat self-hover like invalid tiles
                isValidMoveOrActionTile = false;
            }

            if (!isValidMoveOrActionTile)
                return false;

            // An Invalid result from the solver also rejects the tile.
            moveToPos = SolveValidMoveTileFromHover(hoverTile, isValidEmptyTile);
            if (moveToPos == IntPoint2D.Invalid)
                return false;

            return true;
        }

        /// <summary>
        /// Picks the marker for a valid hover tile. Empty tiles, and tiles with a piece hidden from
        /// the team, get Move when the piece moves and Interact otherwise. Action tiles get a
        /// marker derived from their action type.
        /// </summary>
        private void UpdateSelectionMarkers(IntPoint2D hoverTile, IntPoint2D moveToPos, Piece pieceAtTile)
        {
            bool isValidEmptyTile = movesInRange.IsMove(in hoverTile);

            /*
             * If we're trying to attack a piece we don't see, treat it as a valid empty tile so we don't show
             * a marker revealing where it is if you hit an "attack" action.
             */
            if (pieceAtTile != null && !VisibilityHelper.IsVisibleByTeamConsideringStatusEffects(pieceAtTile, piece.Team))
                isValidEmptyTile = true;

            if (isValidEmptyTile)
            {
                if (MovesPiece)
                {
                    tileHighlight.SetMarkerTypeAtTile(hoverTile, TileMarkers.MarkerType.Move, false,
                        CurrentMoveTo, ShowMoveOriginMarker, CurrentPiecePosition);
                }
                else
                {
                    var markerType = TileMarkers.MarkerType.Interact;

                    // we don't use MarkerTypeFromAction here because this is the only case
                    // we want to mark an empty tile with something else than a move marker

                    tileHighlight.SetMarkerTypeAtTile(hoverTile, markerType, false,
                        CurrentMoveTo, ShowMoveOriginMarker, CurrentPiecePosition);
                }
            }
            else if (movesInRange.IsAction(in hoverTile))
            {
                var actionType = movesInRange.GetAction(hoverTile).actionType;

                var markerType = MarkerTypeFromActionType(actionType);
                tileHighlight.SetMarkerTypeAtTile(hoverTile, markerType, true,
                    CurrentMoveTo, ShowMoveOriginMarker, CurrentPiecePosition);
            }
        }

        /// <summary>
        /// Attack, Interact and Revive map to their own markers; any other action type gives
        /// NoMarker.
        /// </summary>
        private TileMarkers.MarkerType MarkerTypeFromActionType(ActionType action)
        {
            if (action == ActionType.Attack)
                return TileMarkers.MarkerType.Attack;

            if (action == ActionType.Interact)
                return TileMarkers.MarkerType.Interact;
            
            else if (action == ActionType.Revive)
                return TileMarkers.MarkerType.Revive;
            // No other marker types exists yets

            return TileMarkers.MarkerType.NoMarker;
        }

        /*
         * The hoverTile is the actual raw hover tile from the mouse.
         * The CurrentMoveTo is the tile we're currently moving from,
         * and can only be adjacent to a previous action tile.
         *
         * When we're outside the action area, we want to move towards
         * the mouse, but not beyond the outer edge of the action ring.
         */
        private IntPoint2D SolveValidMoveTileFromHover(
            IntPoint2D hoverTile,
            bool isValidEmptyTile)
        {
            // A tile holding a piece hidden from the team resolves through
            // FindAdjacentMoveClosestToTile from CurrentMoveTo, even when the ability does not
            // move the caster.
            var pieceAtTile = pieceAndTurnController.FindPieceWithPosition(hoverTile, PieceAndTurnController.SearchPiece.All);
            if (pieceAtTile != null && !VisibilityHelper.IsVisibleByTeamConsideringStatusEffects(pieceAtTile, piece.Team))
            {
                return movesInRange.FindAdjacentMoveClosestToTile(CurrentMoveTo, 
                    hoverTile,
                    CurrentPiecePosition,
                    pieceAndTurnController);
            }

            // we don't move the pieces, since our staying on current position is the action, so we don't need to 
            // recalculate CurrentMoveTo, we can simply return the current position!
            if (!MovesPiece)
                return CurrentPiecePosition;

            // An empty tile is moved onto directly.
            if (isValidEmptyTile)
                return hoverTile;

            // Targeting the piece's own tile keeps it where it stands.
            if (mayTargetSelf && hoverTile.Equals(CurrentPiecePosition))
                return hoverTile;

            // Any other action tile resolves to the in-range move that
            // FindAdjacentMoveClosestToTile picks, searching from CurrentMoveTo. An Invalid result
            // makes ValidateHoverTile reject the tile.
            return movesInRange.FindAdjacentMoveClosestToTile(CurrentMoveTo, 
                hoverTile,
                CurrentPiecePosition,
                pieceAndTurnController);
        }

        /// <summary>
        /// Without an area of effect, only the hovered piece is targeted, skipping the caster and
        /// any interactable that refuses this piece. With an area, targets come from
        /// FetchAllTargetsInAOE. Target tiles get attack highlights only when there is no ability
        /// or the ability targets the opponent team.
        /// </summary>
        private void HighlightTargetedPieces(Piece targetedPiece, MoveSet abilityAreaOfEffect)
        {
            var targetTiles = new List<IntPoint2D>();
            var targetPieces = new List<Piece>();

            if (abilityAreaOfEffect == null)
            {
                if (targetedPiece != null
                    && targetedPiece != piece
                    && !IsInteractableWhichCannotBeInteractedWith(targetedPiece))
                    targetPieces.Add(targetedPiece);
            }
            else
            {
                FetchAllTargetsInAOE(abilityAreaOfEffect, out targetTiles, out targetPieces);
            }

            // if the ability is for some reason not limited to enemies, don't show enemies as "targeted"
            // (ie. glowy bars)
            bool abilityTargetsEnemyTeam = ability == null ||
                                           ability.validEffectTeams.Contains(Ability.TeamMode.OpponentTeam);

            // highlight tiles
            if (targetTiles.Count > 0 & abilityTargetsEnemyTeam)
                tileHighlight.AddAttack(targetTiles.ToArray());

            var targetedPieceFogOfWar = targetedPiece?.GetPieceFogOfWar();
            // A targeted piece that is not stealthed but is hidden by its fog of war gets no piece
            // highlights; tile highlights already added stay.
            if (targetedPiece != null
                && !targetedPiece.HasEffectState(DataKeys.EffectStateType.Stealthed)
                && !targetedPiece.HasEffectState(DataKeys.EffectStateType.PVPStealthed)
                && targetedPieceFogOfWar != null
                && !targetedPieceFogOfWar.IsFullyOrPartiallyVisible)
            {
                return;
            }

            // select pieces
            foreach (var p in targetPieces)
            {
                // Pieces without an IPieceHighlight are skipped, and highlighted ones are recorded
                // for ClearHighlightedPieces.
                var pHighlight = p.GameObject.GetComponent<IPieceHighlight>();
                if (pHighlight == null)
                    continue;

                highlightedPieces.Add(pHighlight);
                pHighlight.ShowHighlight(true);
            }
        }

        /// <summary>
        /// Inside the loop, piece is the loop variable and shadows the field. Each piece the
        /// ability may target for the attacker's team, and that has an AbovePieceInfo child, gets
        /// its healthbar forced on and recorded.
        /// </summary>
        private void ShowRelevantHealthbars(Piece attacker, Ability ability)
        {
            // find all pieces
            var pieces = pieceAndTurnController.Pieces();
            foreach (var piece in pieces)
            {
                if (!ability.IsValidTarget(piece, attacker.Team))
                    continue;

                // show healthbar on all relevant targets
                var aboveInfo = piece.GameObject.GetComponentInChildren<AbovePieceInfo>();
                if (!aboveInfo)
                    continue;

                aboveInfo.IsShowingDueToHeldCard = true;
                healthbarPieces.Add(aboveInfo);
            }
        }

        /// <summary>
        /// True for an interactable piece that reports it cannot be interacted with by the
        /// selecting piece.
        /// </summary>
        private bool IsInteractableWhichCannotBeInteractedWith(Piece targetedPiece)
        {
            return targetedPiece.IsInteractable()
                   && !targetedPiece.GetInteractable().CanInteract(piece);
        }

        /// <summary>
        /// Splits the area of effect into highlight tiles and target pieces. An Attack tile is
        /// highlighted only if it is visible in the fog of war and any piece on it is visible to
        /// the team; its piece, if any, then becomes a target. An Interact tile adds its piece
        /// regardless of visibility, without a tile highlight.
        /// </summary>
        private void FetchAllTargetsInAOE(MoveSet aoe, out List<IntPoint2D> tiles, out List<Piece> pieces)
        {
            List<IntPoint2D> targetTiles = new List<IntPoint2D>();
            List<Piece> targetPieces = new List<Piece>();

            aoe.ForEach((tile, actionType, distance) =>
            {
                var addToTileHighlights = actionType == ActionType.Attack
                                          && boardModel.IsVisibleInFogOfWar(tile, false);

                var addToTilePieces = actionType == ActionType.Interact;

                var pieceAtTile =
                    pieceAndTurnController.FindPieceWithPosition(tile, PieceAndTurnController.SearchPiece.All);

                // If we're trying to attack a piece we don't see, don't show it as a highlight
                if (pieceAtTile != null && !VisibilityHelper.IsVisibleByTeamConsideringStatusEffects(pieceAtTile, piece.Team))
                    addToTileHighlights = false;

                addToTilePieces |= addToTileHighlights;

                if (addToTileHighlights)
                    targetTiles.Add(tile);

                if (addToTilePieces)
                {
                    Piece p = pieceAndTurnController.FindPieceWithPosition(tile, PieceAndTurnController.SearchPiece.All);
                    if (p != null)
                        targetPieces.Add(p);
                }
            });

            tiles = targetTiles;
            pieces = targetPieces;
        }

        public TileMarkers.MarkerType GetTileMarkerTypeAt(IntPoint2D tile)
        {
            return tileHighlight.GetTileMarkerTypeAtTile(tile);
        }

        public bool HasTileMarkerTypeAt(IntPoint2D tile, TileMarkers.MarkerType type)
        {
            return tileHighlight.HasTileMarkerTypeAtTile(tile, type);
        }

        public int NumHighlightedPieces => highlightedPieces?.Count ?? 0;

        /// <summary>
        /// Drives UpdateHoverTile directly, skipping the change and hysteresis tests.
        /// </summary>
        public void DebugUpdateHoverTile(IntPoint2D tile)
        {
            UpdateHoverTile(tile);
        }

        public MoveSet MovesInRange => movesInRange;

        #endregion
    }
}
