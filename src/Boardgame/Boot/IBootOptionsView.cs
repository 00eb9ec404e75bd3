/*
 * Boot screen choice between VR and non-VR: a view that shows, hides, toggles the VR launch button
 * and raises the selection.
 */
using System;

namespace Boardgame.Boot
{
    public enum BootOptionType
    {
        VR,
        NonVR
    }

    public interface IBootOptionsView
    {
        event Action<BootOptionType> BootOptionSelected;
        bool IsVisible { get; set; }
        void Show(Action onComplete);
        void Hide(Action onComplete);
        void EnableLaunchInVrButton(bool enable);
    }
}
