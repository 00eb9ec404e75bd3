/*
 * Sets up a desktop tutorial view when the object wakes; Awake calls the view's Init, so the view
 * is ready before this component's Start. It also holds an inspector-assigned image asset,
 * dismiss-button sprites, two countdown values, a random source and a fixed list of tutorial
 * lines.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Boardgame.Onboarding
{
    public class DesktopTempGUIController : MonoBehaviour
    {
        public global::Onboarding.DesktopTutorialView view;
        public OnboardingImageAsset imageAsset;
        public Sprite[] controllerDismissButtons;
            
        float showCountdown = 0.5f;
        /// <summary>
        /// Evaluates to 1.5.
        /// </summary>
        float contentCountdown = 1.0f + 0.5f;
        global::Utils.IRnd rnd = global::Utils.Rnd.NetworkUnsafeRandom();

        /// <summary>
        /// The lines carry inline &lt;color&gt; rich-text tags around key terms.
        /// </summary>
        string[] texts = new string[] {
            "Allies are crucial for surviving each Adventure. Take good care of them.",
            "Perfect. When you vanquish enemies, you gain <color=red>Card Energy</color>. Check your <color=blue>Card Meter</color> on your Champion or in your <color=red>Card Hand</color>.",
            "Now, it's the <color=red>Enemies'</color> turn.",
            "Great. Each Move with your Champion counts as 1 Action and costs 1 Action Point.",
            "Over here!",
            "Glowing markers indicates a <color=blue>POI</color>, <color=blue>Points of Interest</color>. Often worth investigating.",
            "Good. That should keep you alive a bit longer. I hope...",
            "Welcome to Demeo! The 5th World is filled with treasures, dangers, and horrors. I'll teach you how to face them all."
        };

        void Awake()
        {
            view.Init();
        }
    }
}
