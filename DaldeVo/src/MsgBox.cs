using System.Windows;

namespace DaldeVo;

/// <summary>
/// The base class of a message box
/// </summary>
public class MsgBox
{
    /// <summary>
    /// Shows an error window
    /// </summary>
    /// <param name="message">The message that is shown</param>
    /// <param name="caption">The title of the window</param>
    /// <param name="linkinformation">Link information shown in the window</param>
    public static void Show(string message, string caption, string linkinformation)
    {
        // Blocks until the error window is closed, so the caller resumes only after the user
        // dismisses it.
        ErrorWindow w = new ErrorWindow(message, caption, linkinformation);
        w.ShowDialog();
    }

    /// <summary>
    /// Same modal pattern as Show, but without link information.
    /// </summary>
    public static void ShowErrorInfo(string message, string caption)
    {
        ErrorInfoWindow w2 = new ErrorInfoWindow(message, caption);
        w2.ShowDialog();
    }
}
