// Stand-in for the InspectorToolkit editor attribute package: the attributes keep their settings; no inspector draws them.
using System;
using UnityEngine;

namespace InspectorToolkit
{
    public enum PlayModeVisibility { Always, PlayModeOnly, NotPlaying }

    public enum ButtonMethodDrawOrder { BeforeInspector, AfterInspector, AfterAllOtherFields }

    /// <summary>Shows the field only when another field matches (or, with inverse, does not match) one of the values.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ConditionalFieldAttribute : PropertyAttribute
    {
        public readonly string FieldToCheck;
        public readonly bool Inverse;
        public readonly object[] CompareValues;

        public ConditionalFieldAttribute(string fieldToCheck, bool inverse = false, params object[] compareValues)
        {
            FieldToCheck = fieldToCheck;
            Inverse = inverse;
            CompareValues = compareValues ?? Array.Empty<object>();
        }
    }

    /// <summary>Offers the method as an inspector button.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ButtonMethodAttribute : Attribute
    {
        public readonly PlayModeVisibility Visibility;
        public readonly ButtonMethodDrawOrder DrawOrder;

        public ButtonMethodAttribute(ButtonMethodDrawOrder drawOrder)
            : this(PlayModeVisibility.Always, drawOrder)
        {
        }

        public ButtonMethodAttribute(PlayModeVisibility visibility = PlayModeVisibility.Always,
            ButtonMethodDrawOrder drawOrder = ButtonMethodDrawOrder.AfterInspector)
        {
            Visibility = visibility;
            DrawOrder = drawOrder;
        }
    }

    /// <summary>Shows a non-serialized field or a property in the inspector.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ShowInInspectorAttribute : Attribute
    {
    }

    /// <summary>Lets the inspector fill the reference by searching the object's hierarchy.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class AutoFindAttribute : PropertyAttribute
    {
    }

    /// <summary>Shows the field greyed out: visible in the inspector but not editable there.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ReadOnlyAttribute : PropertyAttribute
    {
    }
}
