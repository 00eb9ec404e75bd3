/*
 * Keeps registered console commands in a list in insertion order and answers lookups and
 * suggestion queries. Lookups compare in lower case and take an exact match first, then the first
 * command whose name starts with the input. Suggestions put prefix matches before substring
 * matches. Before a space they match command names; after one they match the hints of the first
 * word's command. Duplicates are not rejected, so the earlier of two equal names wins lookups.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prototyping.Logging
{
    public class InputConsoleCommandModel
    {
        [Serializable]
        public struct InputCommandData
        {
            /// <summary>
            /// Exist treats a null or empty name as no command, which is what a default value from
            /// a failed lookup holds.
            /// </summary>
            public string command;
            public string commandShort;
            public string helpText;
            /// <summary>
            /// Completions offered for the argument; may be null.
            /// </summary>
            public string[] hints;

            public InputConsole.ConsoleCallback callback;

            public bool Exist => !string.IsNullOrEmpty(command);
            public bool HasHints => hints != null && hints.Length > 0;
        }

        List<InputCommandData> allCommands = new List<InputCommandData>();

        public void AddCommand(
            string command,
            InputConsole.ConsoleCallback callback,
            string helpText,
            string[] hints = null)
        {
            // commandShort takes up to the first two characters of the label.
            AddCommand(new InputCommandData
                {
                    command = command,
                    commandShort = command.Substring(0, Math.Min(2, command.Length)),
                    callback = callback,
                    helpText = helpText,
            
                    hints = hints,
                });
        }

        public void AddCommand(InputCommandData command)
        {
            if (allCommands == null)
                allCommands = new List<InputCommandData>();

            allCommands.Add(command);
        }

        public void ClearAllCommands()
        {
            allCommands.Clear();
        }

        public bool TryGetCommand(string input, out InputCommandData result)
        {
            if (string.IsNullOrEmpty(input))
            {
                result = default;
                return false;
            }

            // Both sides are lowercased, so "FP" finds "fps" in the prefix pass unless a command
            // named exactly "fp" exists.
            input = input.ToLower();
            for (int i = 0; i < allCommands.Count; ++i)
            {
                if (allCommands[i].command.ToLower() == input)
                {
                    result = allCommands[i];
                    return true;
                }
            }


            // Prefix matches are taken in list order, so Sort or registration order decides which
            // command wins.
            for (int i = 0; i < allCommands.Count; ++i)
            {
                if (allCommands[i].command.ToLower().StartsWith(input))
                {
                    result = allCommands[i];
                    return true;
                }
            }

            result = default;
            return false;
        }

        public void PopulateSuggestionList(string startsWith, ref List<string> suggestions)
        {
            startsWith = startsWith.ToLower();
            suggestions.Clear();

            // After a space the suggestions become full lines of the form "command hint". For
            // example, "lvl fo" with hints forest, fog and info gives "lvl forest", "lvl fog",
            // then "lvl info".
            if (startsWith.Contains(" "))
            {
                string cmd = startsWith.Substring(0, startsWith.IndexOf(" "));
                if (TryGetCommand(cmd, out InputCommandData data))
                {
                    // The argument is already lowercased, and hints are lowercased only for the
                    // comparison, so they are added in their registered case.
                    string args = startsWith.Remove(0, cmd.Length).Trim();
                    if(data.hints != null)
                    {
                        for (int i = 0; i < data.hints.Length; ++i)
                        {
                            if(data.hints[i].ToLower().StartsWith(args))
                            {
                                suggestions.Add(data.command + " " + data.hints[i]);
                            }
                        }
                        for (int i = 0; i < data.hints.Length; ++i)
                        {
                            if(!data.hints[i].ToLower().StartsWith(args) && data.hints[i].ToLower().Contains(args))
                            {
                                suggestions.Add(data.command + " " + data.hints[i]);
                            }
                        }
                    }                
                }
            }
            else
            {
                //Add commands
                for (int i = 0; i < allCommands.Count; ++i)
                {
                    //This command starts with the input that we are checking against
                    if (allCommands[i].command.ToLower().StartsWith(startsWith))
                    {
                        suggestions.Add(allCommands[i].command);
                    }
                }

                for (int i = 0; i < allCommands.Count; ++i)
                {
                    if (!allCommands[i].command.ToLower().StartsWith(startsWith) 
                        && allCommands[i].command.ToLower().Contains(startsWith))
                    {
                        suggestions.Add(allCommands[i].command);
                    }
                }
            }
        }

        public void Sort()
        {
            // Reordering changes which command wins a prefix lookup and the order of ListCommands.
            allCommands.Sort((itemA, itemB) =>
            {
                return itemA.command.CompareTo(itemB.command);
            });
        }

        public int NumCommands => allCommands?.Count ?? 0;

        public InputCommandData GetCommandAtIndex(int i)
        {
            // An out-of-range index gives a default entry whose command is null.
            if (i < 0 || i >= NumCommands)
                return default;

            return allCommands[i];
        }
    }
}
