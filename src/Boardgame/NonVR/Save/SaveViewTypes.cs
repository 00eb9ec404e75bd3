/*
 * Lists the results a save dialog can return and the states the save view moves through, from slot
 * selection to success or error.
 */
namespace Boardgame.NonVR.Save
{
    public enum SaveDialogResult
    {
        CancelSlotSelection,
        CloseAfterSaveSuccess,
        CloseAfterSaveError,
        RetryAfterSaveError,
    }

    public enum SaveViewState
    {
        Hidden,
        SlotSelection,
        OverwriteConfirmation,
        Saving,
        SaveSuccess,
        SaveError,
    }
}
