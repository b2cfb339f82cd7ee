/*
 * Base view model for the yes/no confirmation dialogs: it exposes Yes and No commands and default
 * localized labels, and subclasses supply the question text and what each answer does. Both
 * commands first hide the cancel window and then call the subclass hook, DoOnClickYes or
 * DoOnCancel. ShowDialog resets a static result to Cancel, shows the requested window and returns
 * that static value, which subclass hooks may set. Because the result is static, every dialog of
 * this family shares it.
 */
using System.Windows;
using FastFotoCore.Localization;
using FastFotoCore.ScanJob;
using FastFotoCore.Ui;
using FastFotoWin.Model;
using FastFotoWin.Model.Data;
using FastFotoWin.View;
using FastFotoWin.ViewModel.Core;

namespace FastFotoWin.ViewModel
{
    abstract public class ViewModelDialogCancel : ViewModelBase
    {
        static protected MessageBoxResult messageBoxResult
        {
            get { return _messageBoxResult; }
            set { _messageBoxResult = value; }
        }

        protected ViewModelDialogCancel(Window windowDialog)
        {
            _windowDialog = windowDialog;
            buttonYes = new RelayCommand(OnClickYes);
            buttonNo = new RelayCommand(OnClickNo);
        }

        public RelayCommand buttonYes { get; private set; }
        public RelayCommand buttonNo { get; private set; }

        public abstract string labelWindowName { get; }

        public virtual Visibility isLabelQuestionHeaderVisible
        {
            get { return Visibility.Visible; }
        }

        public abstract string labelQuestion { get; }

        public static MessageBoxResult ShowDialog(string windowName, params object[] windowParams)
        {
            // Resetting first means a dialog whose hooks never touch the result reports Cancel,
            // not an earlier dialog's answer.
            messageBoxResult = MessageBoxResult.Cancel;
            UiManager.instance.ShowWindow(windowName, windowParams);
            return messageBoxResult;
        }

        protected abstract void DoOnClickYes();

        /// <summary>
        /// Empty by default, so No only hides the cancel window unless a subclass adds behavior.
        /// </summary>
        protected virtual void DoOnCancel()
        {
        }
        
        private void OnClickYes()
        {
            UiManager.instance.HideWindow(UiWindowName.windowCancel);
            DoOnClickYes();
        }

        private void OnClickNo()
        {
            UiManager.instance.HideWindow(UiWindowName.windowCancel);
            DoOnCancel();
        }

        protected Window _windowDialog;
        private static MessageBoxResult _messageBoxResult = MessageBoxResult.Cancel;

        public virtual string labelQuestionHeader
        {
            get
            {
                return string.Empty;
            }
        }

        public virtual string labelButtonNo
        {
            get { return LocalizationManager.GetLocalizedString("button_no"); }
        }

        public virtual string labelButtonYes
        {
            get { return LocalizationManager.GetLocalizedString("button_yes"); }
        }
    }
}
