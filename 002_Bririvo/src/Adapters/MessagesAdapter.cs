/*
 * Shows loading, success and error messages in Xamarin.Forms views that are registered through the
 * three setters. A loading message puts a running ActivityIndicator into the loading ContentView.
 * Success and error messages open an OK alert on their own pages. The setters must be called
 * first, because a container that is still unset turns its messages into silent no-ops.
 */
using System;
using Brimevex.Mobile.Adapters;
using Xamarin.Forms;

namespace Bririvo.Adapters
{
    public class MessagesAdapter : IMessagesAdapter
    {
        #region Set messages containers

        private ContentView _loadingContainer;

        private Page _successContainer;
        private Page _errorContainer;

        #endregion

        public void SetLoadingContainer(object container)
        {
            // The as cast stores null for anything that is not a ContentView, so a wrong argument
            // turns loading messages off instead of throwing.
            _loadingContainer = container as ContentView;
        }

        public void SetSuccessContainer(object container)
        {
            _successContainer = container as Page;
        }

        public void SetErrorContainer(object container)
        {
            _errorContainer = container as Page;
        }

        public object ShowLoadingMessage(string text)
        {
            if (_loadingContainer == null)
                return null;

            var loadingIndicator = new ActivityIndicator
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsRunning = true
            };

            // This replaces whatever the container held before, and HideMessage clears it back to
            // empty.
            _loadingContainer.Content = loadingIndicator;

            return loadingIndicator;
        }

        public object ShowSuccessMessage(string text)
        {
            if (_successContainer != null)
                _successContainer.DisplayAlert("Готово!", text, "OK");

            return null;
        }

        public object ShowErrorMessage(string text)
        {
            if (_errorContainer != null)
                _errorContainer.DisplayAlert("Ошибка", text, "OK");

            return null;
        }

        public void HideMessage(object message)
        {
            // The loading container is emptied whatever message object is passed in.
            if (_loadingContainer != null)
                _loadingContainer.Content = null;

            message = null;
        }

        public void ShowLoadingSystemSpinner()
        {
        }

        public void HideLoadingSystemSpinner()
        {
        }

        public void WriteDebugMessage(string text, Exception ex)
        {
        }
    }
}
