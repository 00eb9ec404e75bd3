/*
 * Dumps the public instance fields of the first ability prefab in an AbilityList to the Unity
 * console as C# declaration snippets. Start collects the Ability component of every listed
 * GameObject and keeps the first. It passes each field value and its FieldInfo to
 * ObjectInitializationSerializer, which picks a snippet format by runtime type and recurses into
 * collections through GetItems.
 */
using Boardgame.BoardEntities.Abilities;
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public class AbilityConverter : MonoBehaviour
{
    /// <summary>
    /// Builds C# initialization snippets from field values.
    /// </summary>
    public static class ObjectInitializationSerializer
    {
        /// <summary>
        /// Builds the C# snippet for a single field value.
        /// </summary>
        public static string GetCSharpString(object o, FieldInfo field)
        {
            // Type tests run in order and the first match wins. String is kept out of the
            // collection branch because it is itself IEnumerable, and any type that matches
            // nothing yields "--".
            if (o is System.Enum)
                return string.Format("{0} {1} = {2}.{3};\r\n", GetClassName(o), field.Name, GetClassName(o), o);
            else if (o is IEnumerable enumerable && !(o is string))
                return GetClassName(o) + " " + field.Name + " = new " + GetClassName(o) + " \r\n{\r\n" + GetItems(enumerable, field) + "};\r\n";
            else if (o is bool)
                return "bool " + field.Name + " = " + o.ToString().ToLower() + ";\r\n";
            else if (o is string newString)
                return string.Format("string {0} = \"{1}\";\n", field.Name, newString);
            else if (o is int)
                return string.Format("int {0} = {1};\r\n", field.Name, o);
            else if (o is float)
                return string.Format("float {0} = {1}f;\r\n", field.Name, o);
            else if (o is Ability.AbilityHeal)
            {
                var heal = (Ability.AbilityHeal)o;
                string snippet = "\n\nnew AbilityHeal {\n";
                // This branch lists both public and non-public instance fields, and writes each
                // value with its plain ToString rather than recursing.
                FieldInfo[] healFields = typeof(Ability.AbilityHeal).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                foreach (var healField in healFields)
                {
                    snippet += string.Format("{0} = {1}, \r\n", healField.Name, healField.GetValue(heal));
                }
                snippet += "};\n\n";
                return snippet;
            }



            else
                return "--";
        }


        static string GetItems(IEnumerable items, FieldInfo field)
        {
            // Each item is rendered under the parent field's name, then every ';\r\n' is turned
            // into ','. For a List<int> field x holding 1 and 2, each item gives 'int x =
            // 1;\r\n\r\n', which becomes 'int x = 1,\r\n'.
            return items.Cast<object>().Aggregate(string.Empty, (current, item) => current + (GetCSharpString(item, field) + "\r\n").Replace(";\r\n", ","));
        }

        static string GetClassName(object o)
        {
            Type type = o.GetType();

            if (type.IsGenericType)
            {
                string innerType = type.GetGenericArguments().First().Name;
                // Only the first generic argument is used, and only the '`1' arity marker is
                // replaced: List`1 of Ability becomes List<Ability>.
                return type.Name.Replace("`1", "<" + innerType + ">");
            }
            return type.Name;
        }
    }

    public AbilityList abilityList;

    static FieldInfo[] fieldsToCopy;

    static Ability copyFrom;


    void Start()
    {
        IList abilities = new System.Collections.Generic.List<Boardgame.BoardEntities.Abilities.Ability>();

        foreach (GameObject abilityObject in abilityList.abilities)
        {
            abilities.Add(abilityObject.GetComponent<Boardgame.BoardEntities.Abilities.Ability>());
        }
        // Only the first entry is dumped, and an empty list makes this index throw.
        copyFrom = (Ability)abilities[0];
        // Only public instance fields are dumped, so private serialized fields of Ability are left
        // out.
        fieldsToCopy= typeof(Ability).GetFields(BindingFlags.Instance | BindingFlags.Public);

        string text = "";
        foreach (var field in fieldsToCopy)
        {
            var toCopy = field.GetValue(copyFrom);
            text += ObjectInitializationSerializer.GetCSharpString(toCopy, field);
        }

        Debug.Log(text);
    }
}
