/*
 * A character toggle that raises Toggled with its buttonId only when it turns on while the pointer
 * is over it. A toggle turned on with no pointer over it raises nothing.
 */
namespace Boardgame.NonVR.Ui {
public class SelectCharacterButton : NonVrToggle {
    public event SelectCharacterButton.PressedDelegate Toggled;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnValueChanged(bool isToggle)
    {
        base.OnValueChanged(isToggle);
        if (isToggle && this.isPointerOverButton)
        {
            SelectCharacterButton.PressedDelegate toggled = this.Toggled;
            if (toggled == null)
            {
                return;
            }
            toggled.Invoke(this.buttonId);
        }
    }

    public delegate void PressedDelegate(DataKeys.BoardPieceId id);
    public DataKeys.BoardPieceId buttonId;
}
}
