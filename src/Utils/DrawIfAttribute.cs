using System;
using UnityEngine;

/// <summary>
/// Inspector attribute: the field is drawn only while the named field or property equals comparedValue;
/// otherwise it is hidden or shown read-only, as disablingType says.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
public class DrawIfAttribute : PropertyAttribute
{
    public enum DisablingType
    {
        ReadOnly,
        DontDraw
    }

    public string comparedPropertyName { get; private set; }
    public object comparedValue { get; private set; }
    public DisablingType disablingType { get; private set; }

    public DrawIfAttribute(string comparedPropertyName, object comparedValue, DisablingType disablingType = DisablingType.DontDraw)
    {
        this.comparedPropertyName = comparedPropertyName;
        this.comparedValue = comparedValue;
        this.disablingType = disablingType;
    }
}
