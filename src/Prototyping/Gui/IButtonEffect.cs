/*
 * Callbacks a button effect receives for each visual state and for clicks; hover and click carry
 * the nested ControllerHandedness, where NoController is 0.
 */
namespace Prototyping.Gui
{
    public interface IButtonEffect
    {
        void Init();
        void OnButtonRegular();
        void OnButtonHover( ControllerHandedness interactHandedness);
        void OnButtonDown();
        void OnButtonDisable();
        void OnButtonEnable();
        void OnButtonOther();
        void OnClicked( ControllerHandedness interactHandedness );
        public enum ControllerHandedness
        {
            NoController,
            Left,
            Right
        }
    }
}
