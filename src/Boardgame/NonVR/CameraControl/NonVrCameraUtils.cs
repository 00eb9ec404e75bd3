/*
 * Math and lookup helpers for the non-VR camera, built from a GameContext whose camera settings
 * are read once in the constructor. They cover yaw angles between tiles or positions, angle
 * wrapping and shortest-direction targets, and pitch from zoom distance. They also measure
 * screen-space distances against the focus limits, find tagged children of a piece, scale
 * animation time against reference amounts, and query the current turn's piece and level state.
 */
namespace Boardgame.NonVR.CameraControl
{
    using System;
    using Boardgame;
    using Boardgame.BoardEntities;
    using Boardgame.BoardPiece;
    using Boardgame.Data;
    using Fidelity.UnityMisc;
    using Prototyping;
    using UnityEngine;

    public class NonVrCameraUtils
    {
        public GameContext gameContext;
        public Camera camera;
        public Transform cameraRoot;

        private readonly CameraControlSettings settings;

        /// <summary>
        /// Viewport margin on each side: points outside the 0.2 to 0.8 range in x or y count as out
        /// of view.
        /// </summary>
        private const float offset = 0.2f;
        
        public NonVrCameraUtils(GameContext gameContext, Camera camera)
        {
            this.gameContext     = gameContext;
            this.settings        = gameContext.nonVr.settings.cameraControlSettings;
            this.camera          = camera;
            this.cameraRoot      = camera.transform;
        }

        public float CalculateYawAngle(IntPoint2D fromTile, IntPoint2D toTile)
        {
            var localPosition = gameContext.boardModel.GetLocalPosForTile(fromTile);
            var localPositionTo = gameContext.boardModel.GetLocalPosForTile(toTile);
            
            var dirVector = localPositionTo - localPosition;
            // LookRotation's euler y is the yaw in degrees within 0 to 360. A direction of (1,0,0)
            // gives 90 and (0,0,1) gives 0.
            var rotation = Quaternion.LookRotation(dirVector).eulerAngles;
            
            return rotation.y;
        }

        public float CalculateYawAngle(Vector3 fromPos, IntPoint2D toTile)
        {
            var localPositionTo = gameContext.boardModel.GetLocalPosForTile(toTile);

            return CalculateYawAngle(fromPos, localPositionTo);
        }

        public float CalculateYawAngle(Vector3 fromPos, Vector3 toPos)
        {
            var dirVector = toPos - fromPos;
            var rotation = Quaternion.LookRotation(dirVector).eulerAngles;

            return rotation.y;
        }

        /// <summary>
        /// Offers two targets, angleToChange plus or minus rotateAngle, both wrapped, and picks the
        /// one nearer currentAngle. For example, rotateAngle 90, angleToChange 0 and currentAngle
        /// 80 give 90 (10 away) over 270 (170 away). A tie picks the minus side.
        /// </summary>
        public float RotateClosestToAngle(float rotateAngle, float angleToChange, float currentAngle)
        {
            var moveUp = CleanUpAngle(angleToChange + rotateAngle);
            var moveDown = CleanUpAngle(angleToChange - rotateAngle);

            return Mathf.Abs(Mathf.DeltaAngle(currentAngle, moveUp)) < Mathf.Abs(Mathf.DeltaAngle(currentAngle, moveDown)) ? moveUp : moveDown;
        }
        
        /// <summary>
        /// Maps distance to a normalized value between MinDistance and MaxDistance, optionally
        /// reshaped by the curve, and blends from ClosePitch toward FarPitch. For example, close
        /// 20, far 60, min 2, max 10 and distance 6 give 0.5 and a pitch of 40. The linear branch
        /// is not clamped, so distances outside the range go past either pitch. The result is
        /// rounded to two decimals.
        /// </summary>
        public float GetPitchAngle(float forDistance)
        {
            var pitchDiff = settings.FarPitch - settings.ClosePitch;

            if (settings.pitchAngleRelatedToCurve)
            {
                pitchDiff *= settings.PitchAngleCurve.Evaluate((forDistance - settings.MinDistance) / (settings.MaxDistance - settings.MinDistance));
            }
            else
            {
                pitchDiff *= (forDistance - settings.MinDistance) / (settings.MaxDistance - settings.MinDistance);
            }

            pitchDiff += settings.ClosePitch;
            pitchDiff = (float)Math.Round(pitchDiff, 2);

            return pitchDiff;
        }
        
        public float CleanUpAngle(float angle)
        {
            // C# remainder keeps the sign, so -30 stays -30 here and becomes 330 below; 725
            // becomes 5.
            angle %= 360f;
            
            if (angle < 0)
                angle += 360f;

            return angle;
        }
        
        /// <summary>
        /// Returns a target that a plain numeric tween can reach by the short way. For example,
        /// from 350 to 10 gives a difference of 340, so 360 is added and the result is 370, a
        /// 20-degree turn. Only to is wrapped; a difference of exactly 180 also takes the shifted
        /// branch.
        /// </summary>
        public float FigureOutRotationDirection(float from, float to)
        {
            to = CleanUpAngle(to);

            var diff = Mathf.Abs(from - to);

            if (diff < 180f)
            {
                return to;
            }
            else
            {
                if (to > from)
                    return to = to - 360f;
                else
                    return to = to + 360f;
            }
        }
       
        public bool IsPointOutOffView(Vector3 point, Camera camera)
        {
            var pointOnScreen = camera.WorldToViewportPoint(point);

            if (pointOnScreen.x > 1 - offset || pointOnScreen.y > 1 - offset || pointOnScreen.x < offset || pointOnScreen.y < offset)
                return true;
            else 
                return false;
        }

        public float GetViewportDistance(Vector3 from, Vector3 to, Camera camera)
        {
            var fromVp = camera.WorldToViewportPoint(from);
            var toVp = camera.WorldToViewportPoint(to);

            // Depth is dropped so only the on-screen separation counts, in viewport units where 1
            // is the full width or height.
            fromVp.z = toVp.z = 0;

            return Vector3.Distance(fromVp, toVp);
        }
        
        /// <summary>
        /// Pieces spread wider on screen than the focus maximum mean the camera is too close;
        /// IsCameraToFar checks the opposite limit.
        /// </summary>
        public bool IsCameraToClose(CameraHighlightData highlightData, Camera camera)
        {
            return GetViewportDistance(highlightData.from, highlightData.to, camera) > settings.focusBehavior.maxDistanceBetweenPiecesOnScreen;
        }
        
        public bool IsCameraToFar(CameraHighlightData highlightData, Camera camera)
        {
            return GetViewportDistance(highlightData.from, highlightData.to, camera) < settings.focusBehavior.minDistanceBetweenPiecesOnScreen;
        }

        /// <summary>
        /// A missing tile logs a warning and yields Vector3.zero, so callers can't tell it apart
        /// from a tile placed at the origin.
        /// </summary>
        public Vector3 GetLocalPosition(IntPoint2D tile)
        {
            if (gameContext.boardModel.TileExist(tile))
            {
                return gameContext.boardModel.GetLocalPosForTile(tile);
            }
            else
            {
                RG.LogWarn($"[{GetType().Name}] Tile [{tile.x},{tile.y}] doesn't exists.");
                return Vector3.zero;
            }
        }

        public T TryGetComponentOnTaggedGameObject<T>(BoardPieceTag.Tags tag, GameObject searchParent) where T : Component
        {
            var taggedGameObject = GetTagged(tag, searchParent);

            if (taggedGameObject != null)
            {
                var foundComponent = taggedGameObject.ComponentOrNull<T>();
                    
                if(foundComponent != null)
                {
                    return foundComponent;
                }
            }
            
            return default;
        }
        
        /// <summary>
        /// Searches children including inactive ones and returns the first match in
        /// GetComponentsInChildren order. If the parent has no tags at all, it returns the parent
        /// itself. If tags exist but none match, it returns null.
        /// </summary>
        public GameObject GetTagged(BoardPieceTag.Tags tag, GameObject searchParent)
        {
            var tags = searchParent.GetComponentsInChildren<BoardPieceTag>(true);
            
            if (tags.Length == 0)
                return searchParent;
            
            for (var i = 0; i < tags.Length; i++)
            {
                var currentTag = tags[i];
                if (currentTag.tag == tag)
                    return currentTag.gameObject;
            }
            
            return null;
        }
        
        /// <summary>
        /// The slowest part sets the pace: each amount is divided by its reference value and the
        /// largest ratio is used. For example, a move of 2 against a reference of 1 and 45 degrees
        /// against 90 give max(2, 0.5) = 2.
        /// </summary>
        public float GetTimeMultiplier(float moveDiff, float rotateAngleDiff)
        {
            var moveDiffMax = moveDiff / settings.referenceMoveDiff;
            var rotateAngleDiffMax = rotateAngleDiff / settings.referenceAngleDiff;
            return Mathf.Max(moveDiffMax, rotateAngleDiffMax);
        }

        public float GetTimeMultiplier(float moveDiff, float rotateAngleDiff, float distanceDiff)
        {
            var moveDiffMax = moveDiff / settings.referenceMoveDiff;
            var rotateAngleDiffMax = rotateAngleDiff / settings.referenceAngleDiff;
            var distanceDiffMax = distanceDiff / settings.referenceDistanceDiff;
            
            return Mathf.Max(Mathf.Max(moveDiffMax, rotateAngleDiffMax), distanceDiffMax);
        }

        public float GetTimeMultiplierForDisance(float distanceDiff)
        {
            return distanceDiff / settings.referenceDistanceDiff;
        }

        public bool GetThisTurnPiece(out Piece piece)
        {
            // Any missing link in the chain, or a target without a miniature, reports no piece.
            var cameraTargetBase = gameContext.nonVr?.cameraBehaviour?.TargetsData?.ThisTurnCharacter;
            if (cameraTargetBase != null && cameraTargetBase.miniature != null)
            {
                piece = cameraTargetBase.miniature.MyPiece;
                return true;
            }

            piece = null;
            return false;
        }

        public bool ThisTurnPieceHasActionPoints()
        {
            if (GetThisTurnPiece(out var piece))
            {
                return piece.GetActionPoints() > 0;
            }
            
            return false;
        }

        /// <summary>
        /// True only once the level sequence has started and the current level is an Entrance
        /// level; a missing level manager or sequence gives false.
        /// </summary>
        public bool IsEntranceFloor()
        {
            if (gameContext.levelManager == null || gameContext.levelManager.GetLevelSequence() == null)
            {
                return false;
            }

            return gameContext.levelManager.GetLevelSequence().HasStarted &&
                   gameContext.levelManager.GetCurrentLevelType() == LevelDefinition.LevelType.Entrance;
        }
    }
}
