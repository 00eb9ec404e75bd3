/*
 * Shows and hides a board piece according to fog of war. OnAssembled collects the piece's
 * colliders and the objects that draw its body, and switches those objects off. It then reveals
 * the piece straight away when the piece's min grid tile is visible or the static debug flag is
 * set, unless the piece has the Invisible effect state. ForceStateUpdate, OnRevealed and OnHidden
 * all route to Show and Hide. These always toggle the colliders, but they change IsVisible, the
 * body objects and the renderers only when visibility actually flips. Hide fades the piece out and
 * then disables its enabled renderers, keeping a list so that Show can turn exactly those back on.
 */
using System;
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Data.GameData;
using UnityEngine;

namespace Boardgame.BoardPiece
{
    public class PieceFogOfWar : MonoBehaviour, IBoardPieceComponent
    {
        public event Action OnRevealedEvent;
        public event Action OnHiddenEvent;
        /// <summary>
        /// Receives whether the player can be seen from the piece's min tile, each time Show makes
        /// the piece visible.
        /// </summary>
        public Action<bool> PieceRevealedTriggerAICallback;
        public bool IsVisible { get; private set; }

        /// <summary>
        /// Static, so it applies to every piece. When true, OnAssembled reveals regardless of fog,
        /// and Hide clears IsVisible but skips the fade, the renderer hiding and OnHiddenEvent.
        /// </summary>
        public static bool debugShowAllPieces = false;
        private bool isAssembled;

        [SerializeField]
        private GameObject[] enabledWhenVisible;

        private List<Collider> pieceColliders;
        /// <summary>
        /// Holds the renderers switched off by Hide's fade callback; ShowRenderersInChildren
        /// re-enables them and empties the list.
        /// </summary>
        private List<Renderer> previouslyHiddenRenderers = new();
        
        [SerializeField]
        private bool stayRevealed;

        private FowPopFade fowPopFade;
        private Piece piece;
        private BoardModel boardModel;
        private PieceAndTurnController pieceAndTurnController;

        public void OnAssembled(BoardPieceContext context)
        {
            boardModel = context.gameContext.boardModel;
            pieceAndTurnController = context.gameContext.pieceAndTurnController;
            bool isHeroPiece = context.piece.boardPieceId.IsHeroPieceId();
            pieceColliders = PieceColliderUtils.FindPieceCollidersInChildren(gameObject, isHeroPiece);
            piece = context.piece;
            
            // The |= keeps a true value set in the inspector, while every Interactable piece is
            // forced on.
            stayRevealed |= context.pieceConfig.HasPieceType(DataKeys.PieceType.Interactable);

            // Replaces any inspector array; midTransform's object is included only when the
            // piece's assets provide one.
            if (context.pieceInternalAssets.midTransform != null)
            {
                enabledWhenVisible = new GameObject[]
                {
                    context.wobbleHolder,
                    context.characterHeightMarker,
                    context.pieceInternalAssets.midTransform.gameObject
                };
            }
            else
            {
                enabledWhenVisible = new GameObject[]
                {
                    context.wobbleHolder,
                    context.characterHeightMarker
                };
            }


            // The body starts hidden, and Show turns these objects on when the piece first becomes
            // visible.
            foreach (GameObject visible in enabledWhenVisible)
            {
                visible.SetActive(false);
            }

            fowPopFade = new FowPopFade(transform);

            isAssembled = true;
            if (debugShowAllPieces || context.gameContext.boardModel.IsVisibleInFogOfWar(piece.gridPos.min))
            {
                // Invisible pieces stay hidden even on visible tiles; no OnHidden call is needed
                // because IsVisible already starts false.
                if (!piece.HasEffectState(DataKeys.EffectStateType.Invisible))
                {
                    OnRevealed();
                }
            }
        }

        /// <summary>
        /// Works out visibility again from the board. Unlike OnAssembled, it ignores
        /// debugShowAllPieces and calls OnHidden whenever the tile is hidden or the piece is
        /// Invisible. A non-null newPiece replaces the stored piece first.
        /// </summary>
        public void ForceStateUpdate(BoardModel boardModel, Piece newPiece = null)
        {
            if (newPiece != null) piece = newPiece;
            
            if (boardModel.IsVisibleInFogOfWar(piece.gridPos.min) &&
                !piece.HasEffectState(DataKeys.EffectStateType.Invisible))
            {
                OnRevealed();
            }
            else
            {
                OnHidden();
            }
        }

        public void OnRevealed()
        {
            Show();
        }

        public void OnHidden()
        {
            Hide();
        }

        private void Show()
        {
            // Colliders come on even when the early return below is taken, for example for an
            // Invisible piece.
            foreach (Collider col in pieceColliders)
            {
                col.enabled = true;
            }

            if (IsVisible || piece.HasEffectState(DataKeys.EffectStateType.Invisible))
            {
                return;
            }

            IsVisible = true;
            foreach (GameObject visible in enabledWhenVisible)
            {
                visible.SetActive(true);
            }
            
            ShowRenderersInChildren();
            
            fowPopFade?.FadeIn(gameObject);

            // Only the piece whose turn it currently is resumes its animation.
            if (pieceAndTurnController.CurrentPiece != null && pieceAndTurnController.CurrentPiece.networkID == piece.networkID)
            {
                piece.SetAnimationIsActive(true);
            }
            OnRevealedEvent?.Invoke();

            // The line-of-sight check happens after OnRevealedEvent handlers have run.
            bool haveLineToPlayer = boardModel.IsPlayerVisibleFromTile(piece.gridPos.min);
            PieceRevealedTriggerAICallback?.Invoke(haveLineToPlayer);
        }

        private void Hide()
        {
            // Colliders go off even for stayRevealed pieces, so those remain drawn while their
            // colliders are disabled.
            foreach (Collider col in pieceColliders)
            {
                col.enabled = false;
            }

            if (!IsVisible || stayRevealed)
            {
                return;
            }

            IsVisible = false;

            if (debugShowAllPieces)
            {
                return;
            }

            // The renderers are disabled in the callback handed to FadeOut. OnHiddenEvent is
            // raised right after the call, not from that callback.
            fowPopFade?.FadeOut(
                gameObject,
                () =>
                {
                    foreach (GameObject visible in enabledWhenVisible)
                    {
                        HideEnabledRenderersInChildren(visible);
                    }
                }
                );
            OnHiddenEvent?.Invoke();
        }

        private void HideEnabledRenderersInChildren(GameObject parent)
        {
            Renderer[] renderers = parent.GetComponentsInChildren<Renderer>(true);

            foreach (Renderer render in renderers)
            {
                // Only enabled renderers are recorded, so renderers that were already off stay off
                // when Show restores the list.
                if (render.material != null && render.enabled)
                {
                    previouslyHiddenRenderers.Add(render);
                    render.enabled = false;
                }
            }
        }
        private void ShowRenderersInChildren()
        {
            foreach (Renderer render in previouslyHiddenRenderers)
            {
                // A destroyed renderer compares equal to null in Unity and is skipped.
                if (render != null) render.enabled = true;
            }

            previouslyHiddenRenderers.Clear();
        }

        /// <summary>
        /// Uses the fade helper's answer, which can count a piece that is partway through a fade.
        /// It falls back to IsVisible only while fowPopFade is null, before OnAssembled has run.
        /// </summary>
        public bool IsFullyOrPartiallyVisible => fowPopFade?.IsFullyOrPartiallyVisible ?? IsVisible;

        /// <summary>
        /// Nothing in this class resets the flag, so later Hide calls keep the piece drawn.
        /// </summary>
        public void StayRevealed()
        {
            stayRevealed = true;
        }
    }
}
