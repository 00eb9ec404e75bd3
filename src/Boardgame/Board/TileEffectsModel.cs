/*
 * Keeps a per-tile record of which effect layers exist and the round each was created, and mirrors
 * each change onto the view so the drawn layers follow the model. Effects enter through the
 * AddTileAttrib overloads, which check spawn rules before the single-tile version writes the state
 * and asks the view to add the layer and show or hide it by fog-of-war visibility. At the end of
 * each round OnEndRound expires old layers and spreads gas to neighbouring tiles, including across
 * linked portals. SerializeTo and DeserializeFrom share one layout, and deserializing compares
 * against the current state so that only changed layers touch the view.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.AI;
using Boardgame.Data;

namespace Boardgame.Board
{
    public class TileEffectsModel : IGameStateSerializable
    {
        private readonly PieceAndTurnController pieceAndTurnController;
        private readonly BoardModel boardModel;
        private ITileEffectsView tileEffectsView;
        /// <summary>
        /// Tiles that were ever given an effect; an entry stays after its layers are removed and
        /// leaves only when deserialization drops it or Clear runs.
        /// </summary>
        public Dictionary<IntPoint2D, TileEffectState> tiles;
        private readonly ITileVisibilityChecker tileVisibilityChecker;

        public TileEffectsModel(PieceAndTurnController pieceAndTurnController, BoardModel boardModel, ITileEffectsView tileEnvironment, ITileVisibilityChecker tileVisibilityChecker)
        {
            this.pieceAndTurnController = pieceAndTurnController;
            this.boardModel = boardModel;
            this.tileEffectsView = tileEnvironment;
            this.tileVisibilityChecker = tileVisibilityChecker;

            this.tiles = new Dictionary<IntPoint2D, TileEffectState>();
        }

        public void Clear()
        {
            // Clears the view and the model together so neither keeps layers the other has
            // forgotten.
            tileEffectsView.Clear();
            tiles.Clear();
        }


        public bool Contains(TileEffect effectType, TileRect tileRect, int currentTurn)
        {
            TileEffectState state;
            var point = tileRect.min;
            // Walks the rectangle row by row, inclusive of max on both axes, and stops at the
            // first tile where the layer is set; untracked tiles count as not having it.
            for (; point.y <= tileRect.max.y; point.y++)
            {
                point.x = tileRect.min.x;
                for (; point.x <= tileRect.max.x; point.x++)
                {
                    if (tiles.TryGetValue(point, out state) && state.IsActive(effectType))
                    {
                        return true;
                    }
                }
            }

           return false;
        }


        public void RemoveExpiredAttribs(int currentTurn)
        {
            // The state is a copy, but TryExpire writes through the shared layers array, so the
            // dictionary entry is updated without being reassigned; the view is told only about
            // layers for which TryExpire returned true.
            foreach (var kvp in tiles)
            {
                var tileState = kvp.Value;
                for (int i = 0; i < 12; i++)
                {
                    var type = (TileEffect)i;
                    if (tileState.TryExpire(type, currentTurn))
                    {
                        tileEffectsView.RemoveLayer(kvp.Key, type);
                    }
                }
            }
        }

        public void OnEndRound(TransientBoardState transientBoardState)
        {
            int currentTurn = pieceAndTurnController.CurrentRound;
            IntPoint2D[] neighbours = new IntPoint2D[8];
            IntPoint2D[] portalNeighbours = null;
            TileEffect gasEffect = TileEffect.Gas;
            // Maps the min corner of each portal to the min corner of its associated portal, so
            // gas reaching one portal's tile also appears around the other.
            Dictionary<IntPoint2D, IntPoint2D> portals = new Dictionary<IntPoint2D, IntPoint2D>();

            foreach (var piece in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.NonTurnQueue))
            {
                if (piece.boardPieceId == DataKeys.BoardPieceId.Portal
                    && piece.pieceAI.memory.TryGetAssociatedPiece(pieceAndTurnController, out Piece otherPortal))
                {
                    portals.Add(piece.gridPos.min, otherPortal.gridPos.min);
                }
            }

            // Expiry runs before spreading, so the spread reads layers as they stand after this
            // round's expiry.
            RemoveExpiredAttribs(currentTurn);

            // New gas is gathered here and applied after the loop: adding tiles to the dictionary
            // while enumerating it would throw, and gathering first keeps the spread to one ring
            // of tiles per round.
            var gas = new Dictionary<IntPoint2D, int>();

            void SpawnGasAt(IntPoint2D tile, int turnCreated)
            {
                if (transientBoardState.CanSpawnTileEffect(tile))
                {
                    // When several sources reach one tile, the newest creation turn wins: sources
                    // from turns 3 and 5 leave 5 to be applied. A missing entry reads as 0.
                    gas.TryGetValue(tile, out int otherTurnCreated);
                    gas[tile] = Math.Max(otherTurnCreated, turnCreated);
                }
            }

            void ExpandTo(IntPoint2D tile, int turnCreated)
            {
                SpawnGasAt(tile, turnCreated);

                // A neighbour that is a portal's min corner also spreads gas onto the linked
                // portal's tile and its eight neighbours; the buffer for those neighbours is
                // allocated only when the first portal is hit.
                if (portals.TryGetValue(tile, out IntPoint2D otherTile))
                {
                    if (portalNeighbours == null)
                    {
                        portalNeighbours = new IntPoint2D[8];
                    }

                    otherTile.GetNeighbouringTiles(portalNeighbours);
                    SpawnGasAt(otherTile, turnCreated);
                    for (int i = 0; i < portalNeighbours.Length; i++)
                    {
                        SpawnGasAt(portalNeighbours[i], turnCreated);
                    }
                }
            }

            foreach (var tileAndState in this.tiles)
            {
                var tile = tileAndState.Key;
                var state = tileAndState.Value;
                
                if (!state.IsActive(gasEffect))
                {
                    continue;
                }
                var turnCreated = state.GetTurnCreated(gasEffect);

                // Gas created this round does not spread until a later round.
                if (turnCreated == currentTurn)
                {
                    continue;
                }

                tile.GetNeighbouringTiles(neighbours);
                for (int i = 0; i < neighbours.Length; i++)
                {
                    // Spread gas keeps its source's creation turn, not the current one, so a
                    // spread tile carries the same age as the tile it came from.
                    ExpandTo(neighbours[i], turnCreated);
                }
            }

            foreach (var g in gas)
            {
                // Goes through the single-tile AddTileAttrib, whose TrySetLayer leaves a tile
                // alone if it already holds gas created on the same or a later turn.
                AddTileAttrib(gasEffect, g.Key, g.Value);
            }
        }


        public void RemoveTileAttribFlood(TileSet tileSet, TileEffect effect, TileRect origin, int maxDistance)
        {
            // Every position the fill reaches within maxDistance of the origin loses the layer,
            // and each one is reported back to the fill as CanMoveThrough.
            tileSet.FloodFill(origin, maxDistance, (from, position, distance) =>
            {
                RemoveTileAttrib(effect, position);
                return TileSet.TileState.CanMoveThrough;
            });
        }

        public Dictionary<IntPoint2D, int> FindInterconnectedTilesInLayer(TileEffect type, TileRect rect, int currentRound)
        {
            // Breadth-first search over one layer: every active tile in rect is a seed at distance
            // 0, and the result maps each reachable active tile to its hop count from the nearest
            // seed. For example, a seed at (0,0) with the layer also on (1,0) and (2,0) gives
            // distances 0, 1 and 2.
            var ret = new Dictionary<IntPoint2D, int>();
            var queue = new List<IntPoint2D>();
            queue.Capacity = 128;

            for (int x = rect.min.x; x <= rect.max.x; x++)
            {
                for (int y = rect.min.y; y <= rect.max.y; y++)
                {
                    var pos = new IntPoint2D(x, y);
                    if (!tiles.ContainsKey(pos))
                    {
                        continue;
                    }
                    if (tiles[pos].IsActive(type))
                    {
                        ret.Add(pos, 0);
                        queue.Add(pos);
                    }
                }
            }

            var arrayMaxSize = 8;
            var neighbours = new IntPoint2D[arrayMaxSize];
            // The list is never shrunk; the index walks it as a queue, and tiles appended during
            // the loop are visited in turn, which gives the breadth-first order.
            for (int i = 0; i < queue.Count; i++)
            {
                var pos = queue[i];
                pos.GetNeighbouringTiles(neighbours);
                var dist = ret[pos] + 1;

                for (int j = 0, arraySize = neighbours.Length; j < arraySize; j++)
                {
                    pos = neighbours[j];
                    // A tile already in the result is skipped, so each tile is queued once and
                    // keeps its first, smallest distance.
                    if (ret.ContainsKey(pos))
                    {
                        continue;
                    }
                    if (!tiles.ContainsKey(pos))
                    {
                        continue;
                    }

                    if (tiles[pos].IsActive(type))
                    {
                        ret.Add(pos, dist);
                        queue.Add(pos);
                    }
                }
            }

            return ret;
        }

        public void AddTileAttrib(TileEffect effect, IntPoint2D tile, int currentTurn)
        {
            bool shouldAddTileEffect = false;
            // An untracked tile gets a fresh state; for a tracked one the returned copy shares its
            // layers array, so TrySetLayer updates the stored entry in place.
            if (!tiles.TryGetValue(tile, out TileEffectState state))
            {
                tiles[tile] = new TileEffectState(effect, currentTurn);
                shouldAddTileEffect = true;
            }
            else if (state.TrySetLayer(effect, currentTurn))
            {
                shouldAddTileEffect = true;
            }

            // The view is told about the layer and shows or hides it only when the model changed;
            // a call with the same or an older turn than the stored one does nothing.
            if (shouldAddTileEffect)
            {
                tileEffectsView.AddLayer(tile, effect);
                UpdateTileEffectVisibility(tile, effect, CanPlayerSee(tile));
            }
        }

        public TileEffectState GetTileEffectState(IntPoint2D tile)
        {
            // An untracked tile yields a default state with no layers array, whose queries answer
            // false or 0.
            return tiles.TryGetValue(tile, out var state) ? state : default(TileEffectState);
        }

        public void ForEachTileEffect(Action<IntPoint2D, TileEffect> pred)
        {
            // Twelve matches the length of the layers array in TileEffectState.
            const int TotalEffectTypes = 12;
            var effectTypes = new TileEffect[TotalEffectTypes];
            for (int i = 0; i < TotalEffectTypes; i++)
            {
                effectTypes[i] = (TileEffect)i;
            }

            foreach (var kvp in tiles)
            {
                for (int i = 0; i < TotalEffectTypes; i++)
                {
                    if (kvp.Value.IsActive(effectTypes[i]))
                    {
                        // Called once for each tile and each active layer on it.
                        pred(kvp.Key, effectTypes[i]);
                    }
                }
            }
        }

        public void UpdateVisibilityForAllTileEffects()
        {
            ForEachTileEffect((tile, tileEffect) =>
            {
                UpdateTileEffectVisibility(tile, tileEffect, CanPlayerSee(tile)); 
            });
        }
        
        public void DebugForceShowAllTileEffects()
        {
            ForEachTileEffect((tile, tileEffect) =>
            {
                // Shows every active layer regardless of fog of war, through the same path as a
                // visible tile, including the WizardBossRevealFOW conversion in ShowTileEffect.
                UpdateTileEffectVisibility(tile, tileEffect, true); 
            });
        }

        public void AddTileAttrib(TileEffect type, TileRect rect, int currentTurn, BoardModel boardModel)
        {
            // Flattens the rectangle row by row into a point array and hands it to the array
            // overload, so all spawn checks happen there.
            IntPoint2D[] points = new IntPoint2D[rect.Size.x * rect.Size.y];
            int index = 0;
            var point = rect.min;
            for (; point.y <= rect.max.y; point.y++)
            {
                point.x = rect.min.x;
                for (; point.x <= rect.max.x; point.x++)
                {
                    points[index++] = point;
                }
            }

            AddTileAttrib(type, points, points.Length, currentTurn, boardModel);
        }

        public void AddTileAttrib(TileEffect type, IntPoint2D[] tiles, int tilesCount, int currentTurn, BoardModel boardModel)
        {
            // A negative or too-large count falls back to the whole array.
            if (tilesCount < 0 || tilesCount > tiles.Length)
            {
                tilesCount = tiles.Length;
            }

            // One board snapshot answers every spawn check in the loop.
            var transientBoardState = TransientBoardState.CreateTransientBoardState(boardModel, pieceAndTurnController, -1);
            for (int i = 0; i < tilesCount; i++)
            {
                // LimitArena and LimitArenaHint need CanSpawnLimitArenaTileEffect and skip the
                // usual spawn and wizard-boss checks; every other type needs CanSpawnTileEffect
                // and no wizard-boss layer on the tile.
                bool isAllowed = (type != TileEffect.LimitArena && type != TileEffect.LimitArenaHint) ||
                                  transientBoardState.CanSpawnLimitArenaTileEffect(tiles[i]);

                if(isAllowed)
                {
                    if (type == TileEffect.LimitArena || type == TileEffect.LimitArenaHint ||
                        (transientBoardState.CanSpawnTileEffect(tiles[i]) && !ContainsWizardTiles(boardModel, type, new TileRect(tiles[i]))))
                    {
                        this.AddTileAttrib(type, tiles[i], currentTurn);
                    }
                }
            }
        }

        private bool ContainsWizardTiles(BoardModel boardModel, TileEffect type, TileRect tileRect)
        {
            // Wizard-boss effects may share tiles with each other; any other effect is blocked by
            // any of the three wizard-boss layers on the board model.
            if (type.IsWizardBossRelated())
            {
                return false;
            }
            
            return boardModel.ContainsLayer(TileEffect.WizardBossBlank, tileRect) ||
                   boardModel.ContainsLayer(TileEffect.WizardBossReveal, tileRect) ||
                   boardModel.ContainsLayer(TileEffect.WizardBossRevealFOW, tileRect);
        }

        public void RemoveTileAttrib(TileEffect type, IntPoint2D tile)
        {
            // Untracked tiles are ignored; for a tracked one the copy's RemoveLayer clears the
            // slot in the shared array, and the tile stays in the dictionary.
            if (this.tiles.TryGetValue(tile, out TileEffectState tileState))
            {
                this.tileEffectsView.RemoveLayer(tile, type);
                tileState.RemoveLayer(type);
            }
        }

        public void RemoveTileAttrib(TileEffect type, TileRect rect)
        {
            foreach (var p in rect.Points)
            {
                this.RemoveTileAttrib(type, p);
            }
        }

        public void DeserializeFrom(BinaryReader binaryReader)
        {
            // Every known tile starts marked for deletion; those found in the stream are unmarked,
            // and the rest are removed at the end with their layers taken off the view.
            var tilesToDelete = new HashSet<IntPoint2D>();
            foreach (var key in this.tiles.Keys) // mark all known tiles for removal - we will prune them
            {
                tilesToDelete.Add(key);
            }

            //Remove changed or otherwise modified tiles and add them from serialized data instead
            int tilesSerializedCount = binaryReader.ReadInt32();
            // Each tile record is two Int32 coordinates followed by one byte per layer.
            for (int i = 0; i < tilesSerializedCount; i++)
            {
                IntPoint2D serializedTilePos;
                serializedTilePos.x = binaryReader.ReadInt32();
                serializedTilePos.y = binaryReader.ReadInt32();

                // Visibility is checked once per tile and used for all of its layers.
                var canPlayerSeeTile = CanPlayerSee(serializedTilePos);

                tilesToDelete.Remove(serializedTilePos);


                if (tiles.TryGetValue(serializedTilePos, out TileEffectState serializedTileState))
                {


                    // For a known tile, only layers whose byte differs from the stored turn touch
                    // the view: a layer going from 0 is added and then shown or hidden, one going
                    // to 0 is removed, and any other change just refreshes visibility. The byte
                    // count is taken from the stored array length, which has to match the layers
                    // written.
                    for (int effectTypeIndex = 0, arraySize = serializedTileState.layers.Length; effectTypeIndex < arraySize; effectTypeIndex++)
                    {
                        byte layerTurnCreated = binaryReader.ReadByte();
                        if (layerTurnCreated == serializedTileState.layers[effectTypeIndex].turnCreated)
                        {
                            continue;
                        }

                        var effectType = (TileEffect)effectTypeIndex;

                        //Add the already known state of an effect not previously set 
                        if (serializedTileState.layers[effectTypeIndex].turnCreated == 0)
                        {
                            tileEffectsView.AddLayer(serializedTilePos, effectType);
                        }

                        serializedTileState.layers[effectTypeIndex].turnCreated = layerTurnCreated;
                        if (layerTurnCreated == 0)
                        {
                            this.tileEffectsView.RemoveLayer(serializedTilePos, effectType);
                        }
                        else
                        {
                            UpdateTileEffectVisibility(serializedTilePos, effectType, canPlayerSeeTile);
                        }
                    }
                }
                else
                {
                    TileEffectState newState = default(TileEffectState);
                    newState.layers = new TileLayerState[12];
                    // Tracked before its layers are read, as a known tile is: a reveal-under-fog
                    // layer in sight turns into a revealed one through this tile's entry.
                    this.tiles.Add(serializedTilePos, newState);

                    for (int layerIndex = 0, arraySize = newState.layers.Length; layerIndex < arraySize; layerIndex++)
                    {
                        byte layerTurnCreated = binaryReader.ReadByte();
                        if (layerTurnCreated == 0)
                        {
                            continue;
                        }

                        var effectType = (TileEffect)layerIndex;

                        newState.layers[layerIndex].turnCreated = layerTurnCreated;
                        tileEffectsView.AddLayer(serializedTilePos, effectType);
                        UpdateTileEffectVisibility(serializedTilePos, effectType, canPlayerSeeTile);
                    }
                }
            }

      

            if (tilesToDelete.Count > 0)
            {
                foreach (var tileToDelete in tilesToDelete)
                {
                    // Only layers still set are removed from the view before the tile leaves the
                    // model.
                    var serializedTileState = tiles[tileToDelete];
                    for (int i = 0, arraySize = serializedTileState.layers.Length; i < arraySize; i++)
                    {
                        if (serializedTileState.layers[i].turnCreated > 0)
                        {
                            tileEffectsView.RemoveLayer(tileToDelete, (TileEffect)i);
                        }
                    }
                    tiles.Remove(tileToDelete);
                }
            }
        }

        private void ShowTileEffect(IntPoint2D tile, TileEffect type)
        {          
            // A reveal-under-fog layer that comes into sight becomes a plain reveal: the FOW and
            // Blank layers are removed and WizardBossReveal is added with turn 1, the lowest turn
            // IsActive counts, so it is set only where it was absent.
            if (type == TileEffect.WizardBossRevealFOW)
            {
                this.RemoveTileAttrib(TileEffect.WizardBossRevealFOW, tile);
                this.RemoveTileAttrib(TileEffect.WizardBossBlank, tile);
                this.AddTileAttrib(TileEffect.WizardBossReveal, tile, 1);
                RalmaBehaviour.RalmaPoint(boardModel.tileSet, pieceAndTurnController, this);
                return;
            }
            
            tileEffectsView.ShowTile(tile, type);
        }

        private void HideTileEffect(IntPoint2D tile, TileEffect type)
        {
            // These four layers stay shown under fog of war; the view is never asked to hide them
            // here.
            switch (type)
            {
                case TileEffect.WizardBossReveal:
                case TileEffect.WizardBossBlank:
                case TileEffect.LimitArena:
                case TileEffect.LimitArenaHint:
                    return;
            }

            tileEffectsView.HideTile(tile, type);
        }

        private void UpdateTileEffectVisibility(IntPoint2D tile, TileEffect tileEffect, bool canPlayerSeeTile)
        {
            if (canPlayerSeeTile)
            {
                ShowTileEffect(tile, tileEffect); 
            }
            else
            {
                HideTileEffect(tile, tileEffect); 
            }
        }
        
        private bool CanPlayerSee(IntPoint2D tile)
        {
            return tileVisibilityChecker.IsVisibleInFogOfWar(tile.x, tile.y, false);
        }
        
        public void SerializeTo(GameStateBinaryWriter writer)
        {
            // Writes the tile count, then for each tile its x, its y and the creation turn of
            // every layer in array order, matching what DeserializeFrom reads.
            writer.Write(tiles.Count);

            foreach (var tileToSerialize in tiles)
            {
                writer.Write(tileToSerialize.Key.x);
                writer.Write(tileToSerialize.Key.y);

                for (int i = 0, arraySize = tileToSerialize.Value.layers.Length; i < arraySize; i++)
                {
                    var layerData = tileToSerialize.Value.layers[i];

                    // DeserializeFrom reads each of these values with ReadByte.
                    writer.Write(layerData.turnCreated);
                }
            }
        }
    }
}
