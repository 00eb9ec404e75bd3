/*
 * Colours and lights a piece's base plate through a MaterialPropertyBlock on its MeshRenderer. It
 * picks team colours in PVP, and player-slot, owner or friend/enemy colours in PVE. OnAssembled
 * must run first: it sets the renderer, piece id and block, applies the off-turn look and
 * subscribes to the static OnNewTurn event, which OnDestroy unsubscribes. On each new turn the
 * plate fades between off-turn and on-turn tint and emission through the ToggleTurn coroutine.
 * showingMyTurn makes sure a fade starts only when that state changes.
 */
using System.Collections;
using Boardgame.BoardEntities;
using UnityEngine;

namespace Boardgame.BoardPiece {
public class BasePlateHandler : MonoBehaviour, IBoardPieceComponent    {

        /// <summary>
        /// Multiplying the colour halves all four channels, alpha included. Both tints start from
        /// this value until a colour rule assigns others.
        /// </summary>
        private static readonly Color       EnemyColor        = Color.red * 0.5f;
        private                 Color       tintColorOnTurn   = EnemyColor;
        private                 Color       tintColorOffTurn   = EnemyColor;
        public                  MeshRenderer basePlateMR;
        private                 HeroSkinSwap        heroSkinRef;
        private                 int                 thisPieceId;
        /// <summary>
        /// True while the plate shows the on-turn look; it stops repeat fades when the same state
        /// is reported again.
        /// </summary>
        private                 bool                showingMyTurn;
        private                 MaterialPropertyBlock materaialMaterialPropertyBlock;
        /// <summary>
        /// A fade lasts 0.3 s and moves emission between 0.05 and 0.7 in either direction.
        /// </summary>
        private                 const float         EMISSION_FADE_TIME = 0.3f;
        private                 const float         EMISSION_BASE_VALUE = 0.05f;
        private                 const float         EMISSION_MAX_VALUE = 0.7f;
        /// <summary>
        /// Property ids are computed once and shared by every instance.
        /// </summary>
        private static readonly int                 EMISSIVE_INTENSITY_SHADER_PROPERTY = Shader.PropertyToID("_EmissiveIntensity");
        private static readonly int TINT_COLOR_SHADER_PROPERTY = Shader.PropertyToID("_TintColor");

        private PieceAndTurnController pieceAndTurnController;
        
        

        public void OnAssembled(BoardPieceContext context)
        {
            this.pieceAndTurnController = context.gameContext.pieceAndTurnController;

            this.basePlateMR = context.pieceInternalAssets.basePlateMR;
            this.thisPieceId = context.pieceId;
            this.materaialMaterialPropertyBlock = new MaterialPropertyBlock();
            this.SetBasePlateColor(this.thisPieceId);
            UpdateMaterialValues(tintColorOffTurn, EMISSION_BASE_VALUE);
            PieceAndTurnController.OnNewTurn += this.OnNewTurn;
        }

        /// <summary>
        /// Resets to the off-turn look, then fades back in if this piece currently holds the turn.
        /// </summary>
        public void BaseplateChanged()
        {
            UpdateMaterialValues(tintColorOffTurn, EMISSION_BASE_VALUE);
            if (!this.showingMyTurn)
            {
                return;
            }

            this.StartCoroutine(this.ToggleTurn(this.showingMyTurn));
        }

        /// <summary>
        /// Example: the turn passes from piece 4 to piece 7. Piece 7's handler fades in, piece 4's
        /// handler fades out, and the other handlers start no fade.
        /// </summary>
        private void OnNewTurn(int pieceID)
        {
            bool isMyTurn = pieceID == this.thisPieceId;
            // In PVE the colour is recomputed only for the piece whose turn began, because
            // SetPVEColor ignores other ids.
            this.SetBasePlateColor(pieceID);
            
            if (isMyTurn && !this.showingMyTurn)
            {
                this.StartCoroutine(this.ToggleTurn(true));
                this.showingMyTurn = true;
            }
            else if (!isMyTurn && this.showingMyTurn)
            {
                this.StartCoroutine(this.ToggleTurn(false));
                this.showingMyTurn = false;
            }
        }

        public void UpdateBasePlateColor()
        {
            this.SetBasePlateColor(this.thisPieceId);
            // Always fades to the off-turn look and leaves showingMyTurn unchanged.
            this.StartCoroutine(this.ToggleTurn(false));
        }

        private void SetBasePlateColor(int pieceId)
        {
            if (GameHub.GetGameMode == GameHub.GameMode.PVP)
            {
                SetPVPColor();
            }
            else
            {
                SetPVEColor(pieceId);
            }
        }

        private void SetPVPColor()
        {
            if (pieceAndTurnController.TryGetPiece(thisPieceId, out Piece thispiece))
            {
                // Uses UncharmedBaseTeam rather than a current team; on-turn and off-turn share
                // one colour in PVP.
                var baseTeamColor = TeamData.GetColor(thispiece.UncharmedBaseTeam);
                this.tintColorOnTurn = baseTeamColor;
                this.tintColorOffTurn = baseTeamColor;
            }
        }

        private void SetPVEColor(int pieceId)
        {
            // Rules in order: a player piece uses its slot and piece index; a bot uses its
            // associated owner's slot if that owner is a player; warlock minions only validate
            // their link; other pieces use the friendly colours for team One or red for team Two.
            // The last argument selects the off-turn variant.
            if (pieceId == this.thisPieceId)
            {
                var pieceAndTurnController = this.pieceAndTurnController;
                var piece = pieceAndTurnController.GetPiece(pieceId);
                if (piece.IsPlayer() && pieceAndTurnController.TryGetPlayerSlotFromPieceId(pieceId, out var playerSlot) && pieceAndTurnController.TryGetPlayerPieceIndexFromPieceId(pieceId, out var playerPieceIndex))
                {
                    this.tintColorOnTurn = CommonRegistry.Instance.colorConfigs.GetColorForPlayerSlotBaseplate(playerSlot, playerPieceIndex, false);
                    this.tintColorOffTurn = CommonRegistry.Instance.colorConfigs.GetColorForPlayerSlotBaseplate(playerSlot, playerPieceIndex, true);
                    return;
                }
                if (piece.IsBot() && piece.pieceAI.memory.TryGetAssociatedPiece(pieceAndTurnController, out var owner) && owner.IsPlayer() && pieceAndTurnController.TryGetPlayerSlotFromPieceId(owner.networkID, out playerSlot) && pieceAndTurnController.TryGetPlayerPieceIndexFromPieceId(owner.networkID, out playerPieceIndex))
                {
                    this.tintColorOnTurn = CommonRegistry.Instance.colorConfigs.GetColorForPlayerSlotBaseplate(playerSlot, playerPieceIndex, false);
                    this.tintColorOffTurn = CommonRegistry.Instance.colorConfigs.GetColorForPlayerSlotBaseplate(playerSlot, playerPieceIndex, true);
                    return;
                }

                if (piece.boardPieceId == DataKeys.BoardPieceId.WarlockMinion)
                {
                    // Both checks only log a warning; no tint is assigned in this branch, so the
                    // earlier values stay.
                    if (!piece.pieceAI.memory.HasAssociatedPiece)
                    {
                        Debug.LogWarning("BasePlateHandler: Warlock minion has no associated piece", piece.GameObject);
                        return;
                    }

                    if (!piece.pieceAI.memory.TryGetAssociatedPiece(pieceAndTurnController, out var associatedPiece))
                    {
                        Debug.LogWarning($"BasePlateHandler: Warlock minion associated piece does not exist: {piece.pieceAI.memory.AssociatedPiece}", piece.GameObject);
                        return;
                    }
                }
                else
                {
                    // Boardgame.BoardEntities.Team.Two is always the enemies in our PVE case
                    if (piece.UncharmedBaseTeam == Team.One)
                    {
                        this.tintColorOnTurn = CommonRegistry.Instance.colorConfigs.friendlyPvEColor;
                        this.tintColorOffTurn = CommonRegistry.Instance.colorConfigs.friendlyPvEColorOffTurn;
                    }
                    else if (piece.UncharmedBaseTeam == Team.Two)
                    {
                        this.tintColorOnTurn = EnemyColor;
                        this.tintColorOffTurn = EnemyColor;
                    }
                }
            }
        }


        private void UpdateMaterialValues(Color color, float emissionValue)
        {
            this.materaialMaterialPropertyBlock.SetColor(TINT_COLOR_SHADER_PROPERTY, color);
            this.materaialMaterialPropertyBlock.SetFloat(EMISSIVE_INTENSITY_SHADER_PROPERTY, emissionValue);
            // With no renderer the block still stores the values, but nothing is applied.
            this.basePlateMR?.SetPropertyBlock(this.materaialMaterialPropertyBlock);
        }


        /// <summary>
        /// The lerp factor is clamped to 0–1. Example: after 0.15 s, emission is 0.05 + 0.5 × 0.65
        /// = 0.375. The assignment after the loop lands exactly on the target even if the last
        /// frame overshot.
        /// </summary>
        private IEnumerator ToggleTurn(bool enable)
        {
            if (this.basePlateMR == null)
            {
                yield break;
            }
            float elapsedTime = 0f;
            //This is simply so this function can be reused both for enabling and disabling.
            float emissionFrom = enable ? EMISSION_BASE_VALUE : EMISSION_MAX_VALUE;
            float emissionTo = enable ? EMISSION_MAX_VALUE : EMISSION_BASE_VALUE;
            Color tintFrom = enable ? tintColorOffTurn : tintColorOnTurn;
            Color tintTo = enable ? tintColorOnTurn : tintColorOffTurn;
            while (elapsedTime < EMISSION_FADE_TIME)
            {
                elapsedTime += Time.deltaTime;
                float emissionValue = Mathf.Lerp(emissionFrom, emissionTo, Mathf.Clamp01(elapsedTime / EMISSION_FADE_TIME));
                Color tintColor = Color.Lerp(tintFrom, tintTo, Mathf.Clamp01(elapsedTime / EMISSION_FADE_TIME));

                UpdateMaterialValues(tintColor, emissionValue);

                yield return null;
            }
            UpdateMaterialValues(tintTo, emissionTo);
        }

        private void OnDestroy()
        {
            // The event is static and keeps a reference to this handler until it is removed here.
            PieceAndTurnController.OnNewTurn -= this.OnNewTurn;
            this.StopAllCoroutines();
        }
    }
}
