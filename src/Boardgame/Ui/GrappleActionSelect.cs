/*
 * Previews a grapple while a tile is hovered. ShowHoverTile asks Grapple what movement the target
 * would cause. If there is a movement, it takes a pooled arrow line, and optionally a target quad,
 * and places them between the two tiles; if there is none, it releases them. Pool handles are
 * PooledGameObject values that are reset to default on release and checked through their
 * gameObject. Move tweens the line from its previous endpoints to the new ones and scales an arrow
 * shader property by the distance relative to the ability's range.
 */
using System;
using System.Linq;
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using Boardgame.BoardEntities.Abilities;
using UnityEngine;
using static Prototyping.RG;
using Fidelity.Singleton;
using Boardgame.PrefabRegistries;
using Boardgame.GameplayEffects;
using static Boardgame.BoardEntities.Stats;

namespace Boardgame.Ui
{
    public class GrappleActionSelect : MonoBehaviour, ICustomAbilityActionSelect
    {
        public GameObject pBarbarianHookArrowPrefab;
        PooledGameObject _pBarbarianHookArrow;
        LineRenderer _pBarbarianHookArrowLine;

        public GameObject hookQuadPrefab;
        PooledGameObject _hookQuad;

        Grapple _grapple;
        Ability _ability;

        /// <summary>
        /// Shader property id cached once so it is not looked up on every tween step.
        /// </summary>
        static readonly int ArrowScale = Shader.PropertyToID("_ArrowScale");

        MaterialPropertyBlock mpb;

        const float LerpTime = 0.1f;

        void Awake()
        {
            _grapple = GetComponent<Grapple>();
            _ability = GetComponent<Ability>();
        }

        bool TryCreateInstances(bool displayTargetSquare)
        {
            bool didCreate = false;

            // A default handle has no gameObject, so the arrow is acquired only when none is
            // currently held.
            if (!_pBarbarianHookArrow.gameObject)
            {
                _pBarbarianHookArrow = GameObjectPool.Instance.AquireGameObject(pBarbarianHookArrowPrefab);
                _pBarbarianHookArrowLine = _pBarbarianHookArrow.gameObject.GetComponent<LineRenderer>();

                didCreate = true;
            }
            // The quad is acquired or released to match the flag, which ShowHoverTile takes from
            // the movement result's third item.
            if (displayTargetSquare)
            {
                if (!_hookQuad.gameObject)
                {
                    _hookQuad = GameObjectPool.Instance.AquireGameObject(hookQuadPrefab);
                    didCreate = true;
                }
            }
            else
            {
                if (_hookQuad.gameObject)
                {
                    GameObjectPool.Instance.ReleaseGameObject(_hookQuad);
                    // Resetting the handle to default marks it empty for the later gameObject
                    // checks.
                    _hookQuad = default;
                }
            }

            return didCreate;
        }

        public void Clear()
        {
            if (_pBarbarianHookArrow.gameObject)
            {
                GameObjectPool.Instance.ReleaseGameObject(_pBarbarianHookArrow);
                _pBarbarianHookArrow = default;

                _pBarbarianHookArrowLine = null;
            }
            if (_hookQuad.gameObject)
            {
                GameObjectPool.Instance.ReleaseGameObject(_hookQuad);
                _hookQuad = default;
            }
        }

        private Vector3[] hookTargetPositions;

        void Move(BoardModel boardModel, Data.IntPoint2D fromTile, Data.IntPoint2D toTile, bool lerp)
        {
            var newFrom = boardModel.GetLocalPosForTile(fromTile);
            var newTo = boardModel.GetLocalPosForTile(toTile);

            // Reads the previous endpoints in world space so the tween starts from where the line
            // is currently drawn.
            var prevFrom = _pBarbarianHookArrowLine.transform.TransformPoint(_pBarbarianHookArrowLine.GetPosition(0));
            var prevTo = _pBarbarianHookArrowLine.transform.TransformPoint(_pBarbarianHookArrowLine.GetPosition(_pBarbarianHookArrowLine.positionCount - 1));

            // Cancels any running tween on the arrow so two tweens do not write to the same line.
            LeanTween.cancel(_pBarbarianHookArrow.gameObject);

            Action<float> updateHook = t =>
            {
                // A tween can still be running after Clear has released the arrow; in that case it
                // does nothing.
                if (!_pBarbarianHookArrow.gameObject) return;

                var from = Vector3.Lerp(prevFrom, newFrom, t);
                var to = Vector3.Lerp(prevTo, newTo, t);

                // The buffer is reused and only reallocated when the line's point count changes.
                if (hookTargetPositions == null || hookTargetPositions.Length != _pBarbarianHookArrowLine.positionCount)
                {
                    hookTargetPositions = new Vector3[_pBarbarianHookArrowLine.positionCount];
                }
                for (int i = 0; i < hookTargetPositions.Length; i++)
                {
                    // Points are spaced evenly between the endpoints; with 5 points, the fractions
                    // are 0, 0.25, 0.5, 0.75 and 1.
                    var targetPos = Vector3.Lerp(from, to, (float)i / (hookTargetPositions.Length - 1));
                    hookTargetPositions[i] = _pBarbarianHookArrowLine.transform.InverseTransformPoint(targetPos);
                }

                _pBarbarianHookArrowLine.SetPositions(hookTargetPositions);
                if (_hookQuad.gameObject)
                {
                    _hookQuad.gameObject.transform.position = to;
                }

                if (mpb == null)
                {
                    mpb = new MaterialPropertyBlock();
                }

                // InverseLerp maps the distance into 0 to 1 across minRange to maxRange, clamped,
                // and that fraction then maps to a scale between 0.25 and 3. A distance halfway
                // through the range gives 1.625.
                mpb.SetFloat(ArrowScale, Mathf.Lerp(0.25f, 3, Mathf.InverseLerp(_ability.minRange, _ability.maxRange, Vector3.Distance(from, to))));
                _pBarbarianHookArrowLine.SetPropertyBlock(mpb);

            };

            if (lerp)
            {
                // Glides from the old endpoints to the new ones over LerpTime with an ease-in
                // cubic curve.
                LeanTween.value(_pBarbarianHookArrow.gameObject, updateHook, 0f, 1, LerpTime).setEaseInCubic();
            }
            else
            {
                updateHook(1f);
            }
        }

        public void ShowHoverTile(
            BoardModel boardModel,
            PieceAndTurnController pieceAndTurnController,
            Team attackerTeam,
            Data.IntPoint2D attacker,
            Data.IntPoint2D targetTile)
        {
            var result = _grapple.GetPieceMovement(boardModel, pieceAndTurnController, attackerTeam, attacker, targetTile);
            if (result != null)
            {
                var added = TryCreateInstances(result.Value.Item3);
                // Just-created instances snap into place, because their previous line positions do
                // not reflect an earlier target.
                Move(boardModel, result.Value.Item1, result.Value.Item2, !added);
            }
            else
            {
                Clear();
            }
        }
    }
}
