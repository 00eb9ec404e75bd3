/*
 * Asset holding textbox placement defaults and a table of named colors. FormatText turns color
 * tags in onboarding text into Unity rich-text color tags.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObjects/OnboardingConfig")]
public class OnboardingConfig : ScriptableObject
{
    [Serializable]
    public struct ColorMap
    {
        public string name;
        public Color col;
    }
    public float defaultGroundedTextboxYOffset;
    public float defaultInYourFaceDistance = 20f;
    public float defaultFloatingTextboxYOffset = -2f;

    public float groundedTextboxScale = 1.1f;

    public ColorMap[] colorMap;

    public string FormatText(string s)
    {
        // The bare closing tag is replaced first. Named tags look like {#name}, so they don't
        // contain "{#}" and survive this step.
        s = s.Replace("{#}", "</color>");
        for (int i = 0; i < colorMap.Length; i++)
        {
            // For example, a "gold" entry of (1, 0.8, 0) turns "{#gold}Key{#}" into
            // "<color=#FFCC00>Key</color>". Names missing from the table are left as written.
            s = s.Replace("{#" + colorMap[i].name + "}", "<color=#" + ColorUtility.ToHtmlStringRGB(colorMap[i].col) + ">");
        }
        return s;
    }
}
