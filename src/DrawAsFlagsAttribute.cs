using UnityEngine;

/// <summary>
/// Apply to an enum field in a component to get the following special behavior:
/// Multiple entries in the enum can be selected at the same time.
/// </summary>
public class DrawAsFlagsAttribute : PropertyAttribute
{
}
