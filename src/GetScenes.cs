using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

/// <summary>
/// Looks up the scenes of the build that lie in a folder (or below it).
/// </summary>
public static class GetScenes
{
    /// <summary>
    /// Returns the scene names (file names without ".unity") in build order, e.g. "Level1" for
    /// "Assets/RG/Scenes/Levels/Level1.unity" with folder "Assets/RG/Scenes/Levels".
    /// </summary>
    public static string[] InFolder(string folder)
    {
        string prefix = folder.TrimEnd('/') + "/";
        List<string> names = new List<string>();
        for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
        {
            string path = SceneUtility.GetScenePathByBuildIndex(i);
            if (path.StartsWith(prefix))
            {
                names.Add(Path.GetFileNameWithoutExtension(path));
            }
        }
        return names.ToArray();
    }
}
