/*
 * Turns a piece's visual state flags into what players see, for interactables and for the snake
 * boss head. On assembly, InteractableVisualStateHandler finds the tagged animator and consumable
 * object, optionally spawns a point-of-interest arrow, tints team-coloured materials and registers
 * itself with the piece. Sync applies the interacted and discovered flags at once without
 * transitions. OnStateUpdated applies only the flags that changed since lastState, using
 * transitions, and both methods then store the new state. The interacted flag drives the animator
 * triggers and hides the arrow and consumable; the discovered flag moves the arrow to its revealed
 * position or, for a level exit, shows an XP sign.
 */
using Boardgame.BoardEntities;
using Fidelity.Singleton;
using Fidelity.Localization;
using Fidelity.UnityMisc;
using Prototyping;
using UnityEngine;

namespace Boardgame.BoardPiece
{
    /// <summary>
    /// Handles a combination of states previously set by IsSearched and Discovered flags etc.
    /// These are interactables which can be either in Town or in a level.
    /// </summary>
    public class InteractableVisualStateHandler : PieceVisualStateHandler
    {
        /// <summary>
        /// Animator trigger names: the WithAnimation pair plays the transition, and the ShowAs pair
        /// jumps straight to the end state.
        /// </summary>
        public const string openWithAnimaton = "OpenWithAnimation";
        public const string showAsOpened = "ShowAsOpened";
        public const string closeWithAnimation = "CloseWithAnimation";
        public const string showAsClosed = "ShowAsClosed";

        Interactable.Type interactableType;
        Animator interactableAnimator;
        GameObject interactConsumable;
        PieceFogOfWar fogOfWar;
        GameObject poiArrow;
        Vector3 poiArrowRevealedLocalPos;
        public bool DebugPoiArrowVisible
        {
            get { return poiArrow != null && poiArrow.activeInHierarchy; }
        }

        /// <summary>
        /// Starts with no flags set, so the first OnStateUpdated treats every set flag as a change.
        /// </summary>
        PieceVisualState lastState;

        public override void OnAssembled(BoardPieceContext context)
        {
            interactableType = context.interactableType;
            interactableAnimator = context.tags.TryGetComponentOnTaggedGameObject<Animator>(BoardPieceTag.Tags.InteractableAnimator);
            interactConsumable = context.tags.GetTagged(BoardPieceTag.Tags.InteractableConsumable);
            fogOfWar = context.fogOfWar;

            if (context.interactableShowPoiArrow)
            {
                GameObject poiSymbol = context.gameContext.poiSymbol;
                Transform markerTransform = context.characterHeightMarker.transform;
                var pieceConfig = context.pieceConfig;

                // The arrow is placed under the piece with its local coordinates kept.
                poiArrow = Instantiate(poiSymbol, transform, false /* doesn't need world pos stays*/);

                poiArrowRevealedLocalPos = markerTransform.localPosition;

                // The arrow starts at the marker's local x and z but at a fixed height of 2;
                // discovery later moves it to the marker's full local position.
                Vector3 pivotOffsetForSmallerPoi = markerTransform.localPosition;
                pivotOffsetForSmallerPoi.y = 2f;
                // For pieces wider than one tile on either axis, the arrow is offset by the vector
                // (-0.5, 0, -0.5) after that vector is rotated about y.
                if (pieceConfig.TileSize.x > 1 || pieceConfig.TileSize.y > 1)
                {
                    Vector3 smallPoiPosAdjust = new(-0.5f, 0, -0.5f);
                    smallPoiPosAdjust = Quaternion.Euler(0, transform.rotation.y, 0) * smallPoiPosAdjust;
                    pivotOffsetForSmallerPoi += smallPoiPosAdjust;
                }

                poiArrow.transform.localPosition = pivotOffsetForSmallerPoi;
            }

            UpdateTeamColoredMaterials(context);
            context.piece.RegisterPieceVisualStateHandler(this);
        }

        /// <summary>
        /// Team colored materials set the correct color based on team.
        /// </summary>
        private void UpdateTeamColoredMaterials(BoardPieceContext context)
        {
            // Teamless pieces keep their material colours.
            if (context.piece.Team == TeamData.TEAMLESS)
            {
                return;
            }

            Color teamColor = TeamData.GetColor(context.piece.Team);
            var coloredMaterials = context.tags.GetAllTagged(BoardPieceTag.Tags.TeamColoredMaterial);
            for (int i = 0; i < coloredMaterials.Count; i++)
            {
                Renderer coloredRenderer = coloredMaterials[i].GetComponent<Renderer>();
                if (coloredRenderer != null)
                {
                    // Reading material gives the renderer its own instance, so the tint does not
                    // reach other objects sharing the material.
                    Material mat = coloredRenderer.material;
                    mat.SetColor("_TintColor", teamColor);
                    coloredRenderer.material = mat;
                }
            }
        }

        #region Public API

        public override void Sync(PieceVisualState pieceVisualState)
        {
            // Only a set flag is applied here; a cleared interacted flag leaves the current look
            // in place.
            if (pieceVisualState.HasFlag(PieceVisualStateFlag.InteractableInteracted))
            {
                SetInteractedVisibleState(becameInteracted: true, useTransition: false);
            }

            bool discovered = pieceVisualState.HasFlag(PieceVisualStateFlag.InteractableDiscovered);
            SetDiscoveredVisibleState(discovered, false);

            // A discovered interactable is revealed through fog of war even when its tile is not
            // visible.
            if (discovered)
            {
                fogOfWar.OnRevealed();
            }

            lastState = pieceVisualState;
        }

        public override void OnStateUpdated(PieceVisualState pieceVisualState)
        {
            // Only flags that differ from lastState run; any other flags in the state are ignored
            // by this handler.
            if (pieceVisualState.HasFlag(PieceVisualStateFlag.InteractableInteracted) != lastState.HasFlag(PieceVisualStateFlag.InteractableInteracted))
            {
                SetInteractedVisibleState(pieceVisualState.HasFlag(PieceVisualStateFlag.InteractableInteracted));
            }

            if (pieceVisualState.HasFlag(PieceVisualStateFlag.InteractableDiscovered) != lastState.HasFlag(PieceVisualStateFlag.InteractableDiscovered))
            {
                SetDiscoveredVisibleState(pieceVisualState.HasFlag(PieceVisualStateFlag.InteractableDiscovered));
            }

            lastState = pieceVisualState;
        }

        private void SetInteractedVisibleState(bool becameInteracted, bool useTransition = true)
        {
            if (poiArrow != null)
            {
                // The arrow hides once the interactable is interacted with, and returns if the
                // flag is cleared.
                poiArrow.SetActive(!becameInteracted);
            }

            switch (interactableType)
            {
                // Unknown types fall into the no-op group, so for them only the arrow changes.
                default:
                case Interactable.Type.GoldPile:
                case Interactable.Type.LevelExit:
                case Interactable.Type.None:
                case Interactable.Type.LevelEntrance:
                case Interactable.Type.ChestGold:
                case Interactable.Type.Portal:
                    return;
                case Interactable.Type.AltarOfBlessing:
                    // The altar toggles only its consumable and fires no animator trigger.
                    interactConsumable.SetActive(!becameInteracted);
                    return;
                case Interactable.Type.Chest:
                case Interactable.Type.Door:
                case Interactable.Type.PotionStand:
                case Interactable.Type.WaterBottleChest:
                case Interactable.Type.Tombstone:
                case Interactable.Type.TownBreakableWall:
                case Interactable.Type.VortexDustChest:
                    // An interactable hidden by fog of war is revealed before it animates.
                    if (fogOfWar != null && !fogOfWar.IsVisible)
                    {
                        fogOfWar.OnRevealed();
                    }

                    // For example, Sync passes useTransition false, so an interacted chest gets
                    // ShowAsOpened; a change back to not interacted through OnStateUpdated gets
                    // CloseWithAnimation.
                    string trigger = becameInteracted ? (useTransition ? openWithAnimaton : showAsOpened) : (useTransition ? closeWithAnimation : showAsClosed);
                    interactableAnimator.SetTrigger(trigger);
                    if (interactConsumable != null)
                    {
                        interactConsumable.SetActive(!becameInteracted);
                    }
                    break;
            }

        }

        private void SetDiscoveredVisibleState(bool discovered, bool useTransition = true)
        {
            // An undiscovered state does nothing, so the arrow is never moved back to its starting
            // height.
            if (discovered)
            {
                // A level exit that shows XP keeps its arrow off and skips the repositioning.
                if (interactableType == Interactable.Type.LevelExit && TryShowXpOnLevelExit())
                {
                    return;
                }

                if (poiArrow != null)
                {
                    poiArrow.transform.localPosition = poiArrowRevealedLocalPos;
                }
            }
        }

        /// <summary>
        /// Finds the level manager and the XP sign by path, shows the sign only when completing the
        /// level is worth more than 0 XP, and fills in the localized text. It returns false when
        /// the XP is 0, or when any lookup throws, so the usual arrow handling runs instead.
        /// </summary>
        private bool TryShowXpOnLevelExit()
        {
            try
            {
                int expForCurrentLevel = Find.ComponentOnChild<Boardgame.LevelLoading.LevelManager>(this, "/GameLogic").ExpAmountForCompletingCurrentLevel();

                var xpSign = Find.ChildByName(this, "WobbleHolder/XPSign");
                var xpText = Find.ComponentOnChild<TMPro.TextMeshProUGUI>(this, xpSign, "Canvas/Text");

                xpSign.SetActive(expForCurrentLevel > 0);

                if (expForCurrentLevel > 0)
                {
                    string xpKey = "Ui/mainMenu/progression/RankXP";
                    xpText.text = Singleton<Locale>.Instance.Format(xpKey, expForCurrentLevel);

                    if (poiArrow != null)
                    {
                        poiArrow.SetActive(false);
                    }
                    return true;
                }

            }
            catch (System.Exception)
            {
                return false;
            }
            return false;
        }

        #endregion
    }

    public class SnakeBossHeadVisualStateHandler : InteractableVisualStateHandler
    {
        private PersistentAnimatorBools animator;

        public override void OnAssembled(BoardPieceContext context)
        {
            // Reads PersistentAnimatorBools from the AttackAnimator-tagged object; if none is
            // found, state updates are ignored.
            animator = context.tags.TryGetComponentOnTaggedGameObject<PersistentAnimatorBools>(BoardPieceTag.Tags.AttackAnimator);
            if (animator == null)
            {
                Prototyping.RG.LogWarn("Snake boss animator not found. Is there an AttackAnimator tag on the same GameObject as the animator object?");
            }
            // The base OnAssembled is not called, so none of the interactable setup runs for this
            // piece.
            context.piece.RegisterPieceVisualStateHandler(this);
        }

        public override void Sync(PieceVisualState pieceVisualState)
        {
            // Sync and updates behave the same, because the bools are set from the whole state
            // rather than from changes.
            OnStateUpdated(pieceVisualState);
        }

        public override void OnStateUpdated(PieceVisualState pieceVisualState)
        {
            if (animator == null) { return; }
            if (pieceVisualState.HasFlag(PieceVisualStateFlag.SnakeBossRaisedHead))
            {
                animator.SetBool("SpawnHi", true);
                animator.SetBool("SpawnLow", false);
            } else
            {
                animator.SetBool("SpawnHi", false);
                animator.SetBool("SpawnLow", true);
            }

            // Hiding overrides the head position. For example, with both raised and hiding set,
            // SpawnHi and SpawnLow both end up false.
            if (pieceVisualState.HasFlag(PieceVisualStateFlag.SnakeBossHiding))
            {
                animator.SetBool("SpawnHi", false);
                animator.SetBool("SpawnLow", false);
            }
        }
    }
}
