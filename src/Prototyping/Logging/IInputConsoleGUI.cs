/*
 * Console input view: DrawInput receives the typed text, a suggestion to append, the suggestion
 * list with the selected index, and a validity flag.
 */
using System.Collections.Generic;

namespace Prototyping.Logging
{
    public interface IInputConsoleGUI
    {
        void DrawInput( string input, string appendSuggestion, List<string> suggestions, int selectedSuggestion, bool validCommand );

        void Show();
        void Hide();
        void Clear();
        void PrintResult( string msg );
    }
}
