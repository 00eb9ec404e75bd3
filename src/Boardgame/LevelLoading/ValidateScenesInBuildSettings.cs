using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Boardgame
{
    /// <summary>
    /// Debug check: every enabled level of a level sequence configuration must name a scene that is in
    /// the build settings, or loading it later fails.
    /// </summary>
    public static class ValidateScenesInBuildSettings
    {
        /// <summary>
        /// Logs an error for every missing scene and returns how many were missing.
        /// </summary>
        public static int ValidateAllLevels(LevelSequenceConfiguration levelSequenceConfiguration)
        {
            var scenesInBuild = new HashSet<string>();
            for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
            {
                scenesInBuild.Add(Path.GetFileNameWithoutExtension(SceneUtility.GetScenePathByBuildIndex(i)));
            }

            int missing = 0;
            foreach (LevelDefinition level in levelSequenceConfiguration.levelDefinitionsList)
            {
                if (level.isEnabled && !scenesInBuild.Contains(level.sceneName))
                {
                    missing++;
                    Debug.LogError($"Level scene \"{level.sceneName}\" is not in the build settings.");
                }
            }
            return missing;
        }
    }
}
