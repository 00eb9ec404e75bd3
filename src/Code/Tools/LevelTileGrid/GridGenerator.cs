/*
 * Holds, in edit mode, a level config, a tile-info prefab and a tile grid that is left out of
 * serialization.
 */
namespace Code.Tools.LevelTileGrid
{
    using UnityEngine;
    using TMPro;
    using Utils;
    using System;
    using Boardgame;
    using LevelGridTile;
    using Boardgame.Data;

    [ExecuteInEditMode]
    public class GridGenerator : MonoBehaviour
    {
        public LevelConfig config;
        public GameObject tileInfoPrefab;
        [NonSerialized]
        public Boardgame.Data.Tile[,] tiles;
    }
}
