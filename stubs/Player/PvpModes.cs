// Engine run-time part (the PVP build's scenes): the team select floor's scene objects beyond a level's (its team spawn points).
using Boardgame.BoardEntities;
using Boardgame.Data;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Player.Build;

namespace Player
{
    public static class PvpModes
    {
        /// <summary>After Pvp.RegisterScenes: the team select floor with its spawn points.</summary>
        public static void RegisterScenes() =>
            SceneManager.RegisterBuildScene("Assets/RG/PVP/Scenes/TeamSelectFloor.unity", TeamSelectFloor);

        /// <summary>
        /// The team select floor: a level scene (Level.LevelScene) whose LevelAssets hold, per team, a TeamSpawnPoint (where
        /// a hero picked on it stands, BoardGameActionSelectHero in PVP) and a PVPUnitSpawner (the team's starting tiles).
        /// Made-up places: team one on the grid's first column, team two on its last.
        /// </summary>
        public static void TeamSelectFloor(Scene scene)
        {
            Level.LevelScene(scene);
            var grid = GameData.Find("LevelGrid_" + scene.name) as LevelGrid;
            var assets = GameObject.Find("LevelAssets");
            if (grid?.tilesArray == null || assets == null) return;
            foreach (var (team, x) in new[] { (Team.One, 0), (Team.Two, grid.sizeX - 1) })
            {
                var tile = System.Array.Find(grid.tilesArray, t => t.gridPos.x == x && t.gridPos.y == 0);
                if (tile == null) continue;
                var point = Obj("TeamSpawnPoint" + team, assets);
                point.transform.localPosition = tile.localPos;
                Set(Add(point, "TeamSpawnPoint"), "team", team);
                var spawner = Add(point, "PVPUnitSpawner");
                Set(spawner, "team", team);
                Set(spawner, "height", grid.sizeY);
            }
        }
    }
}
