using System;

namespace Brimevex.Mobile.Adapters
{
    /// <summary>
    /// Shows loading, success and error messages in containers supplied by the platform.
    /// </summary>
    public interface IMessagesAdapter
    {
        void SetLoadingContainer(object container);
        void SetSuccessContainer(object container);
        void SetErrorContainer(object container);
        object ShowLoadingMessage(string text);
        object ShowSuccessMessage(string text);
        object ShowErrorMessage(string text);
        void HideMessage(object message);
        void ShowLoadingSystemSpinner();
        void HideLoadingSystemSpinner();
        void WriteDebugMessage(string text, Exception ex);
    }
}
