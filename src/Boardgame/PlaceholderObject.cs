/*
 * Marks a spot in a scene where a board piece is spawned, holding role flags, the piece to place
 * and a footprint type. Awake checks that configuration and may swap an oil lamp for a random lamp
 * type. GetSpawnTile reads the piece's tile size from the config provider. For 2x2 pieces it
 * shifts the spawner's local position by a corner offset through GetPieceCenterPosition and
 * Get2x2offset, then converts the point to board tile coordinates. SetName rewrites the
 * GameObject's name from whichever flags are set.
 */
using System;
using System.Text;
using Boardgame;
using Boardgame.Data;
using Boardgame.Testing.Impl;
using DataKeys;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace Boardgame {
    [SelectionBase]
    public class PlaceholderObject : MonoBehaviour {
        /// <summary>
        /// The combined_* values choose the corner offset that Get2x2offset applies to 2x2 pieces.
        /// The size_AxB values other than 1x1 and 2x2 count as elongated.
        /// </summary>
        public enum POIType {
            size_1x1,
            size_2x2,
            combined_TR,
            combined_BR,
            combined_TL,
            combined_BL,
            size_1x2,
            size_1x3,
            size_1x4,
            size_1x5,
            size_2x1,
            size_3x1,
            size_4x1,
            size_5x1,
        }

        public enum Size {
            oneByOne,
            twoByTwo,
        }

        public bool isPOI;
        public bool allowEntryPoints = true;
        public bool allowExitPoints = true;
        public bool isExit;
        public bool isEntrance;
        [FormerlySerializedAs("isDesertWizardBossEye")] public bool isDesertWizardBossEyeCenter;
        public bool isDesertWizardBossEyeCorner;
        public bool isTownBossWall;
        public bool isElvenKingThrone;
        public bool isElvenKingHandSmashPosition;
        public bool isElvenKingHandChargePosition;
        /// <summary>
        /// Awake checks this against the defined BoardPieceId members, and an OilLamp value is
        /// replaced there by a random lamp.
        /// </summary>
        public BoardPieceId replaceWithBoardPiece;
        public POIType poiType = POIType.combined_TR;


        /// <summary>
        /// Each offset moves half a unit in x and z from the spawner toward one diagonal corner;
        /// poiType decides which one is used.
        /// </summary>
        private Vector3 topRightOffset = new Vector3(0.5f, 0, 0.5f);
        private Vector3 bottomRightOffset = new Vector3(0.5f, 0, -0.5f);
        private Vector3 topLeftOffset = new Vector3(-0.5f, 0, 0.5f);
        private Vector3 bottomLeftOffset = new Vector3(-0.5f, 0, -0.5f);

        private BoardPieceId[] lamps = new[] {BoardPieceId.OilLamp, BoardPieceId.GasLamp, BoardPieceId.IceLamp,};

        public float rotationY => transform.localRotation.eulerAngles.y;


        public Vector3 localPosition => transform.localPosition;

        /// <summary>
        /// Only size_2x2 rejects 1x1 pieces and only size_1x1 rejects 2x2 pieces, so every other
        /// type allows both.
        /// </summary>
        public bool OneByOneAllowed => poiType != POIType.size_2x2;
        public bool TwoByTwoAllowed => poiType != POIType.size_1x1;

        public bool IsElongated {
            get {
                return poiType == POIType.size_1x2
                       || poiType == POIType.size_1x3
                       || poiType == POIType.size_2x1
                       || poiType == POIType.size_3x1
                       || poiType == POIType.size_1x4
                       || poiType == POIType.size_1x5
                       || poiType == POIType.size_4x1
                       || poiType == POIType.size_5x1;
            }
        }

        private void Awake() {
            // Casting to int lets IsDefined catch serialized numbers that match no BoardPieceId
            // member. The message names the most recently loaded scene.
            if (!Enum.IsDefined(typeof(BoardPieceId), (int)replaceWithBoardPiece)) {
                throw new BrainTestException(
                    $"Invalid placeholderObject {name}, replaceId: {replaceWithBoardPiece}, scene {SceneManager.GetSceneAt(SceneManager.sceneCount - 1).name}");
            }

            // Make sure POIs that allow exits/entry have proper 2x2 type
            if (allowEntryPoints || allowExitPoints) {
                if (!TwoByTwoAllowed) {
                    string parentName = "";
                    // Walks from this transform up to the root, putting each name in front with no
                    // separator. A child "Spawner" under a root "Map" gives "MapSpawner".
                    for (var t = transform; t != null; t = t.parent) {
                        parentName = t.name + parentName;
                    }

                    throw new Exception("POI " + parentName + " incorrectly configured! Allows entry/exit but is only 1x1!");
                }
            }

            if (replaceWithBoardPiece == BoardPieceId.OilLamp) {
                // The int overload of Random.Range excludes its maximum, so the index is 0, 1 or
                // 2. OilLamp is in the pool, so it stays one time in three.
                replaceWithBoardPiece = lamps[Random.Range(0, lamps.Length)];
            }
        }

        public float SnappedRotationY {
            // Rounds to the nearest multiple of 90: 268 gives 270, and 359 gives 360 rather than
            // 0.
            get { return Mathf.Round(transform.localRotation.eulerAngles.y / 90) * 90; }
        }

        public IntPoint2D GetSpawnTile(BoardPieceId forPiece, BoardModel boardModel, IPieceConfigProvider pieceConfigProvider) {
            // The config is always read for GameConfigType.Elven, whatever piece or board is
            // passed.
            var config = pieceConfigProvider.GetPieceConfig(forPiece, GameConfigType.Elven);
            var itemTileSize = config.TileSize;
            Size itemSize = Size.oneByOne;
            if (itemTileSize.Equals(2, 2))
                itemSize = Size.twoByTwo;
            else if (!itemTileSize.Equals(1, 1)) {
                throw new NotImplementedException("Have not implemented spawning of pieces not of itemSize 1x1 or 2x2");
            }

            Vector3 center = GetPieceCenterPosition(itemSize);

            string debugString = " ---->> Spawn piece " + forPiece.ToString() + ", on poiSpawner " + name;
            debugString += "\nspawner Pos: " + debugVec3(transform.localPosition) + " tile:" + boardModel.GetTileCoordinatesAtLocalPos(transform.localPosition).ToString();
            debugString += "\ncentered position: " + debugVec3(center);

            if (itemSize == Size.oneByOne) {
                // A 1x1 piece uses the tile under the spawner itself, because
                // GetPieceCenterPosition returns the unshifted position for it.
                return boardModel.GetTileCoordinatesAtLocalPos(center);
            }

            // The 2x2 centre sits half a unit off the spawner on both axes. Pulling it 0.2 toward
            // negative x and z moves it off that point before the tile lookup, so (3.5, 0, 3.5)
            // becomes (3.3, 0, 3.3).
            center -= new Vector3(0.2f, 0f, 0.2f);
            debugString += "\nmodified pos: " + debugVec3(center) + ", tile: " + boardModel.GetTileCoordinatesAtLocalPos(center).ToString();
            return boardModel.GetTileCoordinatesAtLocalPos(center);
        }

        private string debugVec3(Vector3 v3) {
            return "[" + formatFloat(v3.x) + ", " + formatFloat(v3.y) + ", " + formatFloat(v3.z) + "]";
        }

        private string formatFloat(float f) {
            // Rounds to two decimals: 1.236 becomes 123.6, then 124, then 1.24. ToString uses the
            // current culture.
            return (Mathf.Round(f * 100) / 100).ToString();
        }

        public Vector3 GetPieceCenterPosition(Size itemSize) {
            if (itemSize == Size.oneByOne) {
                return transform.localPosition;
            }

            if (itemSize == Size.twoByTwo) {
                return transform.localPosition + Get2x2offset();
            }

            return transform.localPosition + topRightOffset;
        }

        private Vector3 Get2x2offset() {
            if (poiType == POIType.combined_TR) return topRightOffset;
            if (poiType == POIType.combined_BR) return bottomRightOffset;
            if (poiType == POIType.combined_TL) return topLeftOffset;
            if (poiType == POIType.combined_BL) return bottomLeftOffset;
            // Any type that is not combined, elongated ones included, falls back to the top-right
            // offset.
            return topRightOffset;
        }

        public void SetName() {
            var name = new StringBuilder();

            name.Append("POISpawner");

            void Do(string field, bool value) {
                if (value) {
                    name.Append(" - ");
                    name.Append(field);
                }
            }

            // Labels are added in this fixed order. With only isPOI and isExit set, the result is
            // "POISpawner - POI - exit".
            Do("POI", isPOI);
            Do("allowEntryPoints", allowEntryPoints);
            Do("allowExitPoints", allowExitPoints);
            Do("exit", isExit);
            Do("entrance", isEntrance);
            Do("desertEyeCenter", isDesertWizardBossEyeCenter);
            Do("desertEyeCorner", isDesertWizardBossEyeCorner);
            Do("townBossWall", isTownBossWall);
            Do("elvenKingThrone", isElvenKingThrone);
            Do("elvenKingHandSmashPosition", isElvenKingHandSmashPosition);
            Do("elvenKingHandChargePosition", isElvenKingHandChargePosition);

            var nameStr = name.ToString();
            if (gameObject.name != nameStr) {
                gameObject.name = nameStr;
            }
        }
    }
}
