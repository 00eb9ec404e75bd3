/*
 * Runs an in-game text console. Tick, called each frame by the registered GUI, opens the console
 * on F2 and closes it on Escape. It reads the typed characters and handles backspace, Tab
 * completion, Up to recall the last command and Enter to run one, then redraws the input and
 * suggestions when the text changes. Commands live in an InputConsoleCommandModel, and the typed
 * AddCommand overloads wrap int, string and no-argument callbacks into its string[] form. The
 * built-in help and list commands are resolved here before the model and keep the console open;
 * any other command closes it. All state is static, and a GUI must be registered before
 * OpenConsole, CloseConsole or ShowMessage is called.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;

namespace Prototyping.Logging
{
    public static class InputConsole
    {
        const string templateDescription = "Command [<color=green>{0}</color>]:\n<color=yellow>{1}</color>";
        const string templateDescriptionMissing = "The command has no description!";
        const string templateInvalidCommand = "Command [{0}] does not exist";

        const string cmdHelp = "help";
        const string cmdList = "list";

        const string helpDescription = "Type 'help [command]' to get help about a command";
        const string listDescription = "List all registred commands";
        const string descriptionIntArg = "\n<color=red>optional integer argument</color>";
        const string descriptionStringArg = "\n<color=red>optional string argument</color>";

        /// <summary>
        /// Set by RegisterGUI; Tick does nothing while it is null.
        /// </summary>
        private static IInputConsoleGUI gui;

        public static event Action<bool> VisibilityChanged;
        public delegate void ConsoleCallback(string[] args);

        public delegate void ConsoleIntCallback(int arg);
        
        public delegate void ConsoleNoArgsCallback();
        
        public delegate void ConsoleStrCallback(string arg);
        
        public static InputConsoleCommandModel commands;
        /// <summary>
        /// lastTypedInput is the text typed so far, and suggestedAppendInput is the completion
        /// drawn after it.
        /// </summary>
        static string lastTypedInput;
        static string suggestedAppendInput;
        static List<string> suggestions;

        /// <summary>
        /// Put back into an empty line when Up is pressed.
        /// </summary>
        static string lastExecutedCommand;

        static bool isShowing;

        /// <summary>
        /// Help and list are not stored in the model, so ListCommands adds their names separately.
        /// </summary>
        static InputConsoleCommandModel.InputCommandData helpCommand;
        static InputConsoleCommandModel.InputCommandData listCommand;

        static InputConsole()
        {
            commands = new InputConsoleCommandModel();
            lastTypedInput = "";
            suggestedAppendInput = "";
            suggestions = new List<string>(12);
            lastExecutedCommand = "";
            helpCommand = new InputConsoleCommandModel.InputCommandData { command = cmdHelp, commandShort = cmdHelp, callback = ExecuteHelpCommand, helpText = helpDescription };
            // The list command ignores any arguments.
            listCommand = new InputConsoleCommandModel.InputCommandData { command = cmdList, commandShort = cmdList, callback = (args) => { ExecuteListCommands(); }, helpText = listDescription };
        }

        public static void RegisterGUI(IInputConsoleGUI newGui)
        {
            gui = newGui;
            // A newly registered GUI starts cleared and hidden.
            gui.Clear();
            gui.Hide();
        }

        public static void UnRegisterGUI()
        {
            gui = null;
        }

        public static void AddCommand(string label, ConsoleCallback callback, string descriptionText, string[] hints = null)
        {
            commands.AddCommand(label, callback, descriptionText, hints);
        }

        public static void AddCommand(string label, ConsoleNoArgsCallback callback, string descriptionText)
        {
            commands.AddCommand(label, (args) => { callback(); }, descriptionText);
        }
        public static void AddCommand(string label, ConsoleIntCallback callback, string descriptionText, string[] hints = null)
        {
            commands.AddCommand(label, (args) =>
            {
                // A missing or non-numeric first argument passes 0 and extra arguments are
                // ignored; for example "fps abc" calls back with 0.
                if (args != null && args.Length > 0 && int.TryParse(args[0], out int arg))
                {
                    callback(arg);
                }
                else
                {
                    Debug.Log("Could not parse argument to integer, passing 0 as default");
                    callback(0);
                }
            }, descriptionText, hints);    
        }

        public static void AddCommand(string label, ConsoleStrCallback callback, string descriptionText, string[] hints = null)
        {
            // Only the first argument is passed. This is the only overload that catches exceptions
            // from its callback, logging them instead of letting them propagate.
            commands.AddCommand(label, (args) => 
                {
                    try
                    {
                        // Relies on args being non-null; TryExecuteCommand always passes an array.
                        if (args.Length > 0)
                        {
                            callback(args[0]);
                        }
                        else
                        {
                            Debug.Log("No arguments found, passing default empty string!");
                            callback("");
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }, descriptionText, hints);
        }

        public static void ShowMessage(string str)
        {
            // Shows the panel without setting isShowing or HasModalTextInput, so Tick keeps
            // ignoring typed text.
            gui.Show();
            gui.PrintResult(str);
        }


        public static void OpenConsole()
        {
            // Guard so that repeated calls do not raise VisibilityChanged again.
            if (isShowing)
                return;

            gui.Show();
            isShowing = true;
            RG.HasModalTextInput = true;
            VisibilityChanged?.Invoke(true);
        }

        public static void CloseConsole()
        {
            if (!isShowing)
                return;

            gui.Clear();
            gui.Hide();
            isShowing = false;
            RG.HasModalTextInput = false;
            VisibilityChanged?.Invoke(false);
        }

        public static void Tick()
        {
            if (gui == null)
                return;

            // F2 and Escape are checked before isShowing and return at once, so characters typed
            // on those frames are dropped.
            if (UnityEngine.Input.GetKeyUp(KeyCode.F2))
            {
                OpenConsole();
                return;
            }
            if (UnityEngine.Input.GetKeyUp(KeyCode.Escape))
            {
                CloseConsole();
                return;
            }
            if (!isShowing)
                return;



            string oldInput = lastTypedInput;

            // Input.inputString holds the characters typed during this frame.
            char[] chars = Input.inputString.ToCharArray();

            // Up recalls only into an empty line, and clearing chars discards whatever was typed
            // on the same frame.
            if (UnityEngine.Input.GetKeyDown(KeyCode.UpArrow) && lastTypedInput == "")
            {
                lastTypedInput = lastExecutedCommand;
                chars = new char[0];
            }

            // Tab works only on a frame with no typed characters and appends the completion plus a
            // space; "he" becomes "help ".
            if (Input.GetKeyUp(KeyCode.Tab) && chars.Length == 0)
            {
                lastTypedInput += GetSuggestedAppendInput(lastTypedInput) + " ";
            }

            for (int i = 0; i < chars.Length; ++i)
            {
                char c = chars[i];
                // Backspace arrives in inputString as the character with KeyCode.Backspace's value
                // (8) and removes one character.
                if (c == (char)KeyCode.Backspace)
                {
                    if (lastTypedInput.Length > 0)
                        lastTypedInput = lastTypedInput.Substring(0, lastTypedInput.Length - 1);

                    continue;
                }

                //Trying to execute the command
                if (c == '\n' || c == '\r')
                {
                    // Runs the typed text plus its completion, so "he" runs help. Returning here
                    // drops the rest of this frame's characters and skips the redraw.
                    suggestedAppendInput = GetSuggestedAppendInput(lastTypedInput);
                    string inputToExecute = lastTypedInput + suggestedAppendInput;
                    TryExecuteCommand(inputToExecute.Trim());
                    return;
                }

                lastTypedInput += c;
            }

            // The GUI is redrawn only when the text changed, with the first suggestion
            // highlighted.
            if (!string.Equals(oldInput, lastTypedInput))
            {
                PopulateSuggestionList(lastTypedInput, ref suggestions);
                suggestedAppendInput = GetSuggestedAppendInput(lastTypedInput);
                bool isValidCommand = IsValidCommand(lastTypedInput);

                gui.DrawInput(lastTypedInput, suggestedAppendInput, suggestions, 0, isValidCommand);
            }
        }

        /// <summary>
        /// Unlike OpenConsole, this raises no VisibilityChanged event and returns quietly when no
        /// GUI is registered.
        /// </summary>
        private static void ShowConsolInput()
        {
            if (isShowing)
                return;


            if (gui == null)
            {
                return;
            }

            gui.Show();
            isShowing = true;
            RG.HasModalTextInput = true;
        }

        /// <summary>
        /// Only the first word is matched. Help and list match when the typed word is a prefix of
        /// their name, so "he" resolves to help. Everything else goes to the model's
        /// exact-then-prefix lookup.
        /// </summary>
        private static bool TryGetCommand(string input, out InputConsoleCommandModel.InputCommandData result)
        {
            if (string.IsNullOrEmpty(input))
            {
                result = default;
                return false;
            }
            if (input.Contains(" "))
            {
                input = input.Substring(0, input.IndexOf(" "));
            }
            // A leading space leaves an empty first word, which the Length guards keep from
            // matching help or list and which the model rejects. These prefix checks are
            // case-sensitive, but the model's lookup is not.
            if (input.Length > 0 && cmdHelp.StartsWith(input))
            {
                result = helpCommand;
                return true;
            }
            if (input.Length > 0 && cmdList.StartsWith(input))
            {
                result = listCommand;
                return true;
            }


            return commands.TryGetCommand(input, out result);
        }

        /// <summary>
        /// Returns the full registered name, e.g. "he 3" gives "help", or "" when nothing matches.
        /// </summary>
        private static string GetCommandFromInput(string input)
        {
            if (input.Contains(" "))
            {
                input = input.Substring(0, input.IndexOf(' '));
            }

            if (TryGetCommand(input, out InputConsoleCommandModel.InputCommandData data))
                return data.command;

            return "";
        }

        private static void TryExecuteCommand(string input)
        {
            // Stored before parsing, so Up also recalls unknown commands.
            lastExecutedCommand = input;

            string cmd = GetCommandFromInput(input);

            string[] args = new string[0];
            if (input.Contains(" "))
            {
                // Splits on single spaces, so "cmd a  b" gives ["a", "", "b"].
                args = input.Substring(input.IndexOf(' ') + 1).Split(' ');
                // From here on input is only the first word, and it is used only in the error
                // message.
                input = input.Substring(0, input.IndexOf(" "));
            }

            lastTypedInput = "";

            // cmd is already a resolved name, so this lookup returns its data, and an empty cmd
            // fails.
            if (TryGetCommand(cmd, out InputConsoleCommandModel.InputCommandData data))
            {
                data.callback?.Invoke(args);

                // Help and list keep the console open so their output stays visible; every other
                // command closes it after running.
                if (data.command == cmdHelp || data.command == cmdList)
                    return;

                CloseConsole();
            }
            else
            {
                // For example, "xyz 1" prints "Command [xyz] does not exist".
                gui.PrintResult(string.Format(templateInvalidCommand, input));
            }
        }


        /// <summary>
        /// "he" resolves to help and returns "lp", while "help" returns "". Text after the command
        /// is completed from the shared suggestions list, which Tick refills only when the text
        /// changes.
        /// </summary>
        private static string GetSuggestedAppendInput(string input)
        {

            string cmd = GetCommandFromInput(input);


            if (cmd.Length == 0)
                return "";

            if (input.Length < cmd.Length)
                return cmd.Substring(input.Length);

            // Only spaces after the full command name means there is nothing left to complete.
            if (input.Substring(cmd.Length).Trim().Length == 0)
                return "";


            for (int i = 0; i < suggestions.Count; ++i)
            {
                string suggestion = suggestions[i];
                // The first suggestion that extends the input, ignoring case, supplies the
                // remaining characters.
                if (input.Length <= suggestion.Length && suggestion.StartsWith(input, true, CultureInfo.InvariantCulture))
                {
                    return suggestion.Substring(input.Length);
                }
            }


            return "";
        }

        private static void PopulateSuggestionList(string startsWith, ref List<string> suggestions)
        {
            commands.PopulateSuggestionList(startsWith, ref suggestions);
        }

        private static string ListCommands()
        {
            // Help and list come first, then the model's commands in its current order.
            string outString = "";
            outString += cmdHelp + "\n";
            outString += cmdList + "\n";
            for (int i = 0; i < commands.NumCommands; ++i)
            {
                outString += commands.GetCommandAtIndex(i).command + "\n";
            }
            return outString;
        }

        private static bool IsValidCommand(string input)
        {
            return TryGetCommand(input, out _);
        }

        private static void ExecuteHelpCommand(string[] args)
        {
            // A bare "help" finds nothing and has no argument, so it prints help's own
            // description. "help li" describes list through the prefix match.
            string arg = args != null && args.Length > 0 ? args[0] : null;

            string cmdString;
            string helpText;

            bool found = TryGetCommand(arg, out InputConsoleCommandModel.InputCommandData data);
            if (!found && !string.IsNullOrEmpty(arg))
            {
                gui.PrintResult("Unknown command: " + arg);
                return;
            }

            cmdString = found ? data.command : cmdHelp;
            helpText = found ? data.helpText : helpDescription;
            string commandString = string.Format(templateDescription, cmdString, helpText);
            gui.PrintResult(commandString);
        }

        private static void ExecuteListCommands()
        {
            gui.PrintResult(ListCommands());
        }
    }
}
