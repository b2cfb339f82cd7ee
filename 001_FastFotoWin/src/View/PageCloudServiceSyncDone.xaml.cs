/*
 * Shows a sync-finished page for a cloud service, choosing its view model type by the service name
 * given as the first Show argument.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;
using FastFotoWin.ViewModel;
using FastFotoWin.ViewModel.GoogleDrive;

namespace FastFotoWin.View
{
    [AttView(UiViewName.viewCloudServiceSyncDone)]
    public partial class PageCloudServiceSyncDone : Page, IView
    {
        private readonly Dictionary<string, Type> _dictViewModelTypes = new Dictionary<string, Type>
        {
            {CloudServiceName.dropbox, typeof(ViewModelDropboxSyncDone)},
            {CloudServiceName.googleDrive, typeof(ViewModelGoogleDriveSyncDone)}
        };

        public PageCloudServiceSyncDone()
        {
            InitializeComponent();
        }

        public void Show(params object[] parameters)
        {
            // A new view model is built on each Show; a name missing from the map throws
            // KeyNotFoundException, so only the two listed services work.
            DataContext = Activator.CreateInstance(_dictViewModelTypes[(string)parameters[0]]);
        }
    }
}
