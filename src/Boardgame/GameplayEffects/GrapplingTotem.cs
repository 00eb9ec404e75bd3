/*
 * Handles a grappling totem's hit. The totem piece is expected to be on the target tile already.
 * The hit stores the network IDs of the hooked defenders in the totem's AI memory. Pieces in the
 * area that are not among the defenders get a golden notification instead. Every totem piece holds
 * such a memory list, and it is the shared state here: a new hook takes its defenders away from
 * every other totem, and the public static check breaks a hook once a piece and its totem are far
 * apart, clearing both the memory entry and the hook object.
 */
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Fidelity;
using Fidelity.Localization;
using UnityEngine;
using Utils;
using Boardgame.Sequence;

namespace Boardgame.GameplayEffects
{
    public class GrapplingTotem : CustomSpellSequenceHitEffect
    {
        /// <summary>
        /// Chessboard distance between a totem's and a piece's minimum corners at which the chain
        /// breaks; at 8 or more the hook is dropped, at 7 it holds.
        /// </summary>
        private const int BreakDistance = 8;
        private const DataKeys.VFXId BreakVfx = DataKeys.VFXId.PhitEffectM;
        private const string chainBrokenLocalizationKey = "Ui/pieceUi/notification/chainbroken";

        public string tooHeavyToGrappleLocalizationKey = "Ui/pieceUi/notification/reverseGrab";

        public override void OnHit(Ability ability, Target attacker, IntPoint2D targetTile, Target[] defenders,
            Damage damage, PieceAndTurnController pieceAndTurnController,
            OverkillController overkillController, AbilityContext context)
        {
            // The totem is found by the target tile; without it there is no memory to write to, so
            // the hit does nothing beyond logging the error.
            Piece totem = pieceAndTurnController.FindPieceWithPosition(targetTile, PieceAndTurnController.SearchPiece.All);
            if (totem == null) {
                Debug.LogError("GrapplingTotem: Could not find spawned totem at " + targetTile);
                return;
            }

            if (defenders.Length == 0) {
                Debug.LogWarning("GrapplingTotem did not have any targets. Grappling totem will be totally ineffective.");
            }

            // Deal with any pieces that are in range of Grappling Totem's AOE, but are too heavy
            HashSet<Piece> targetsIncludingTooHeavy = GetTargetsIncludingTooHeavy(ability, attacker.piece, targetTile, pieceAndTurnController, context.boardModel);
            // Whatever is in the area but not among the defenders gets the
            // tooHeavyToGrappleLocalizationKey text; e.g. if the area holds A, B and C and the
            // defenders are A and C, only B is notified.
            foreach (var defender in defenders)
            {
                targetsIncludingTooHeavy.Remove(defender.piece);
            }
            foreach (var piece in targetsIncludingTooHeavy)
            {
                Notification.ShowGoldenText(piece, piece.GameObject, Locale.Instance.GetString(tooHeavyToGrappleLocalizationKey));
            }

            // The totem's list is replaced rather than added to, so with no defenders it becomes
            // an empty array.
            var hookedPieceIds = new int[defenders.Length];
            for (var i = 0; i < defenders.Length; i++) {
                hookedPieceIds[i] = defenders[i].piece.networkID;
            }
            Debug.Log($"GrapplingTotem: hooked pieces are {string.Join(", ", defenders)} -> {string.Join(", ", hookedPieceIds)}");
            totem.pieceAI.memory.SetAssociatedPieces(hookedPieceIds);
            // Runs after the totem's own list is written; it skips this totem, so the fresh list
            // is left as is.
            RemoveOtherHooksHookingMyHookedPieces(pieceAndTurnController, totem, defenders);
        }

        private static HashSet<Piece> GetTargetsIncludingTooHeavy(Ability ability, Piece attacker, IntPoint2D targetTile, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            List<DataKeys.PieceType> tooBigForGrapplingTotemAttack = new List<DataKeys.PieceType> {};
            // The area is rebuilt from the ability's shape, targets, range and teams, with an
            // empty list as the third argument, and every piece on a tile of the resulting move
            // set is collected; the HashSet keeps a piece covering several tiles to one entry.
            var aoe = new AreaOfEffect(
                ability.areaOfEffectShape,
                ability.validEffectTargets,
                tooBigForGrapplingTotemAttack,
                ability.areaOfEffectRange,
                ability.validEffectTeams
            );

            MoveSet moveSet = aoe.CreateAreaOfEffect(targetTile, attacker.gridPos, pieceAndTurnController, boardModel, attacker.Team);
            HashSet<Piece> targetList = new HashSet<Piece>();
            moveSet.ForEachAction((IntPoint2D tile, ActionType actionType, int _) =>
            {
                Piece piece = pieceAndTurnController.FindPieceWithPosition(tile, PieceAndTurnController.SearchPiece.All);
                if (piece != null)
                    targetList.Add(piece);
            });

            return targetList;
        }

        /// <summary>
        /// For each other grappling totem, drops from its hooked list any piece this hit has just
        /// hooked and destroys the matching hook object, so a defender stays hooked only by the new
        /// totem. Example: another totem holding A, B and C, with defenders B and D, loses B and
        /// keeps A and C.
        /// </summary>
        private static void RemoveOtherHooksHookingMyHookedPieces(PieceAndTurnController pieceAndTurnController, Piece self, Target[] defenders)
        {
            List<Piece> associatedPieces = new List<Piece>();
            List<Piece> overlappingHookedPieces = new List<Piece>();
            foreach (Piece piece in pieceAndTurnController.Pieces())
            {
                if (piece.boardPieceId != DataKeys.BoardPieceId.GrapplingTotem || piece == self)
                    continue;

                piece.pieceAI.memory.GetExistingAssociatedPieces(pieceAndTurnController, associatedPieces);
                overlappingHookedPieces.Clear();
                foreach (Piece associatedPiece in associatedPieces)
                {
                    bool isOverlapping = false;
                    foreach (var defender in defenders)
                    {
                        if (associatedPiece == defender.piece) {
                            isOverlapping = true;
                        }
                    }

                    if (isOverlapping) {
                        overlappingHookedPieces.Add(associatedPiece);
                    }
                }

                // Totems sharing no piece with the defenders keep their memory untouched.
                if (overlappingHookedPieces.Count == 0)
                    continue;

                foreach (var hookedPiece in overlappingHookedPieces) {
                    GrapplingTotemHook.RemoveHookGameobject(piece, hookedPiece);
                    associatedPieces.Remove(hookedPiece);
                }

                var hookedPieceIds = new int[associatedPieces.Count];
                for (var i = 0; i < associatedPieces.Count; i++) {
                    hookedPieceIds[i] = associatedPieces[i].networkID;
                }
                piece.pieceAI.memory.SetAssociatedPieces(hookedPieceIds);
            }
        }

        /// <summary>
        /// Meant to be called for a piece that has moved. Every grappling totem other than the
        /// piece itself whose minimum corner is at least BreakDistance away (the larger of the x
        /// and y gaps) removes the piece from its hooked list. Only when the piece was really held
        /// is the hook object destroyed, the memory rewritten and the notification and break effect
        /// shown.
        /// </summary>
        public static void TryRemoveHookFromPieceIfTooFar(PieceAndTurnController pieceAndTurnController, Piece piece)
        {
            var pieceAssociatedPieces = new List<Piece>();
            foreach (Piece totem in pieceAndTurnController.Pieces())
            {
                if (totem.boardPieceId != DataKeys.BoardPieceId.GrapplingTotem)
                    continue;
                if (totem == piece)
                    continue;
                if (IntPoint2D.ChessboardDistance(totem.gridPos.min, piece.gridPos.min) < BreakDistance)
                    continue;

                totem.pieceAI.memory.GetExistingAssociatedPieces(pieceAndTurnController, pieceAssociatedPieces);
                bool removed = pieceAssociatedPieces.Remove(piece);

                if (removed)
                {
                    GrapplingTotemHook.RemoveHookGameobject(totem, piece);
                    var idList = new int[pieceAssociatedPieces.Count];
                    for (var i = 0; i < pieceAssociatedPieces.Count; i++)
                    {
                        idList[i] = pieceAssociatedPieces[i].networkID;
                    }
                    totem.pieceAI.memory.SetAssociatedPieces(idList);

                    if (!string.IsNullOrEmpty(chainBrokenLocalizationKey)) {
                        Notification.ShowGoldenText(piece, piece.GameObject, Locale.Instance.GetString(chainBrokenLocalizationKey));
                    }
                    VFXExtensions.Play(BreakVfx, piece.GetPieceInternalAssets().midTransform);
                }
            }
        }
    }
}
