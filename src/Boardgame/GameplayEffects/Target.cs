/*
 * Wraps a possibly null Piece together with its config, internal assets and game object, all read
 * once in the constructor. Every member except ToString checks for a null piece and then does
 * nothing, returns false or returns IntPoint2D.Invalid.
 */
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.Data;
using UnityEngine;

namespace Boardgame.GameplayEffects
{
    public struct Target
    {
        public PieceConfigData pieceConfig;
        public PieceInternalAssets pieceAssets;
        public Piece piece;
        public GameObject gameObject;
        
        public Target(Piece piece)
        {
            this.piece = piece;
            // With a null piece, the three cached fields stay null.
            pieceConfig = piece?.GetPieceConfig();
            pieceAssets = piece?.GetPieceInternalAssets();
            gameObject = piece?.GameObject;
        }

        /// <summary>
        /// The position is the min corner of the piece's grid area.
        /// </summary>
        public IntPoint2D piecePosition => piece?.gridPos.min ?? IntPoint2D.Invalid;

        internal static Target[] CreateArray(Piece[] pieces)
        {
            // Builds one Target per piece, in the same order; null entries give empty Targets.
            var targets = new Target[pieces.Length];

            for (int i = 0, l = pieces.Length; i < l; i++)
            {
                targets[i] = new Target(pieces[i]);
            }

            return targets;
        }

        public void EnableEffectState(DataKeys.EffectStateType effect)
        {
            if (piece != null)
            {
                Prototyping.RG.Log($"EnableEffectState: {effect.ToString()} on piece {piece?.ToString()}");
                piece.EnableEffectState(effect);
            }
        }

        public bool HasEffectState(DataKeys.EffectStateType effect)
        {
            return piece != null && piece.HasEffectState(effect);
        }

        public void EnableEffectStates(IEnumerable<DataKeys.EffectStateType> effects)
        {
            // Each effect goes through EnableEffectState, so each one is null-checked and logged
            // on its own. DisableEffectStates instead hands the whole set to the piece in one
            // call.
            foreach (var effect in effects)
            {
                EnableEffectState(effect);
            }
        }
        
        public void DisableEffectState(DataKeys.EffectStateType effect)
        {
            if (piece != null)
            {
                piece.DisableEffectState(effect);
            }
        }

        public void DisableEffectStates(IEnumerable<DataKeys.EffectStateType> effects)
        {
            if (piece != null)
            {
                piece.DisableEffectStates(effects);
            }
        }

        public bool HasPieceType(DataKeys.PieceType type)
        {
            return piece != null && piece.HasPieceType(type);
        }

        public override string ToString()
        {
            return piece.ToString();
        }
    }
}
