/*
 * Contract for success and error message boxes and a bool-returning confirmation box.
 */
namespace Autodesk.SmartMonkey.MessageHandler
{
    public interface IMessageHander
    {
        void ShowSuccessMessageBox(string message);
        void ShowErrorMessageBox(string message);
        bool ShowConfirmMessageBox(string message);
    }
}
