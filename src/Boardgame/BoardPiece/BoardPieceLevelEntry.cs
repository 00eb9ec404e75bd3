/*
 * Gathers the EntryPointTile markers under a level object into a LevelEntries list of player spawn
 * points. It writes each marker's height offset and blocker flag into the BoardModel, then
 * destroys the marker. Setup runs once, and later calls return the cached entries. Callers pick a
 * spawn with SetCurrentPlayerSlot and then read Position, Tile, RotationY and YOffset for that
 * entry.
 */
using System.Collections.Generic;
using Boardgame.Data;
using UnityEngine;

namespace Boardgame.BoardPiece {
public class BoardPieceLevelEntry : MonoBehaviour {
        private LevelEntries levelEntries;

        public void SetupLevelEntriesAndUpdateBoardModel(BoardModel boardModel)
        {
            if (this.levelEntries != null)
            {
                return; //Already setup
            }

            this.levelEntries = new LevelEntries(boardModel);
            EntryPointTile[] entryPoints = this.GetComponentsInChildren<EntryPointTile>();
            for (int i = 0; i < entryPoints.Length; i++)
            {
                var entryPoint = entryPoints[i];

                // Only spawn markers become entries, but every marker adjusts its tile below.
                if (entryPoint.IsPlayerSpawnPoint()) {
                    this.levelEntries.AddEntry(entryPoint.GetPos(), entryPoint.GetRotationY(), entryPoint.GetAssignedPlayerSlot(), entryPoint.GetYOffset());
                }
                
                var tileCoordinates = boardModel.GetTileCoordinatesAtLocalPos(entryPoint.GetPos());
                var tileHeight      = boardModel.GetLocalPosForTile(tileCoordinates).y;
                // Adds the offset to the tile's current height: height 0.2 with offset 0.1 gives
                // 0.3, so a second setup pass would add it again.
                boardModel.UpdateTileHeight(tileCoordinates, tileHeight + entryPoints[i].GetYOffset());

                if (entryPoint.IsBlocker()) {
                    // Blocker markers clear the BlocksWalking flag on their tile.
                    boardModel.UnsetTileFlag(tileCoordinates, TileFlags.BlocksWalking);
                }

                // Markers are setup data only and are removed once read.
                Destroy(entryPoints[i].gameObject);
            }
        }

        public LevelEntries GetLevelEntriesAndUpdateBoardModel(BoardModel boardModel) {
            if (this.levelEntries == null) {
                this.SetupLevelEntriesAndUpdateBoardModel(boardModel);
            }

            return this.levelEntries;
        }

        public class LevelEntries {

            private int                                     currentIndex;
            private List<LevelEntryInternal>                list = new List<LevelEntryInternal>(4);
            private BoardModel                              boardModel;

            public LevelEntries(BoardModel boardModel) {
                this.boardModel = boardModel;
            }

            public void AddEntry(Vector3 pos, float rotationY, int playerSlot, float yOffset) {
                var gridPos = this.boardModel.GetTileCoordinatesAtLocalPos(pos);
                this.list.Add(new LevelEntryInternal {
                    worldPos = pos,
                    gridPos = gridPos,
                    rotY = rotationY,
                    playerSlot = playerSlot,
                    yOffset = yOffset
                });
            }

            /// <summary>
            /// Selects the first entry for that slot; with no match it falls back to entry 0. If no
            /// spawns were added, the properties throw when read.
            /// </summary>
            public LevelEntries SetCurrentPlayerSlot(int currSlot)
            {
                for (int i = 0; i < this.list.Count; i++)
                {
                    if (this.list[i].playerSlot == currSlot)
                    {
                        this.currentIndex = i;
                        return this;
                    }
                }
                this.currentIndex = 0;
                return this;
            }

            public Vector3 Position => this.list[this.currentIndex].worldPos;
            public IntPoint2D Tile => this.list[this.currentIndex].gridPos;
            public float RotationY => this.list[this.currentIndex].rotY;
            public float YOffset => this.list[this.currentIndex].yOffset;

            private struct LevelEntryInternal {
                public Vector3 worldPos;
                public IntPoint2D gridPos;
                public float rotY;
                public int playerSlot;
                public float yOffset;
            }


        }
    }
}
