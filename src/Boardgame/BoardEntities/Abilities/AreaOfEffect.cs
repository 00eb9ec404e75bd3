/*
 * Builds the MoveSet of tiles an ability's effect covers, for one of five shapes. Tiles holding
 * pieces that pass target filtering become Attack actions, and empty walkable tiles become moves,
 * each tagged with a distance. CreateAreaOfEffect dispatches on the shape. Circle and wedge
 * measure reach with a VisibilityCalculator, while both lines and the magic wall walk Bresenham
 * paths. Filtering combines the team modes, include and exclude piece-type lists, and an optional
 * caller predicate. The single range value acts as radius, wall width or wedge length depending on
 * the shape.
 */
using System;
using System.Collections.Generic;
using Boardgame.Data;
using UnityEngine;

#nullable enable

namespace Boardgame.BoardEntities.Abilities {
    public class AreaOfEffect {
        private Shape shape;
        private int range;
        private int angle;

        /// <summary>
        /// These aliases all read the same range field, so one constructor argument means different
        /// things per shape.
        /// </summary>
        private int CircleRadius { get { return range; } }
        private int MagicWallWidth { get { return range; } }
        private int WedgeLength { get { return range; } }
        private int WedgeAngle { get { return angle; } }

        public List<DataKeys.PieceType> validTargetTypes;
        public List<DataKeys.PieceType> invalidTargetTypes;

        private readonly List<Ability.TeamMode> effectTeams;

        public enum Shape { Circle, LineToEdge, MagicWall, Wedge, LineToTarget, }

        public AreaOfEffect(Shape shape, List<DataKeys.PieceType> validTargetTypes, List<DataKeys.PieceType> invalidTargetTypes, int range, List<Ability.TeamMode> effectTeams, int angle = 0) {
            this.shape = shape;
            this.validTargetTypes = validTargetTypes;
            this.invalidTargetTypes = invalidTargetTypes;
            this.range = range;
            this.angle = angle;
            this.effectTeams = effectTeams;
        }

        public MoveSet CreateAreaOfEffect(IntPoint2D epicentre, TileRect usedFrom, PieceAndTurnController pieceAndTurnController, BoardModel boardModel, Team team, Func<Piece, bool>? pred = null) {
            // Without a predicate, every piece passes the caller's filter and only IsValidTarget
            // decides.
            pred ??= (_) => true;
            switch (shape) {
                case Shape.Circle:
                    return CreateCircle(epicentre, pieceAndTurnController, boardModel, team, pred);
                case Shape.LineToEdge:
                    // Both line shapes start at usedFrom.min, the rect's minimum corner, not its
                    // centre. They differ only in whether the path continues past the target.
                    return CreateLine(epicentre, usedFrom.min, team, true, pieceAndTurnController, boardModel, pred);
                case Shape.LineToTarget:
                    return CreateLine(epicentre, usedFrom.min, team, false, pieceAndTurnController, boardModel, pred);
                case Shape.MagicWall:
                    return CreateMagicWall(epicentre, usedFrom, team, pieceAndTurnController, boardModel, pred);
                case Shape.Wedge:
                    return CreateWedge(epicentre, usedFrom, pieceAndTurnController, boardModel, team, pred);
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        private bool IsValidTarget(Piece defender, Team attackerTeam) {
            return IsValidTarget(validTargetTypes, invalidTargetTypes, effectTeams, defender, attackerTeam);
        }
        public static bool IsValidTarget(List<DataKeys.PieceType> validTargetTypes, List<DataKeys.PieceType>? invalidTargetTypes, List<Ability.TeamMode> effectTeams, Piece defender, Team attackerTeam) {
            // A null include list rejects every piece, so an AreaOfEffect built without valid
            // types never marks actions.
            if (validTargetTypes == null) // no step by default
                return false;

            // Team rules apply only when the attacker has a team; an attacker with Team.None skips
            // straight to the type check. Example: with effectTeams holding only OpponentTeam, an
            // unconfused ally is rejected on the MyTeam line, but a confused ally passes on to the
            // type check. A teamless defender is rejected unless Teamless is listed, whether or
            // not it is confused.
            if (attackerTeam != Team.None) {
                bool defNoTeam = defender.Team == Team.None;
                bool confusedTeam = defender.IsConfused();
                if (!effectTeams.Contains(Ability.TeamMode.Teamless) && defNoTeam) return false;
                if (!effectTeams.Contains(Ability.TeamMode.OpponentTeam) && defender.Team != attackerTeam && !defNoTeam && !confusedTeam) return false;
                if (!effectTeams.Contains(Ability.TeamMode.MyTeam) && defender.Team == attackerTeam && !defNoTeam && !confusedTeam) return false;
            }
            // The piece must carry at least one included type and none of the excluded ones.
            return defender.HasAnyOf(validTargetTypes) && !defender.HasAnyOf(invalidTargetTypes);
        }

        private MoveSet CreateCircle(IntPoint2D epicentre, PieceAndTurnController pieceAndTurnController, BoardModel boardModel, Team attackerTeam, Func<Piece, bool> pred) {
            TileRect epicTileRect = new TileRect(epicentre);
            MoveSet moveSet = new MoveSet(in epicTileRect);

            // calculate visibility of every tile from the epicentre
            VisibilityCalculator visibilityCalculator = new VisibilityCalculator();
            // Visibility is computed from the epicentre itself, limited to the radius, and cannot
            // see uphill.
            visibilityCalculator.SetupAndCalculate(boardModel.tileSet, epicTileRect, pieceAndTurnController.GetVisionBlockingPieces(), CircleRadius, canSeeUphill: false);

            // mark positions of all valid pieces.
            foreach (Piece piece in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, false)) {
                if (!pred(piece)) continue;

                if (!IsValidTarget(piece, attackerTeam)) continue;
                // A piece spanning several tiles is checked tile by tile, so only the tiles within
                // sight and radius are marked.
                foreach (IntPoint2D point in piece.gridPos.Points) {
                    int dist = visibilityCalculator.GetViewDistance(point);
                    // A negative view distance counts as out of sight, and the radius is checked
                    // explicitly as well.
                    if (dist >= 0 && dist <= CircleRadius) {
                        moveSet.AddAction(in point, ActionType.Attack, dist);
                    }
                }
            }

            // mark all visible walkable tiles
            IntPoint2D from = epicentre - new IntPoint2D(CircleRadius, CircleRadius);
            IntPoint2D to = epicentre + new IntPoint2D(CircleRadius, CircleRadius);
            // The scan box is the square of radius tiles around the epicentre, clamped to the
            // board. Example: epicentre (1,5) with radius 3 gives from (-2,2), clamped to (0,2),
            // and to (4,8).
            from.x = Math.Max(0, from.x);
            from.y = Math.Max(0, from.y);
            // The upper bound is clamped to SizeX-1/SizeY-1 as in CreateWedge, so
            // the loop stops at the last tile.
            to.x = Math.Min(boardModel.tileSet.SizeX - 1, to.x);
            to.y = Math.Min(boardModel.tileSet.SizeY - 1, to.y);

            for (IntPoint2D point = from; point.y <= to.y; point.y++) {
                for (point.x = from.x; point.x <= to.x; point.x++) {
                    int dist = visibilityCalculator.GetViewDistance(point);
                    // A tile becomes a move only if it is visible within the radius, walkable and
                    // not already an attack tile.
                    if (dist >= 0 && dist <= CircleRadius && boardModel.IsWalkable(point) && !moveSet.IsAction(in point)) {
                        TileRect pointTileRect = new TileRect(point);
                        moveSet.AddMove(in pointTileRect, dist);
                    }
                }
            }
            return moveSet;
        }

        private MoveSet CreateLine(IntPoint2D to, IntPoint2D from, Team attackerTeam, bool drawToEdge, PieceAndTurnController pieceAndTurnController, BoardModel boardModel, Func<Piece, bool> pred) {
            // The unit direction from the start corner to the target drives the extension past the
            // target when drawing to the edge.
            Vector2 dir = new Vector2(to.x - from.x, to.y - from.y).normalized;
            // The range limit is a square 2*range-1 tiles wide centred on from. Example: range 3
            // and from (5,5) give min (3,3) and size 5, so each axis is limited to 3..7.
            IntPoint2D minRangeBox = new IntPoint2D(from.x - range + 1, from.y - range + 1);
            int rangedBoundsSize = range * 2 - 1;
            TileRect rangedBounds = new TileRect(minRangeBox, new IntPoint2D(rangedBoundsSize, rangedBoundsSize));
            // maxDist is the square's diagonal, range times the square root of 2. Extending that
            // far along the direction leaves the square at any angle. Example: range 3 gives about
            // 4.24, so direction (1,0) ends at from+(5,0).
            float maxDist = Mathf.Sqrt(range * range + range * range);
            IntPoint2D outsideBoundsEnd = from + new IntPoint2D(Mathf.CeilToInt(dir.x * maxDist), Mathf.CeilToInt(dir.y * maxDist));

            TileRect fromPointTileRect = new TileRect(from);
            MoveSet moveSet = new MoveSet(in fromPointTileRect);

            // this is slow, not effecient
            IntPoint2D[] bresenhams;
            if (drawToEdge) {
                IntPoint2D[] path1 = IntPoint2D.Bresenhams(from, to);
                IntPoint2D[] path2 = IntPoint2D.Bresenhams(to, outsideBoundsEnd);
                bresenhams = global::Utils.ArrayMerge.Merge(path1, path2);
            } else {
                bresenhams = IntPoint2D.Bresenhams(from, to);
            }

            VisibilityCalculator visibilityCalculator = new VisibilityCalculator();
            // Visibility here uses a fixed reach of 100 from the start; the real range limit is
            // the rangedBounds check in the loop.
            visibilityCalculator.SetupAndCalculate(boardModel.tileSet, new TileRect(from), pieceAndTurnController.GetVisionBlockingPieces(), 100, canSeeUphill: false);
            // skip first hop since it's the player
            for (int i = 1; i < bresenhams.Length; i++) {
                IntPoint2D point = bresenhams[i];

                // Invisible or unwalkable tiles are skipped, not treated as a stop, so later tiles
                // on the path can still be added. The distance tag is the index along the path.
                if (!visibilityCalculator.IsVisible(point) || !boardModel.IsWalkable(point)) continue; // not line of sight
                if (rangedBounds.DistanceTo(point) > 0) continue; // not in range

                Piece? piece = pieceAndTurnController.FindPieceWithPosition(point, PieceAndTurnController.SearchPiece.All);
                if (piece == null) {
                    // An empty tile on the path becomes a move tagged with its path index.
                    moveSet.AddMove(in point, i);
                    continue;
                }
                
                if (!pred(piece)) continue;
                if (!IsValidTarget(piece, attackerTeam)) continue;
                moveSet.AddAction(in point, ActionType.Attack, i);
            }
            return moveSet;
        }

        private MoveSet CreateMagicWall(IntPoint2D centre, TileRect usedFrom, Team attackerTeam, PieceAndTurnController pieceAndTurnController, BoardModel boardModel, Func<Piece, bool> pred) {
            // Each component is one more than usedFrom's per-axis distance to the wall centre; the
            // vector is then rotated to get the wall's direction.
            IntPoint2D dist = new IntPoint2D(1 + usedFrom.DistanceToX(in centre), 1 + usedFrom.DistanceToY(in centre));
            MoveSet moveSet = new MoveSet(in usedFrom);
            // half (half-1) width of wall
            int halfSizeRounded = (MagicWallWidth - 1) / 2;
            if (dist.x <= 0 && dist.y <= 0) // boot setting 0 0
                return moveSet;
            // given the coordinate get the perpendiculat line of that coordinate going left and right
            IntPoint2D checkOffset = new IntPoint2D(dist.y, -dist.x);
            // Rotating (x,y) to (y,-x) gives a direction perpendicular to the line from the user.
            // When both components are below the half width, the offset is scaled up so the
            // Bresenham path is long enough. Example: width 7 (half 3) and dist (1,2) scale (2,-1)
            // by 2*3 to (12,-6).
            if (dist.x < halfSizeRounded && dist.y < halfSizeRounded)
                checkOffset *= Math.Max(dist.x, dist.y) * halfSizeRounded;


            // The wall grows both ways from the origin. Both paths start at the origin, so the
            // IsValidMoveOrAction check keeps the centre from being added twice.
            IntPoint2D[] points = {-checkOffset, checkOffset};
            IntPoint2D from;
            from = new IntPoint2D();
            IntPoint2D sign = new IntPoint2D(1, 1);

            // points are calculated as if the player were on the top corner, so if the player is not on the top corner they need to be flipped
            if (centre.x < usedFrom.min.x)
                sign.x = -1;
            if (centre.y < usedFrom.min.y)
                sign.y = -1;

            // Each path is walked for at most halfSizeRounded+1 points, origin included, then
            // mirrored by sign and moved onto the centre.
            foreach (IntPoint2D toOffset in points) {
                IntPoint2D[] bresenhams = IntPoint2D.Bresenhams(from, toOffset);
                for (int i = 0; i < bresenhams.Length && i <= halfSizeRounded; i++) {
                    IntPoint2D bresenhamPoint = bresenhams[i];
                    IntPoint2D point = new IntPoint2D(bresenhamPoint.x * sign.x, bresenhamPoint.y * sign.y);
                    point += centre;
                    // The first unwalkable tile ends that side of the wall; unlike the line
                    // shapes, the wall does not continue past it.
                    if (!boardModel.IsWalkable(point))
                        break;
                    if (moveSet.IsValidMoveOrAction( in point)) continue;
                    
                    Piece? piece = pieceAndTurnController.FindPieceWithPosition(point, PieceAndTurnController.SearchPiece.All);
                    if (piece == null) {
                        moveSet.AddMove(in point, i);
                        continue;
                    }
                    
                    if (!pred(piece)) continue;
                        
                    if (!IsValidTarget(piece, attackerTeam)) continue;
                    moveSet.AddAction(in point, ActionType.Attack, i);
                }
            }
            return moveSet;
        }

        private MoveSet CreateWedge(IntPoint2D epicentre, TileRect usedFrom, PieceAndTurnController pieceAndTurnController, BoardModel boardModel, Team attackerTeam, Func<Piece, bool> pred) {
            // The wedge is anchored at the user's rect: visibility and angles are measured from
            // usedFrom, with the epicentre giving only the aim direction.
            MoveSet moveSet = new MoveSet(in usedFrom);

            Vector3 usedFromWorldCenter = usedFrom.GetWorldCenter(boardModel);
            Vector3 direction = (boardModel.GetLocalPosForTile( epicentre) - usedFromWorldCenter);
            // The half angle uses integer division and is clamped to 0..180 before taking the
            // cosine. Example: angle 90 gives 45 and a cosine of about 0.707, so tiles within 45
            // degrees either side qualify. Angle 360 gives -1, which accepts every direction.
            float cos = Mathf.Cos(Math.Min(180, Math.Max(0, WedgeAngle / 2)) * Mathf.PI / 180f);

            VisibilityCalculator visibilityCalculator = new VisibilityCalculator();
            // The wedge length limits only the visibility calculation; distances below are not
            // compared with it again.
            visibilityCalculator.SetupAndCalculate(boardModel.tileSet, usedFrom, pieceAndTurnController.GetVisionBlockingPieces(), WedgeLength, canSeeUphill: false);

            // mark positions of all valid pieces.
            direction.Normalize();
            foreach (Piece piece in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, false)) {
                if (!pred(piece)) continue;

                if (!IsValidTarget(piece, attackerTeam)) continue;
                foreach (IntPoint2D point in piece.gridPos.Points) {
                    int dist = visibilityCalculator.GetViewDistance(point);
                    if (dist < 0)
                        continue;

                    Vector3 toTargetDirection = boardModel.GetLocalPosForTile( point) - usedFromWorldCenter;

                    // A tile is inside the wedge when the cosine between its direction and the aim
                    // is at least the half-angle cosine.
                    if (Vector3.Dot(toTargetDirection.normalized, direction) < cos) continue;
                    moveSet.AddAction(in point, ActionType.Attack, dist);
                }
            }

            // mark all visible walkable tiles
            IntPoint2D from = epicentre - new IntPoint2D(WedgeLength, WedgeLength);
            // The scan box is centred on the epicentre, while sight and angle are measured from
            // usedFrom. Tiles outside this box are never turned into moves, even if visible within
            // the wedge.
            IntPoint2D to = epicentre + new IntPoint2D(WedgeLength, WedgeLength);
            from.x = Math.Max(0, from.x);
            from.y = Math.Max(0, from.y);
            to.x = Math.Min(boardModel.tileSet.SizeX - 1, to.x);
            to.y = Math.Min(boardModel.tileSet.SizeY - 1, to.y);

            for (IntPoint2D point = from; point.y <= to.y; point.y++) {
                for (point.x = from.x; point.x <= to.x; point.x++) {
                    int dist = visibilityCalculator.GetViewDistance(point);
                    if (dist < 0 ||
                        !boardModel.IsWalkable(point) ||
                        moveSet.IsAction( in point))
                        continue;

                    Vector3 toTargetDirection = boardModel.GetLocalPosForTile(point) - usedFromWorldCenter;
                    // The same angle test used for pieces decides which empty walkable tiles
                    // become moves.
                    if (Vector3.Dot(toTargetDirection.normalized, direction) >= cos) {
                        
                        TileRect pointTileRect = new TileRect(point);
                        moveSet.AddMove( in pointTileRect, dist);
                    }
                }
            }
            return moveSet;
        }
    }

    
}
