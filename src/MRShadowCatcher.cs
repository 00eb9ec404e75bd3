/*
 * Bakes a blurred shadow mask and a water shape mask over several frames. BakeShadows moves the
 * Environment objects onto LayerToBake, renders the child camera once with the mask replacement
 * shader, initialises both custom render textures and enables the component. Update then runs one
 * shader pass per frame from the pass tables.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
public class MRShadowCatcher : MonoBehaviour
{
  public CustomRenderTexture BlurredShadowTexture;
  public CustomRenderTexture WaterShapeTexture;
  public Shader MaskShader;
  Camera cam;
  public Material ShadowCatcherMaterial;
  /// <summary>
  /// Starts past the end of both pass tables, so Update does nothing until BakeShadows resets it to
  /// 0.
  /// </summary>
  int BlurStep = 666;
  int[] iterationPasses = new int[] { 0, 0, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 2 };
  int[] iterationPassesWater = new int[] { 0, 1, 0, 1, 0, 1, 0, 1, 1, 1, 1, 1, 1, 2 };
  public int LayerToBake;
  void Awake()
  {
    enabled = false;//disabled, to be enabled when used to even start rendering
    cam = GetComponentInChildren<Camera>(true);
    // Objects are drawn with the subshader of MaskShader whose RenderType tag matches their own.
    cam.SetReplacementShader(MaskShader, "RenderType");
  }
  public void BakeShadows()
  {
    MeshRenderer showPlane = GetComponentInChildren<MeshRenderer>();
    GameObject ShadowHelpPlanes = GameObject.FindGameObjectWithTag("Shadow Plane");
    if (ShadowHelpPlanes != null)
    {
      if (showPlane != null)
      {
        showPlane.enabled = false;
      }
    }
    else
    {
      showPlane.enabled = true;
    }

    //get all gameobjects in open scene belonging to "Environment"
    GameObject Environment = GameObject.Find("Environment");
    if (Environment != null)
    {
      for (int i = 0; i < Environment.transform.childCount; i++)
      {
        Transform child = Environment.transform.GetChild(i);
        child.gameObject.layer = LayerToBake;
        if (child.name == "StaticObjects")
        {
          // GetComponentsInChildren includes StaticObjects itself. Descendants tagged 'VR Only' or
          // on the NoShadowBake or Water layers keep their layer.
          Transform[] transforms = child.GetComponentsInChildren<Transform>();
          foreach (Transform _child in transforms)
          {
            if (_child.gameObject.tag == "VR Only") continue;
            if (_child.gameObject.layer == LayerMask.NameToLayer("NoShadowBake")) continue;
            if (_child.gameObject.layer == LayerMask.NameToLayer("Water")) continue;
            _child.gameObject.layer = LayerToBake;
          }
        }


      }
    }

    Debug.Log("Bake shadows");
    cam.Render();
    BlurredShadowTexture.Initialize();
    WaterShapeTexture.Initialize();
    BlurStep = 0;
    enabled = true;


  }


  public void hideShadows()
  {
  }

  void Update()
  {
    if (BlurStep < iterationPasses.Length)
    {
      BlurredShadowTexture.shaderPass = iterationPasses[BlurStep];
      BlurredShadowTexture.Update();
      BlurStep++;
      // The water table is read with the already incremented BlurStep, so it uses entries 1 to 13
      // and its entry 0 is never applied. The shadow table runs for 22 frames before the component
      // disables itself.
      if (BlurStep < iterationPassesWater.Length)
      {
        WaterShapeTexture.shaderPass = iterationPassesWater[BlurStep];
        WaterShapeTexture.Update();
      }
    }
    else
    {
      enabled = false;
    }
  }
  IEnumerator animateMaterialProperty01(Material mat, string name, float duration)
  {
    float elapsed = 0;
    mat.SetFloat(name, 0);
    while (elapsed < duration)
    {
      yield return null;
      elapsed += Time.deltaTime;
      // The last value set can go slightly past 1, since elapsed is not clamped to duration.
      mat.SetFloat(name, elapsed / duration);
    }
  }
}
