/*
 * Drives the naming view shown before a scan. The subject, year, month/season and checkbox
 * properties read and write ConfigManager directly, and labelFileNamePreview is re-announced
 * whenever the subject, the year or any config setting changes. OnClickStartScanning stores a new
 * subject or year in the custom lists, then starts the scan job and switches the scan window to
 * its progress view. Dispose detaches the constructor's handlers; the config event is static, so
 * without Dispose the instance stays subscribed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using FastFotoCore;
using FastFotoCore.Config;
using FastFotoCore.Localization;
using FastFotoCore.ScanJob;
using FastFotoCore.Ui;
using FastFotoWin.ViewModel.Core;
using FastFotoWin.ViewModel.DateComponents;

namespace FastFotoWin.ViewModel
{
    /// <summary>
    /// Before scanning, the photos' name: subject, year and month or season, written into
    /// ConfigManager's photo prefix, with a preview of the file name; then the scan starts.
    /// </summary>
    public class ViewModelScanNameFile : ViewModelBase, IDisposable
    {

        public ViewModelScanNameFile(Page page)
        {
            year = new Year();
            monthAndSeason = new MonthAndSeason();
            // A year change can alter which months or seasons apply, so monthAndSeason is updated
            // before the preview is re-announced.
            year.PropertyChanged += OnYearChanged;
            ConfigManager.eventOnConfigChanged += OnConfigChanged;
            buttonStartScanning = new RelayCommand(OnClickStartScanning);
        }

        public Year year { get; }
        public MonthAndSeason monthAndSeason { get; }
        public RelayCommand buttonStartScanning { get; }

        public IEnumerable<string> subjects => ConfigManager.photoPrefixCustomSubjects;

        public string subject
        {
            // The stored subject may contain underscores, and these are shown as spaces. The
            // setter stores the text as typed, with null becoming an empty string, so reading a
            // value back does not always return what was set.
            get { return ConfigManager.photoPrefixSubject.Replace("_", " "); }
            set
            {
                ConfigManager.photoPrefixSubject = value ?? string.Empty;
                // The preview depends on the subject, so it is re-announced here as well as
                // through the config event.
                OnPropertyChanged(nameof(labelFileNamePreview));
            }
        }

        public bool shouldCreateCustomSubfolder
        {
            get { return ConfigManager.shouldCreateCustomSubfolder; }
            set { ConfigManager.shouldCreateCustomSubfolder = value; }
        }

        public bool shouldNotShowAgain
        {
            // The checkbox holds the inverse of the config flag: checking "don't show again"
            // stores false.
            get { return !ConfigManager.shouldShowViewNameFile; }
            set { ConfigManager.shouldShowViewNameFile = !value; }
        }

        /// <summary>
        /// The example name is built by ConfigManager from the current prefix settings, so this
        /// property only forwards it.
        /// </summary>
        public string labelFileNamePreview => ConfigManager.labelTextFilenameExample;

        public string labelHeader => LocalizationManager.GetLocalizedString("label_name_your_photos");
        public string labelSubject => LocalizationManager.GetLocalizedString("label_subject");
        public string labelCreateSubfolder => LocalizationManager.GetLocalizedString("checkbox_create_subfolder");
        public string labelNotShowAgain => LocalizationManager.GetLocalizedString("checkbox_dont_show_again");
        public string labelButtonStartScanning => LocalizationManager.GetLocalizedString("button_scan");
        public string labelInstruction => LocalizationManager.GetLocalizedString("instruction_for_scanning");

        public void Dispose()
        {
            year.PropertyChanged -= OnYearChanged;
            ConfigManager.eventOnConfigChanged -= OnConfigChanged;
        }

        private void OnYearChanged(object sender, PropertyChangedEventArgs args)
        {
            monthAndSeason.UpdateProperty();
            OnPropertyChanged(nameof(labelFileNamePreview));
        }

        private void OnConfigChanged()
        {
            OnPropertyChanged(nameof(labelFileNamePreview));
        }

        /// <summary>
        /// Remembers a new subject and year for the next time, then starts the scan job.
        /// </summary>
        private void OnClickStartScanning()
        {
            var photoSubject = ConfigManager.photoPrefixSubject;
            // An empty subject is never stored, and one already in the list is not stored again.
            // For example, a subject that is already in photoPrefixCustomSubjects is not saved a
            // second time.
            if (!string.IsNullOrEmpty(photoSubject) && !ConfigManager.photoPrefixCustomSubjects.Contains(photoSubject))
                ConfigManager.SavePhotoPrefixCustomSubject(photoSubject);
            var photoYear = ConfigManager.photoPrefixYear;
            // A year is compared against year.allYears rather than a config list, so a year the
            // selector already offers is not saved as custom.
            if (!string.IsNullOrEmpty(photoYear) && !year.allYears.Contains(photoYear))
                ConfigManager.SavePhotoPrefixCustomYear(photoYear);

            // StartScanJob returning null is taken to mean that no job started, and in that case
            // the view stays on the naming page.
            if (ScanJob.StartScanJob() != null)
                UiManager.instance.ShowView(UiViewName.viewScanProgress, UiWindowName.windowScan);
        }
    }
}
