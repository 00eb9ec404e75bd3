/*
 * Marks a field with the name of another property, a value to compare against (null by default)
 * and whether equality (the default) or inequality is expected; the attribute itself only stores
 * these three values.
 */
using UnityEngine;

namespace RGEditor
{
    [System.AttributeUsage(System.AttributeTargets.Field, Inherited = true)]
    public class ConditionalFieldAttribute : PropertyAttribute
    {
        public string PropertyToCheck;
        public object CompareValue;
        public bool ExpectedEquality;
        public ConditionalFieldAttribute(string propertyToCheck, object compareValue = null, bool expectedEquality = true)
        {
            PropertyToCheck = propertyToCheck;
            CompareValue = compareValue;
            ExpectedEquality = expectedEquality;
        }
    }
}
