/*
 * Acts as the view model behind the main photo window, exposing commands, localized labels, filter
 * colors and panel visibility to WindowMain bindings. Selection changes in photosListBox are
 * debounced by a short WinForms timer and handled in one pass that picks the preview photo, guards
 * an active crop, and raises onSelectedFotoChange to the editor, sharing and uploader components
 * subscribed in the constructor. The _displayFotoTypes list is the shared filter state: the
 * view-type command edits it, each Photo applies it to itself, and the four label color getters
 * read it. The configured folder is browsed at construction and again each time the application is
 * activated.
 */
using FastFotoCore;
using FastFotoCore.Config;
using FastFotoCore.ErrorMessageDialog;
using FastFotoCore.Localization;
using FastFotoCore.Ui;
using FastFotoWin.Model;
using FastFotoWin.Model.Data;
using FastFotoWin.View;
using FastFotoWin.ViewModel.Core;
using FastFotoWin.ViewModel.MainWindowComponents;
using FastFotoWin.ViewModel.MainWindowComponents.Enum;
using FastFotoWin.ViewModel.MainWindowComponents.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FastFotoWin.ViewModel
{
    public partial class ViewModelMainWindow : ViewModelBase
    {
        /// <summary>
        /// Signature of onSelectedFotoChange, which carries the enabled selected photos and the
        /// photo being previewed, or null when there is none.
        /// </summary>
        public delegate void SelectionChangeDelegate(object sender, MainWindowComponents.Core.FotoSelectionChangedArgs args);

        /// <summary>
        /// Limit for the warning banner: fotoLimitWarningMessageVisibility shows it only when the
        /// collection holds strictly more photos than this, so exactly 1000 stays hidden.
        /// </summary>
        const int _warningFotoCount = 1000;
        private PhotoCollection _photoCollection;

        private WindowMain _windowMain;
        /// <summary>
        /// Active view filters; it starts as { All } and is changed only by OnClickChangeViewType,
        /// and it may become empty.
        /// </summary>
        private List<DisplayFotoType> _displayFotoTypes;
        private string _folderPath;
        private ObservableCollection<ComboBoxItem> _sortTypeCollection;
        private ComboBoxItem _currestSortType;
        /// <summary>
        /// Defaults to ButtonsPanel.Main, the enum's first member, so at startup the main buttons
        /// and Help are visible and Back is collapsed.
        /// </summary>
        private ButtonsPanel _currentVisiblePanel;
        private System.Windows.Controls.Primitives.ScrollBar _scrollBar;
        private readonly Color _colorFilterEnable = Color.FromRgb(0, 120, 215);
        private readonly Color _colorFilterDisable = Color.FromRgb(153, 153, 153);
        private PreviewDragScroll _previewDragScroll;
        /// <summary>
        /// Photo previewed after the last completed selection pass; it is compared with the new
        /// choice to detect leaving a photo while cropping, and it is what gets reselected if the
        /// user declines to drop the crop.
        /// </summary>
        private object _lastSelectedFoto;
        /// <summary>
        /// Debounce timer for list selection: OnPhotoSelectionChange starts it and its Tick runs
        /// PhotoSelectionChangeCompleted, which stops it again, so it acts as a one-shot delay of
        /// _timerInterval milliseconds.
        /// </summary>
        private System.Windows.Forms.Timer _photoSelectionTimer;
        private int _timerInterval = 5;

        public event SelectionChangeDelegate onSelectedFotoChange;
        public MainWindowComponents.FotoEditor fotoEditor { get; }
        public MainWindowComponents.FotoSharing fotoSharing { get; }
        public MainWindowComponents.FotoUploader fotoUploader { get; }

        public RelayCommand<object> changeViewType { get; private set; }
        public RelayCommand buttonScan { get; private set; }
        public RelayCommand buttonBack { get; private set; }
        public RelayCommand buttonShare { get; private set; }
        public RelayCommand buttonUpload { get; private set; }
        public RelayCommand buttonEdit { get; private set; }
        public RelayCommand buttonDelete { get; private set; }
        public RelayCommand buttonHelp { get; private set; }
        public RelayCommand buttonScanAndMore { get; private set; }
        public RelayCommand buttonSettings { get; private set; }
        public RelayCommand buttonSelectFolder { get; private set; }
        public RelayCommand buttonZoomOut { get; private set; }
        public RelayCommand buttonZoomIn { get; private set; }

        public PhotoCollection photoCollection
        {
            get { return _photoCollection; }
            private set
            {
                _photoCollection = value;
                OnPropertyChanged("photoCollection");
            }
        }

        /// <summary>
        /// Returns a fresh brush on every read, blue-toned when Original is among the active
        /// filters; the four color getters are re-read only because OnClickChangeViewType raises
        /// their change notifications.
        /// </summary>
        public Brush labelOriginalColor
        {
            get
            {
                Color color = _colorFilterDisable;
                if (_displayFotoTypes.Contains(DisplayFotoType.Original))
                {
                    color = _colorFilterEnable;
                }
                return new SolidColorBrush(color);
            }
        }

        public Brush labelEnchancedColor
        {
            get
            {
                Color color = _colorFilterDisable;
                if (_displayFotoTypes.Contains(DisplayFotoType.Enchanced))
                {
                    color = _colorFilterEnable;
                }
                return new SolidColorBrush(color);
            }
        }

        public Brush labelBacksideColor
        {
            get
            {
                Color color = _colorFilterDisable;
                if (_displayFotoTypes.Contains(DisplayFotoType.Backside))
                {
                    color = _colorFilterEnable;
                }
                return new SolidColorBrush(color);
            }
        }

        public Brush labelAllColor
        {
            get
            {
                Color color = _colorFilterDisable;
                if (_displayFotoTypes.Contains(DisplayFotoType.All))
                {
                    color = _colorFilterEnable;
                }
                return new SolidColorBrush(color);
            }
        }

        public string folderPathPreview
        {
            get { return _folderPath; }
            set { _folderPath = value; OnPropertyChanged("folderPathPreview"); }
        }
        /// <summary>
        /// Built on first read from Enum.GetNames, so item order matches SortFotoType's declaration
        /// order, which OnSortDropdownClosed relies on when it casts the combo index back to the
        /// enum. Each label key is "sort_type_" plus the lowercased member name, so a member named
        /// X would use "sort_type_x".
        /// </summary>
        public ObservableCollection<ComboBoxItem> sortTypeCollection
        {
            get
            {
                if (_sortTypeCollection == null)
                {
                    _sortTypeCollection = new ObservableCollection<ComboBoxItem>();

                    foreach (string sortType in Enum.GetNames(typeof(SortFotoType)))
                    {
                        _sortTypeCollection.Add(new ComboBoxItem() { Content = LocalizationManager.GetLocalizedString(string.Format("sort_type_{0}", sortType.ToLower())) });
                    }

                    // Only when no sort item has been chosen yet does the first item become the
                    // current one; an existing choice is left as it is.
                    if(currestSortType == null)
                    {
                        _currestSortType = _sortTypeCollection[0];
                    }
                }

                return _sortTypeCollection;
            }
        }

        /// <summary>
        /// The setter raises no change notification.
        /// </summary>
        public ComboBoxItem currestSortType
        {
            get { return _currestSortType; }
            set { _currestSortType = value; }
        }

        public Visibility mainButtonVisibility
        {
            get
            {
                if (_currentVisiblePanel == ButtonsPanel.Main)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility shareButtonVisibility
        {
            get
            {
                if (_currentVisiblePanel == ButtonsPanel.Share)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility uploadButtonVisibility
        {
            get
            {
                if (_currentVisiblePanel == ButtonsPanel.Upload)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility editButtonVisibility
        {
            get
            {
                if (_currentVisiblePanel == ButtonsPanel.Edit)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Back is shown on every panel except Main, while Help is hidden only on Edit.
        /// </summary>
        public Visibility buttonBackVisibility
        {
            get
            {
                if (_currentVisiblePanel == ButtonsPanel.Main)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public Visibility buttonHelpVisibility
        {
            get
            {
                if (_currentVisiblePanel == ButtonsPanel.Edit)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public Visibility fotoLimitWarningMessageVisibility
        {
            get
            {
                // A null collection counts as no photos, so the warning stays collapsed before any
                // folder has been browsed.
                if (photoCollection == null || photoCollection.Count <= _warningFotoCount)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public string labelHeader
        {
            get { return LocalizationManager.GetLocalizedString("mivolix_fastfoto"); }
        }

        public string labeTooltipEditText
        {
            get { return LocalizationManager.GetLocalizedString("label_tooltip_edit_text"); }
        }

        public string labelParagraphOne
        {
            get { return LocalizationManager.GetLocalizedString("place_your_photos"); }
        }

        public string labelParagraphTwo
        {
            get { return LocalizationManager.GetLocalizedString("set_the_edge"); }
        }

        public string labelParagraphThree
        {
            get { return LocalizationManager.GetLocalizedString("extend_the_tray"); }
        }

        public string labelParagraphFour
        {
            get { return LocalizationManager.GetLocalizedString("press_the_blue_button"); }
        }

        public string labeTooltipUploadText
        {
            get { return LocalizationManager.GetLocalizedString("label_tooltip_text_upload"); }
        }

        public string labeTooltipShareText
        {
            get { return LocalizationManager.GetLocalizedString("label_tooltip_text_share"); }
        }

        public string labelHelp
        {
            get { return LocalizationManager.GetLocalizedString("help"); }
        }

        public string labelScandAndMore
        {
            get { return LocalizationManager.GetLocalizedString("button_scan_and_more"); }
        }

        public string labelButtonScan
        {
            get { return LocalizationManager.GetLocalizedString("button_scan"); }
        }

        public string labelButtonShare
        {
            get { return LocalizationManager.GetLocalizedString("button_share"); }
        }

        public string labelButtonUpload
        {
            get { return LocalizationManager.GetLocalizedString("button_upload"); }
        }

        public string labelButtonEdit
        {
            get { return LocalizationManager.GetLocalizedString("button_edit"); }
        }

        public string labelButtonDelete
        {
            get { return LocalizationManager.GetLocalizedString("button_delete"); }
        }

        public string labelButtonScanAndMore
        {
            get { return LocalizationManager.GetLocalizedString("button_scan_and_more"); }
        }

        public string labelButtonSettings
        {
            get { return LocalizationManager.GetLocalizedString("settings"); }
        }

        public string labelButtonBack
        {
            get { return LocalizationManager.GetLocalizedString("button_back"); }
        }

        public string labelViewScannedFoto
        {
            get { return LocalizationManager.GetLocalizedString("view_you_scanned_foto"); }
        }

        public string labelSortby
        {
            get { return LocalizationManager.GetLocalizedString("sort_by"); }
        }

        public string labelView
        {
            get { return LocalizationManager.GetLocalizedString("view"); }
        }

        public string labelAll
        {
            get { return LocalizationManager.GetLocalizedString("all"); }
        }

        public string labelOriginal
        {
            get { return LocalizationManager.GetLocalizedString("desktop_original"); }
        }

        public string labelEnhanced
        {
            get { return LocalizationManager.GetLocalizedString("desktop_enhanced"); }
        }

        public string labelBackside
        {
            get { return LocalizationManager.GetLocalizedString("desktop_backside"); }
        }

        public string labelFotoLimit
        {
            // A trailing space is appended so the text can sit directly before the button label in
            // the view.
            get { return LocalizationManager.GetLocalizedString("label_warning_message") + " "; }
        }

        public string buttonWarningMessage
        {
            // Reuses the "settings" string, so the warning's button reads the same as the Settings
            // button.
            get { return LocalizationManager.GetLocalizedString("settings"); }
        }

        /// <summary>
        /// Reads the photo shown in the preview, which PhotoSelectionChangeCompleted sets as
        /// previewImage's DataContext. Without a photo or date tag only the localized prefix is
        /// returned; with a date of 7 March 2021 the result is the prefix followed by "2021-3-7 ",
        /// with no zero padding and a trailing space.
        /// </summary>
        public string labelDateTaken
        {
            get
            {
                string dateToDisplay = string.Format("{0}", LocalizationManager.GetLocalizedString("date_taken"));

                Photo currentDisplayedPhoto = _windowMain.previewImage.DataContext as Photo;
                if (currentDisplayedPhoto != null)
                {
                    if (currentDisplayedPhoto.dateTag.HasValue)
                    {
                        dateToDisplay = string.Format("{0} {1}-{2}-{3} ", LocalizationManager.GetLocalizedString("date_taken"), currentDisplayedPhoto.dateTag.Value.Year, currentDisplayedPhoto.dateTag.Value.Month, currentDisplayedPhoto.dateTag.Value.Day);
                    }
                }

                return dateToDisplay;
            }
        }

        /// <summary>
        /// Counts only enabled photos, both in the collection and among the list box selection, and
        /// fills the localized format as {0} total, {1} selected, {2} and {3} plural suffixes. For
        /// 5 enabled photos with 1 selected the arguments are 5, 1, "s", ""; a count of 0 or 1 gets
        /// no suffix.
        /// </summary>
        public string selectedPhotoCount
        {
            get
            {
                string message = "";
                if (photoCollection != null)
                {
                    string messageFormat = LocalizationManager.GetLocalizedString("selected_photos_count");
                    string pluralSymbol = "s";

                    int countAllFoto = photoCollection.Where(p => p.isFotoEnabled == true).Count();
                    int countSelectedFoto = _windowMain.photosListBox.SelectedItems.Cast<Photo>().Where(p => p.isFotoEnabled == true).Count();

                    message = string.Format(messageFormat, countAllFoto, countSelectedFoto, countAllFoto > 1 ? pluralSymbol : "", countSelectedFoto > 1 ? pluralSymbol : "");
                }

                return message;
            }
        }

        #region Constructor
        /// <summary>
        /// Components are created and subscribed to onSelectedFotoChange first, so a selection pass
        /// reaches the editor, sharing and uploader in that order. The timer and _displayFotoTypes
        /// must exist before BrowseFolder runs and before Activated is hooked, since selection
        /// handling and filtering read them.
        /// </summary>
        public ViewModelMainWindow(WindowMain windowMain)
        {
            _previewDragScroll = new PreviewDragScroll(windowMain);
            LocalizationManager.eventLanguageChanged += OnLocalizationChange;
            fotoEditor = new MainWindowComponents.FotoEditor(windowMain.photosListBox, windowMain, _previewDragScroll);
            onSelectedFotoChange += fotoEditor.OnFotoSelectionChange;
            fotoSharing = new MainWindowComponents.FotoSharing();
            onSelectedFotoChange += fotoSharing.OnFotoSelectionChange;
            fotoUploader = new MainWindowComponents.FotoUploader();
            onSelectedFotoChange += fotoUploader.OnFotoSelectionChange;
            folderPathPreview = ConfigManager.actualPathToSavePhoto;

            _windowMain = windowMain;
            _windowMain.photosListBox.SelectionChanged += OnPhotoSelectionChange;
            fotoEditor.onDateTagChange += OnDateTagChanged;

            // Delete is enabled only while at least one enabled photo is selected; RelayCommand
            // re-evaluates this predicate rather than caching it.
            Func<bool> isPhotoSelected = () => { return _windowMain.photosListBox.SelectedItems.Cast<Photo>().Any(p => p.isFotoEnabled == true); };

            changeViewType = new RelayCommand<object>(OnClickChangeViewType);
            buttonScan = new RelayCommand(OnClickScan);
            // Back is disabled while a crop is in progress, so the editor panel cannot be left
            // with an unfinished crop.
            buttonBack = new RelayCommand(OnClickBack, () => !fotoEditor.isCropEnable);
            buttonShare = new RelayCommand(OnClickShare);
            buttonUpload = new RelayCommand(OnClickButtonUpload);
            buttonEdit = new RelayCommand(OnClickButtonEdit);
            buttonHelp = new RelayCommand(OnClickButtonHelp);
            buttonScanAndMore = new RelayCommand(OnClickScanAndMore);
            buttonSettings = new RelayCommand(OnClickSettings);
            buttonSelectFolder = new RelayCommand(OnClickSelectFolder);
            buttonDelete = new RelayCommand(OnClickDelete, isPhotoSelected);
            buttonZoomIn = new RelayCommand(OnClickZoomIn);
            buttonZoomOut = new RelayCommand(OnClickZoomOut);

            _windowMain.comboSortType.DropDownClosed += OnSortDropdownClosed;

            _displayFotoTypes = new List<DisplayFotoType>() { DisplayFotoType.All };

            _photoSelectionTimer = new System.Windows.Forms.Timer();
            _photoSelectionTimer.Interval = _timerInterval;
            _photoSelectionTimer.Tick += PhotoSelectionChangeCompleted;

            BrowseFolder(folderPathPreview);
            Application.Current.Activated += OnApplicationActivated;
        }
        #endregion

        /// <summary>
        /// Stopping first makes each timer start yield exactly one pass. The previewed photo is the
        /// last enabled photo in SelectedItems; disabled photos are ignored, so selecting only
        /// disabled ones previews nothing.
        /// </summary>
        private void PhotoSelectionChangeCompleted(object sender, EventArgs e)
        {
            _photoSelectionTimer.Stop();

            //Handle selection change
            object selectedItem = null;
            List<Photo> selectedFotos = new List<Photo>(0);
            if (_windowMain.photosListBox.SelectedItems.Count > 0)
            {
                selectedFotos = _windowMain.photosListBox.SelectedItems.Cast<Photo>().ToList();
                selectedFotos = selectedFotos.Where(p => p.isFotoEnabled == true).ToList();

                if (selectedFotos.Any() == true)
                {
                    selectedItem = selectedFotos.Last();
                }
            }

            // Leaving a photo during a crop asks the user only when the cropped photo still
            // exists. Cancel reselects it; that raises SelectionChanged again, and on the next
            // pass the chosen item equals _lastSelectedFoto, so the dialog is not shown twice. Any
            // other answer, or a deleted photo, drops the crop.
            if (fotoEditor.isCropEnable && selectedItem != _lastSelectedFoto)
            {
                if (photoCollection.Contains(_lastSelectedFoto) == true)//Prevent if the foto as been deleted
                {
                    if (ViewModelDialogCancel.ShowDialog(UiWindowName.windowCancel, DialogCancelType.CancelCrop) == MessageBoxResult.Cancel)
                    {
                        selectedItem = _lastSelectedFoto;
                        _windowMain.photosListBox.SelectedItem = selectedItem;
                    }
                    else
                    {
                        fotoEditor.CancelCrop();
                    }
                }
                else
                {
                    fotoEditor.CancelCrop();
                }
            }

            _lastSelectedFoto = selectedItem;
            _windowMain.previewImage.DataContext = selectedItem;
            if (onSelectedFotoChange != null)
            {
                // Listeners get the photo only when it is valid, and the zoom slider resets to 1
                // for it; otherwise they receive null with the same selected list, so they can
                // still act on a multi-selection.
                if (selectedItem != null && (selectedItem as Photo).isValidPhoto == true)
                {
                    _windowMain.scaleSlider.Value = 1;
                    onSelectedFotoChange(this, new MainWindowComponents.Core.FotoSelectionChangedArgs(
                        selectedFotos,
                        selectedItem as Photo));
                }
                else
                {
                    onSelectedFotoChange(this, new MainWindowComponents.Core.FotoSelectionChangedArgs(
                        selectedFotos,
                        null));
                }
            }

            // Runs after the listeners have been notified, so the editor sees the new selection
            // first.
            fotoEditor.UpdateCache(false);

            //Handle global UI update
            OnPropertyChanged("fotoLimitWarningMessageVisibility");
            OnPropertyChanged("selectedPhotoCount");
            OnPropertyChanged("labelDateTaken");
        }

        /// <summary>
        /// Routes through the debounced path with null arguments, the same way as a user selection.
        /// </summary>
        private void OnRemovePhotosCompleted(object sender, EventArgs e)
        {
            OnPhotoSelectionChange(null, null);
        }

        /// <summary>
        /// Dispatcher.Invoke runs the selection on the UI thread, since the list box may only be
        /// touched there; setting index 0 raises SelectionChanged and so starts the normal preview
        /// pass.
        /// </summary>
        private void OnFirstPhotoAdded(object sender, EventArgs e)
        {
            //Thread problem
            Application.Current.Dispatcher.Invoke(() =>
            {
                return _windowMain.photosListBox.SelectedIndex = 0;
            });
        }

        /// <summary>
        /// On any change that leaves items in the collection, only the last photo gets the current
        /// filters applied, and the count, warning and date labels are refreshed.
        /// </summary>
        private void OnPhotoCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (photoCollection?.Count > 0)
            {
                photoCollection.Last().UpdateFotoVisibility(_displayFotoTypes);
                OnPropertyChanged("fotoLimitWarningMessageVisibility");
                OnPropertyChanged("selectedPhotoCount");
                OnPropertyChanged("labelDateTaken");
            }
        }

        /// <summary>
        /// While a pass is pending, further calls only reassign the interval and return, so a burst
        /// of SelectionChanged events collapses into one PhotoSelectionChangeCompleted.
        /// </summary>
        private void OnPhotoSelectionChange(object sender, SelectionChangedEventArgs e)
        {
            //Prevent too many calls
            if (_photoSelectionTimer.Enabled == true)
            {
                _photoSelectionTimer.Interval = _timerInterval;
                return;
            }

            _photoSelectionTimer.Start();
        }

        /// <summary>
        /// Calls BrowseFolder with the current folder every time the application window is
        /// activated.
        /// </summary>
        private void OnApplicationActivated(object sender, EventArgs e)
        {
            BrowseFolder(folderPathPreview);
        }

        /// <summary>
        /// Checks the scanner connection with the configured detection delay before launching a
        /// scan; if no device is found, a localized error dialog is shown instead.
        /// </summary>
        private void OnClickScan()
        {
            ScannerDetectorWin scanner = new ScannerDetectorWin(ConfigConstant.delayDeviceDetectionInterval);
            if (scanner.IsDeviceConnected() == true)
            {
                LaunchUtility.StartScan();
            }
            else
            {
                ErrorMessageDialog.Show(LocalizationManager.GetLocalizedString("cannot_comunicate_with_scanner"));
            }
        }

        /// <summary>
        /// All is exclusive: clicking it when active empties the filters, otherwise it replaces
        /// them. Any other type first drops All, then toggles itself. From { All }, clicking
        /// Original gives { Original }, clicking Backside then gives { Original, Backside }, and
        /// clicking Original again gives { Backside }.
        /// </summary>
        private void OnClickChangeViewType(object viewType)
        {
            DisplayFotoType fotoType;
            Enum.TryParse(viewType.ToString(), out fotoType);

            if (fotoType == DisplayFotoType.All)
            {
                if (_displayFotoTypes.Contains(fotoType))
                {
                    _displayFotoTypes.Clear();
                }
                else
                {
                    _displayFotoTypes.Clear();
                    _displayFotoTypes.Add(fotoType);
                }
            }
            else
            {
                if (_displayFotoTypes.Contains(DisplayFotoType.All))
                {
                    _displayFotoTypes.Remove(DisplayFotoType.All);
                }

                if (_displayFotoTypes.Contains(fotoType))
                {
                    _displayFotoTypes.Remove(fotoType);
                }
                else
                {
                    _displayFotoTypes.Add(fotoType);
                }
            }

            // Photos are updated before the color notifications, so the list and the filter labels
            // change together.
            UpdateFotoVisibility();

            OnPropertyChanged("labelOriginalColor");
            OnPropertyChanged("labelEnchancedColor");
            OnPropertyChanged("labelBacksideColor");
            OnPropertyChanged("labelAllColor");

            Log.Debug("main_window", "View changed");
        }

        /// <summary>
        /// Reapplies the filters to every photo, then forces a selection pass, because a selected
        /// photo may now be hidden and the preview and counts must follow.
        /// </summary>
        private void UpdateFotoVisibility()
        {
            foreach (Photo foto in _photoCollection)
            {
                foto.UpdateFotoVisibility(_displayFotoTypes);
            }
            OnPhotoSelectionChange(null, null);//force reselect
        }

        /// <summary>
        /// Clears the stored scan start time, then sorts on a thread-pool task so the UI thread
        /// stays free during the sort.
        /// </summary>
        private void SortFoto(SortFotoType sortBy)
        {
            ConfigManager.timeStartScanning = null;
            Task.Factory.StartNew(() => { photoCollection.Sort(sortBy); });
        }

        /// <summary>
        /// Opens the folder picker at the nearest existing folder. If the root of the current path
        /// exists, the loop walks up parents: for "D:\Photos\2020\Gone" where only "D:\Photos"
        /// exists, it stops there. If the root itself is gone, the save path is reset and the
        /// picker opens at the root save path.
        /// </summary>
        private void OnClickSelectFolder()
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();

            string currentSelectedPath = folderPathPreview;
            DirectoryInfo currentSelectedFolder = new DirectoryInfo(currentSelectedPath);

            if (currentSelectedFolder.Root.Exists == true)
            {
                while (System.IO.Directory.Exists(currentSelectedPath) == false)
                {
                    currentSelectedPath = new DirectoryInfo(currentSelectedPath).Parent?.FullName;
                }
            }
            else
            {
                ConfigManager.ResetPathToSavePhoto();
                currentSelectedPath = ConfigManager.rootPathToSavePhoto;
            }

            dialog.SelectedPath = currentSelectedPath;
            // Cancel leaves the current folder unchanged.
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                BrowseFolder(dialog.SelectedPath);
            }
            // The dialog is disposed after either answer.
            dialog.Dispose();
        }

        private void OnClickButtonHelp()
        {
            // Hands the help address to the operating system shell, which opens it with the
            // default handler.
            System.Diagnostics.Process.Start(ConfigConstant.urlHelp);
        }

        private void OnClickScanAndMore()
        {
            FastFotoCore.Ui.UiManager.instance.ShowWindow(UiWindowName.windowScanAndMore);
        }

        private void OnClickSettings()
        {
            FastFotoCore.Ui.UiManager.instance.ShowWindow(UiWindowName.windowSettings);
        }

        /// <summary>
        /// PropertyChangedAll makes every binding re-read, so all localized labels pick up the new
        /// language, and dropping the collection makes the sort items rebuild with translated text.
        /// The index is saved first because rebuilding the items resets the combo selection.
        /// </summary>
        private void OnLocalizationChange()
        {
            //Preserve sorting combostate
            int indexSort = _windowMain.comboSortType.SelectedIndex;

            //Clear currest comboitem to force update ui
            _sortTypeCollection = null;
            PropertyChangedAll(this);

            //Re-apply sorting combostate
            _windowMain.comboSortType.SelectedIndex = indexSort;
        }

        /// <summary>
        /// Share, Back, Upload and Edit only change which button panel is visible; the panel's own
        /// actions live in the component objects.
        /// </summary>
        private void OnClickShare()
        {
            SwitchButtonPanel(ButtonsPanel.Share);
        }

        private void OnClickBack()
        {
            SwitchButtonPanel(ButtonsPanel.Main);
        }

        private void OnClickButtonUpload()
        {
            SwitchButtonPanel(ButtonsPanel.Upload);
        }

        private void OnClickButtonEdit()
        {
            SwitchButtonPanel(ButtonsPanel.Edit);
        }

        /// <summary>
        /// Takes a snapshot of the enabled selected photos before anything runs, so later selection
        /// changes cannot alter what is removed. After confirmation with that count, removal runs
        /// on a named background thread with the progress window as its reporter, and the progress
        /// window is then shown with the same count. Both cancel callbacks set the same captured
        /// isCancelRequested flag.
        /// </summary>
        private void OnClickDelete()
        {
            Log.Debug("main_window", "Delete foto");
            List<Photo> fotoToDelete = _windowMain.photosListBox.SelectedItems.Cast<Photo>().Where(p => p.isFotoEnabled == true).ToList();
            bool isCancelRequested = false;
            if (fotoToDelete.Count > 0 && ViewModelDialogCancel.ShowDialog(UiWindowName.windowCancel, DialogCancelType.CancelDeletePhoto, fotoToDelete.Count) == MessageBoxResult.Yes)
            {
                FastFotoCore.Ui.UiInterface.IProgressable windowEnchanceProgress = (FastFotoCore.Ui.UiManager.instance.GetWindow(UiWindowName.windowEnchancementProgress) as FastFotoCore.Ui.UiInterface.IProgressable);
                // Set before the remove thread starts, so the flag is already visible while
                // removal runs.
                LaunchUtility.isPhotoDeleting = true;
                new Thread(new ThreadStart(() =>
                {
                    FotoUtil.RemoveFoto(photoCollection, fotoToDelete, windowEnchanceProgress, () => { isCancelRequested = true; });
                }))
                {
                    Name = "Remove thread"
                }.Start();

                FastFotoCore.Ui.UiManager.instance.ShowWindow(UiWindowName.windowEnchancementProgress,
                    fotoToDelete.Count,
                    new Action(() => { isCancelRequested = true; }),
                    "mivolix_fastfoto",
                    "deleting_progress_header_text");
            }
        }

        /// <summary>
        /// Steps by the slider's LargeChange; WPF RangeBase keeps Value within Minimum and Maximum,
        /// so repeated clicks stop at the ends.
        /// </summary>
        private void OnClickZoomOut()
        {
            _windowMain.scaleSlider.Value -= _windowMain.scaleSlider.LargeChange;
        }

        private void OnClickZoomIn()
        {
            _windowMain.scaleSlider.Value += _windowMain.scaleSlider.LargeChange;
        }

        /// <summary>
        /// Sorting happens when the dropdown closes, using the selected index as the SortFotoType
        /// value, which matches because the items were built in enum order.
        /// </summary>
        private void OnSortDropdownClosed(object sender, EventArgs e)
        {
            SortFoto((SortFotoType)_windowMain.comboSortType.SelectedIndex);
        }

        /// <summary>
        /// Exactly one panel is visible at a time. Every visibility getter depends on
        /// _currentVisiblePanel, so all of them are notified together.
        /// </summary>
        private void SwitchButtonPanel(ButtonsPanel panel)
        {
            _currentVisiblePanel = panel;

            OnPropertyChanged("mainButtonVisibility");
            OnPropertyChanged("shareButtonVisibility");
            OnPropertyChanged("uploadButtonVisibility");
            OnPropertyChanged("editButtonVisibility");
            OnPropertyChanged("buttonHelpVisibility");
            OnPropertyChanged("buttonBackVisibility");
        }

        /// <summary>
        /// The editor raises this when a photo's date tag changes, so the date label can refresh
        /// without waiting for a selection pass.
        /// </summary>
        private void OnDateTagChanged()
        {
            OnPropertyChanged("labelDateTaken");
        }

        /// <summary>
        /// Main must stay the first member, because the default value of _currentVisiblePanel is
        /// what makes the main panel visible at startup.
        /// </summary>
        private enum ButtonsPanel
        {
            Main,
            Share,
            Upload,
            Edit
        }
    }
}
