using System;
using LBoL.Presentation.UI;
using LBoL.Presentation.UI.Dialogs;

namespace Companion.Utils;

public static class UI
{
    /// <summary>
    /// Shows the game's message dialog with the text "MessageDialog.&lt;key&gt;"; only Confirm runs
    /// onConfirm.
    /// </summary>
    public static void ConfirmationPopup(string key, Action onConfirm)
    {
        UiManager.GetPanel<MessageDialog>().Show(key, onConfirm);
    }
}
