/*
 * Keeps two lightmap sets for a scene and swaps between them. One is the lightmaps found at Start.
 * The other is a copy whose last entry is replaced by a LightmapData holding only MR_lightmap as
 * its colour map. Nothing is built or switched when MR_lightmap is unset.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
public class LightmapBaker : MonoBehaviour
{
  [Header("MR lightmap will be filled in after baking automatically. Right click on component and chose bake.")]
  public Texture2D MR_lightmap;
  public SceneLightSettings EnviromentLightSettings;
  LightmapData[] DefaultLightmapData;
  LightmapData[] MRLightmapData;

  void Start()
  {
    load_lightmap();
  }

  public void switch_lightmap(int index)
  {
    if (MR_lightmap != null)
    {
      // Index 1 selects the original lightmaps; any other value selects the MR set.
      LightmapSettings.lightmaps = index == 1 ? DefaultLightmapData : MRLightmapData;
    }
    else
    {
      Debug.Log("LightmapBaker exist but no extra lightmap");
    }
  }
  void load_lightmap()
  {
    if (MR_lightmap != null)
    {
      Debug.Log("Set new lightmap data");
      DefaultLightmapData = LightmapSettings.lightmaps;
      var temp_lightmapData = LightmapSettings.lightmaps;
      var combinedLightmaps = new LightmapData[temp_lightmapData.Length];

      for (int i = 0; i < temp_lightmapData.Length; ++i)
      {
        combinedLightmaps[i] = temp_lightmapData[i];
      }

      LightmapData combinedLightmapData = new LightmapData();
      combinedLightmapData.lightmapColor = MR_lightmap;
      // Needs at least one baked lightmap in the scene; otherwise this index is -1 and throws.
      combinedLightmaps[combinedLightmaps.Length - 1] = combinedLightmapData;

      MRLightmapData = combinedLightmaps;


    }
    else
    {
      Debug.Log("No MR lightmap");
    }
  }

}
