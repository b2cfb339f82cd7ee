/*
 * Shows a modal cancel or confirm dialog. The DialogCancelType in the first parameter picks a view
 * model type, which is created by reflection with the window as its constructor argument. Calls
 * from other threads are re-dispatched to the UI thread. Once the window has closed, the Closed
 * event sets isClosed and later Show calls do nothing. The exit button closes the dialog and shuts
 * down the application.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;
using FastFotoWin.ViewModel;

namespace FastFotoWin.View
{
	[AttWindow(UiWindowName.windowCancel)]
	public partial class WindowDialogCancel : Window, IWindow
	{
		DialogCancelType _currentDialogType;
		/// <summary>
		/// Every mapped type needs a public constructor taking this window, because Activator
		/// passes it as the only argument; an unmapped dialog type throws KeyNotFoundException.
		/// </summary>
		Dictionary< DialogCancelType, Type> _dictDialogCancelTypes =
			new Dictionary<DialogCancelType, Type>
		{
			{DialogCancelType.CancelSetup, typeof (ViewModelCancelSetup)},
			{DialogCancelType.CancelScanning, typeof (ViewModelCancelScanning)},
			{DialogCancelType.CancelEnhancement, typeof (ViewModelCancelEnhancement)},
			{DialogCancelType.CancelSettingsChanges,  typeof (ViewModelCancelSettings)},
			{DialogCancelType.CancelCrop, typeof (ViewModelCancelCrop)},
			{DialogCancelType.CancelDeletePhoto, typeof (ViewModelDialogCancelDeleteFoto) },
			{DialogCancelType.CancelEditPhoto, typeof (ViewModelDialogCancelEditPhoto) },
			{DialogCancelType.CancelUploadDropbox, typeof (ViewModelCancelUploadDropbox) },
            {DialogCancelType.CancelUploadGoogleDrive, typeof (ViewModelCancelUploadGoogleDrive) }
        };

		public WindowDialogCancel()
		{
			InitializeComponent();
			Closed += (sender, args) =>
			{
				isClosed = true;
			};
		}

		public bool isClosed { get; private set; }

		#region IWindow Members
		public void Show(params object[] windowParams)
		{
			// Set before the dispatcher check, so it is assigned on the calling thread and again
			// on the UI thread.
			_currentDialogType = (DialogCancelType)windowParams[0];

			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(new Action(() => { Show(windowParams); }));
				return;
			}

			// A closed WPF window cannot be shown again, so this guard turns later Show calls into
			// no-ops.
			if (!isClosed)
			{
				DataContext = Activator.CreateInstance(_dictDialogCancelTypes[_currentDialogType], this);

				// Restored and activated before ShowDialog, which blocks until the dialog closes.
				if (WindowState == WindowState.Minimized)
					WindowState = WindowState.Normal;
				Activate();
				ShowDialog();
			}
		}

		public new void Hide()
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(new Action(Hide));
				return;
			}

			base.Hide();
		}
		
		public void ShowView(IView view, params object[] viewParams)
		{
			throw new NotSupportedException();
		}

		public void OnTryingClose()
		{
			Visibility = Visibility.Hidden;
		}

		#endregion

		private void OnClickExit(object sender, RoutedEventArgs e)
		{
			Close();
			// Close the app if OnClickExit because anything that get into this stage is unrecoverable error
			Application.Current.Shutdown();
		}
    }
}
