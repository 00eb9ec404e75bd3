/*
 * Unity view for InputConsole. On Start, if debug tools are allowed, it finds its two text fields,
 * registers itself with the static console and hides, and each Update then drives
 * InputConsole.Tick. DrawInput and PrintResult write formatted rich text into the command and
 * suggestions fields. Show and Hide switch an inner holder on or off and, on non-VR platforms, a
 * Console view in GlobalCanvasSystem. Visibility is kept in a static flag shared by all instances.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Fidelity.Singleton;
using Boardgame.NonVR.Ui;
using Boardgame.NonVR;
using Fidelity.UnityMisc;

namespace Prototyping.Logging
{
    public class InputConsoleGUI : MonoBehaviour, IInputConsoleGUI
    {
        GameObject innerHolder;
        TextMeshProUGUI commandTextField;
        TextMeshProUGUI suggestionsTextField;

        const string commandTemplate = "{0}<color=yellow>{1}</color>";
        const string invalidCommandTemplate = "<color=red>{0}{1}</color>";
        const string resultTemplate = "<color=red>{0}</color>";

        static bool isVisible;
        public static bool Visible => isVisible;

        void Start()
        {
	        // When debug tools are not allowed the object deactivates before registering, so
	        // Update never runs and the console stays unregistered.
	        if (!MotherbrainGlobalVars.IsDebugToolsAllowed)
	        {
		        gameObject.SetActive(false);
		        return;
	        }
	        // Paths are looked up relative to this object.
	        innerHolder = Fidelity.UnityMisc.Find.ChildByName(this, "InputConsoleGUI");
            commandTextField = Find.ComponentOnChild<TextMeshProUGUI>(this, "InputConsoleGUI/Panel/TextField");
            suggestionsTextField = Find.ComponentOnChild<TextMeshProUGUI>(this, "InputConsoleGUI/Suggestions");

            // Each field gets its own copy of its shared material with ZTest mode set to 0, so
            // other text that uses the original material is not affected.
            SetTextAlwaysInFront(commandTextField);
            SetTextAlwaysInFront(suggestionsTextField);

            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                // The first child is used as the canvas view, added under the Console id and
                // re-centred.
                var viewCanvas = transform.GetChild(0).gameObject;
                GlobalCanvasSystem.AddView(viewCanvas, NonVrCanvasId.Console);
                viewCanvas.transform.localPosition = Vector3.zero;
            }

            // Registration already clears and hides the GUI; Hide is then called once more.
            InputConsole.RegisterGUI(this);
            Hide();
        }

        private void SetTextAlwaysInFront(TextMeshProUGUI text)
        {
            Material textFrontMaterial = new Material(text.fontSharedMaterial);
            textFrontMaterial.SetFloat(ShaderUtilities.ShaderTag_ZTestMode, 0);
            text.fontSharedMaterial = textFrontMaterial;
        }

        void OnDestroy()
        {
            // UnRegisterGUI clears the console's GUI whichever instance is destroyed.
            isVisible = false;

            InputConsole.UnRegisterGUI();
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
	            SingleInstanceBehavior<NonVrInput>.GetInstance();
            }
        }

        void Update()
        {
            InputConsole.Tick();
        }

        

        public void DrawInput(
            string input, 
            string appendSuggetstion, 
            List<string> suggestions, 
            int selectedSuggestion,
            bool valid)
        {
            string suggestionsString = "";
            for (int i = 0; i < suggestions.Count; ++i)
            {
                // The suggestion at selectedSuggestion is drawn in white; InputConsole always
                // passes 0.
                if (i == selectedSuggestion)
                {
                    suggestionsString +=
                        "<color=white>" + suggestions[i] + "</color>\n";

                }
                else
                {
                    suggestionsString +=
                        suggestions[i] + "\n";
                }
            }

            // An invalid command turns the whole line red, completion included.
            string template = valid ? commandTemplate : invalidCommandTemplate;
            commandTextField.text = string.Format(template, input, appendSuggetstion);
            suggestionsTextField.text = suggestionsString;
        }

        public void PrintResult(string msg)
        {
            // Replaces the suggestions text rather than appending to it.
            suggestionsTextField.text = string.Format(resultTemplate, msg);
        }

        public void Show()
        {
            // Show does nothing when debug tools are not allowed, but Hide runs regardless.
            if (MotherbrainGlobalVars.IsDebugToolsAllowed)
            {
	            isVisible = true;
	            innerHolder.SetActive(true);
	            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
		            GlobalCanvasSystem.ShowView(NonVrCanvasId.Console);
            }
        }

        public void Hide()
        {
            isVisible = false;
            innerHolder.SetActive(false);

            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
                GlobalCanvasSystem.HideView(NonVrCanvasId.Console, false);
        }

        public void Clear()
        {
            commandTextField.text = "";
            suggestionsTextField.text = "";
        }

        public void ToggleConsole()
        {
	        // Goes through InputConsole so that its isShowing flag and the VisibilityChanged event
	        // stay in step.
	        if (isVisible) InputConsole.CloseConsole();
	        else InputConsole.OpenConsole();
        }

    }
}
