/*
 * Runs a popup that collects free text. The constructor sets a title and an optional message, the
 * view binds EditorText, and closing raises DialogDismissed with the current text before the popup
 * is closed. Handlers must be attached before the close command runs. If nothing was typed, the
 * text passed is null, because EditorText starts unset.
 */
using System;
using System.Windows.Input;

using FoodJournal.MvvmHelpers;
using FoodJournal.Pages;
using FoodJournal.PageModels.Base;
using Xamarin.Forms;
using FoodJournal.Extensions;

namespace FoodJournal.PageModels
{
    public class EditorPopupPageModel : BasePageModel
    {
        public string Title
        {
            get { return _Title; }
            set
            {
                if (string.Equals(_Title, value, StringComparison.Ordinal)) return;

                _Title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }
        string _Title;
        /// <summary>
        /// Hides the title when it is null or empty.
        /// </summary>
        public bool TitleVisible => !string.IsNullOrEmpty(Title);

        public string Message
        {
            get { return _Message; }
            set
            {
                if (string.Equals(_Message, value, StringComparison.Ordinal)) return;

                _Message = value;
                RaisePropertyChanged(nameof(Message));
            }
        }
        string _Message;

        public string EditorText
        {
            get { return _EditorText; }
            set
            {
                if (string.Equals(_EditorText, value, StringComparison.Ordinal)) return;

                _EditorText = value;
                // Each read of CloseDialogCommand builds a new SafeCommand, so announcing it makes
                // the binding fetch a fresh one.
                RaisePropertyChanged(nameof(CloseDialogCommand));
                RaisePropertyChanged(nameof(EditorText));
            }
        }
        string _EditorText;

        public event EventHandler<string> DialogDismissed;

        public EditorPopupPageModel(string Title, string Message = null)
        {
            this.Title = Title;
            this.Message = Message;
        }

        public ICommand CloseDialogCommand => new SafeCommand(ExecuteCloseDialog);

        private void ExecuteCloseDialog()
        {
            Session.RecordEvent("EditorPopup.Close");

            // The event fires before the popup closes, so handlers run while it is still open. The
            // null-conditional skips the call when there are no handlers.
            DialogDismissed?.Invoke(this, EditorText);
            CoreMethods.ClosePopup();
        }
    }
}
