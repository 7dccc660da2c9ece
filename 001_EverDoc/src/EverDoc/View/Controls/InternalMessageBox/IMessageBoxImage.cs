/*
 * Image kinds for the internal message box, where Warning is zero and the default.
 */
namespace EverDoc.View.Controls.InternalMessageBox
{
    public enum IMessageBoxImage
    {
        Warning,

        Error,

        Question,

        Info
    }
}
