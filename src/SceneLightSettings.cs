/*
 * ScriptableObject asset with two sets of ambient sky, equator and ground colours, one default and
 * one for MR, all white unless edited. It can be created from the Assets menu.
 */
using UnityEngine;


[CreateAssetMenu(fileName = "Data", menuName = "ScriptableObjects/SceneLightSettings", order = 1)]
public class SceneLightSettings : ScriptableObject
{

    void setup()
    {

    }
    /// <summary>
    /// ColorUsage(false, true) hides the alpha channel and opens the HDR colour picker.
    /// </summary>
    [Header("Default")]
    [ColorUsageAttribute(false, true)]
    public Color default_sky_color = Color.white;

    [ColorUsageAttribute(false, true)]
    public Color default_equator_color = Color.white;

    [ColorUsageAttribute(false, true)]
    public Color default_ground_color = Color.white;
    [Header("MR")]
    [ColorUsageAttribute(false, true)]
    public Color mr_sky_color = Color.white;

    [ColorUsageAttribute(false, true)]
    public Color mr_equator_color = Color.white;

    [ColorUsageAttribute(false, true)]
    public Color mr_ground_color = Color.white;

}
