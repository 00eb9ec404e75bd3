/*
 * Writes a plain-text dump of an object's instance fields to a file for debugging. Log builds a
 * header from the local time, user name, version, room and platform, then calls CreateString.
 * CreateString walks the object's fields and formats each one as a name, type and value line.
 * Dictionaries, lists and arrays print one element per line through GetObjectString. A non-null,
 * non-string value whose field name is in membersToExpand is rendered by calling CreateString
 * again one level deeper, so the recursion depth sets the four-space indentation from GetTabs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Fidelity.VersionInfo;
using Photon.Pun;
using AlmeTo;
using UnityEngine;

public class LogAllMembers
{
    static bool IterateOnType(Type t)
    {
        return t.IsClass;
    }

    /// <summary>
    /// Adds four spaces per depth level, so depth 2 gives eight spaces; depth 0 or below gives an
    /// empty string.
    /// </summary>
    static string GetTabs(int depth)
    {
        var tabs = "";

        for (int i = 0; i < 4 * depth; i++)
            tabs += " ";

        return tabs;
    }

    /// <summary>
    /// Exact, case-sensitive linear match of a field name. Both the expand and ignore lists must be
    /// non-null, since Length is read directly.
    /// </summary>
    static bool ArrayContain(string needle, string[] haystack)
    {
        for (int i = 0; i < haystack.Length; i++)
            if (haystack[i] == needle)
                return true;
        return false;
    }

    /// <summary>
    /// A declared string type is quoted, and a null string prints as two quotes because
    /// concatenation treats null as empty. Null prints (null). Listed names recurse one level
    /// deeper and close with the caller's indent. Anything else falls back to ToString.
    /// </summary>
    static string GetObjectString(object fieldValue, Type fieldType, string fieldName, string[] membersToExpand, string[] membersToIgnore, int depth)
    {
        var tabs = GetTabs(depth);
        var tabs_next = GetTabs(depth + 1);

        string output = "<unknown-2>";
        if (fieldType == typeof(System.String))
        {
            output = "\"" + fieldValue + "\"";
        }
        else if (fieldValue == null)
        {
            output = "(null)";
        }
        else if (ArrayContain(fieldName, membersToExpand))
        {
            output = "{\n" + CreateString(fieldValue, membersToExpand, membersToIgnore, depth + 1) + tabs + "}";
        }
        else
        {
            output = fieldValue.ToString();
        }

        return output;
    }

    /// <summary>
    /// GetValue boxes value-typed fields, so they are never null; only reference types are
    /// compared.
    /// </summary>
    static bool IsNull(object value, Type t)
    {
        if (t.IsValueType)
            return false;

        return (value == null);
    }
    public static string CreateString(object obj, string[] membersToExpand, string[] membersToIgnore, int depth)
    {
        var tabs = GetTabs(depth);

        string output = "";

        // Uses the runtime type, so fields of a derived type appear even when obj is passed as a
        // base type.
        var type_instance = obj.GetType();
        // Only fields are read; properties are not listed.
        var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField;
        var fields = type_instance.GetFields(flags);
        foreach (var info in fields)
        {
            var fieldName = info.Name;

            if (!ArrayContain(fieldName, membersToIgnore))
            {
                var fieldType = info.FieldType;
                var fieldTypeName = fieldType.Name;
                var fieldValue = info.GetValue(obj);
                var fieldValueAsObject = "<unknown>";

                Type fieldValueType = info.FieldType;

                if (IsNull(fieldValue, fieldType))
                {
                    fieldValueAsObject = "(null)";
                }
                else if (fieldValueType.IsGenericType && fieldValueType.GetGenericTypeDefinition() == typeof(Dictionary<,>))
                {
                    // Dictionary case

                    fieldValueAsObject = "{\n";
                    // The branch is matched on the field's declared type, so only fields declared
                    // as Dictionary get this layout. Keys print with ToString, and values go
                    // through GetObjectString one level deeper.
                    var entries = (IDictionary)fieldValue;
                    int count_entries = 0;
                    foreach (DictionaryEntry entry in entries)
                    {
                        fieldValueAsObject += tabs + "    " + entry.Key?.ToString() + "=" +
                        GetObjectString(entry.Value, fieldType, fieldName, membersToExpand, membersToIgnore, depth + 1) + "\n";
                        count_entries++;
                    }
                    fieldValueAsObject += tabs + "} (" + count_entries + " entries)";
                }
                else if (fieldValueType.IsGenericType && fieldValueType.GetGenericTypeDefinition() == typeof(List<>))
                {
                    // List case
                    fieldValueAsObject = "{\n";
                    var items = (System.Collections.IEnumerable)fieldValue;
                    int count_items = 0;
                    // Elements are checked against membersToExpand by the collection's field name,
                    // so listing that name expands every element.
                    foreach (var item in items)
                    {
                        fieldValueAsObject += tabs + "    " +
                        GetObjectString(item, fieldType, fieldName, membersToExpand, membersToIgnore, depth + 1) + "\n";
                        count_items++;
                    }
                    fieldValueAsObject += tabs + "} (" + count_items + " entries)";

                }
                else if (fieldValueType.IsArray)
                {
                    fieldValueAsObject = "{\n";
                    var items = (System.Array)fieldValue;
                    int count_items = 0;
                    foreach (var item in items)
                    {
                        fieldValueAsObject += tabs + "    " +
                        GetObjectString(item, fieldType, fieldName, membersToExpand, membersToIgnore, depth + 1) + "\n";
                        count_items++;
                    }
                    fieldValueAsObject += tabs + "} (" + count_items + " entries)";
                }
                else
                {
                    fieldValueAsObject = GetObjectString(fieldValue, fieldType, fieldName, membersToExpand, membersToIgnore, depth);
                }

                // At depth 1, an Int32 field named count holding 3 gives the line "
                // count(Int32) = 3".
                output += tabs + fieldName + "(" + fieldTypeName + ")" + " = " + fieldValueAsObject + "\n";
            }
        }

        return output;
    }

    public static void Log(object obj, string fileNameBase, string[] membersToExpand, string[] membersToIgnore)
    {
        string nowLocal = DateTime.Now.ToString("yyMMdd-HH_mm_ss");
        string username = Environment.UserName;

        var version = VersionInformation.Version;

        // The version string adhoc is shown as [unity editor] in the header.
        if (version == "adhoc")
        {
            version = "[unity editor]";
        }

        string roomCode = (PhotonNetwork.CurrentRoom != null) ? PhotonNetwork.CurrentRoom.Name : "[NoRoomName]";

        bool isMasterClient = PhotonNetwork.IsMasterClient;
        string mc_string = "";
        if (isMasterClient)
        {
            mc_string = "-masterclient";
        }

        // For base state and user dev on the master client, the name is state_dev-masterclient_
        // followed by the yyMMdd-HH_mm_ss stamp and .txt.
        var fileName = fileNameBase + "_" + username + mc_string + "_" + nowLocal + ".txt";

        var outPath = Config.DebugInstance.GetWriteConfigOutputPath(fileName);
        var output = "FILE WAS GENERATED " + nowLocal + "\n\n";

        output += string.Format("User: {0}\nIsMasterClient: {1}\ngame version: {2}\nroom code: {3}\nplatform: {4}\n\n",
            username, isMasterClient, version, roomCode, MotherbrainGlobalVars.SelectedPlatform);

        output += CreateString(obj, membersToExpand, membersToIgnore, 0);

        // WriteAllText replaces any existing file. Two dumps with the same base, user,
        // master-client flag and second therefore overwrite each other.
        System.IO.File.WriteAllText(outPath, output);
    }
}
