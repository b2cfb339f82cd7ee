using System;
using System.Collections.ObjectModel;
using System.Windows;

using FastFotoCore;
using FastFotoCore.Config;
using FastFotoCore.Localization;

using FastFotoWin.ViewModel.Core;

namespace FastFotoWin.ViewModel.DateComponents
{
    /// <summary>
    /// View model corresponding to Year.xaml
    /// </summary>
    public class Year : ViewModelBase
    {
        #region member variables, properties

        // Separator displayed in list box between decades and years
        private const string _separator = "";

        /// <summary>
        /// Rebuilt only when the view model is constructed, so the list reflects config and the
        /// current year at that moment.
        /// </summary>
        public ObservableCollection<string> allYears
        {
            get { return _allYears; }
        }
        private ObservableCollection<string> _allYears;

        /// <summary>
        /// Hidden rather than Collapsed, so the hint keeps its layout space and the layout does not
        /// jump when it appears.
        /// </summary>
        public Visibility visibilityHintWrongYear { get { return _shouldShowHint ? Visibility.Visible : Visibility.Hidden; } }
        public bool shouldShowHint
        {
            get { return _shouldShowHint; }
            set
            {
                _shouldShowHint = value;
                OnPropertyChanged("visibilityHintWrongYear");
            }
        }
        private bool _shouldShowHint;

        // Indicates whether selected year should be saved to config or not
        private bool _shouldSetToConfig;

        public string selectedYear
        {
            get { return _selectedYear; }
            set
            {
                _selectedYear = value;

                // The parameterless constructor turns saving on; pass false to edit a year without
                // touching config.
                if (_shouldSetToConfig)
                {
                    // An invalid entry clears the saved prefix year instead of keeping the
                    // previous value.
                    ConfigManager.photoPrefixYear = StringUtility.IsYearValid(value) ? value : string.Empty;
                }

                OnPropertyChanged("selectedYear");
                // The hint waits until at least four characters are typed, so partial input like
                // "19" shows no error.
                shouldShowHint = !string.IsNullOrEmpty(value) && value.Length >= 4 && !StringUtility.IsYearValid(value);
            }
        }
        private string _selectedYear;

        #endregion member variables, properties


        #region methods
        /// <summary>
        /// Constructor
        /// </summary>
        public Year() : this(true)
        {
            
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="shouldSetToConfig"> whether selected year should be saved to config or not </param>
        public Year(bool shouldSetToConfig)
        {
            _shouldSetToConfig = shouldSetToConfig;
            RecreateYearsList();
        }

        /// <summary>
        /// Creates list of years, which is shown under year drop down box
        /// </summary>
        private void RecreateYearsList()
        {
            // A new collection replaces any previous one without a change notification for
            // allYears.
            _allYears = new ObservableCollection<string>();

            int currentYear = DateTime.Now.Year;
            // Goes from newest to oldest. For 2024 the list starts "2020s", "2024" … "2020",
            // separator, "2010s", and ends with "1900s", "1909" … "1900", with no separator after
            // 1900.
            for (int i = currentYear; i >= ConfigConstant.minimumYearComboboxYears; i--)
            {
                string currentDecade = (i - i % 10) + "s";
                // Each decade label is added once, just before the first (highest) year of that
                // decade.
                if (!_allYears.Contains(currentDecade))
                {
                    _allYears.Add(currentDecade);
                }

                _allYears.Add(i + "");

                if (i % 10 == 0 && i > ConfigConstant.minimumYearComboboxYears)
                {
                    _allYears.Add(_separator);
                }
            }

            // Custom years go after the built-in list and are checked before they are inserted.
            // Invalid ones are skipped.
            string[] customYears = ConfigManager.photoPrefixCustomYears;

            // Add separator line if there are custom years
            if (customYears.Length > 0)
            {
                _allYears.Add(_separator);
            }

            // Add custom years to decade/year list
            foreach (string customYear in customYears)
            {
                if (StringUtility.IsYearValid(customYear))
                {
                    AddCustomYear(customYear);
                }
            }
        }

        /// <summary>
        /// Adds new year/decade into list of years
        /// </summary>
        public void AddCustomYear(string strCustomYear)
        {
            // Expects a string already checked by StringUtility.IsYearValid. Only the first four
            // characters are parsed, so "1990s" gives 1990.
            int customYear = int.Parse(strCustomYear.Substring(0, 4));

            // Scans from the top for the first entry the custom value should precede, keeping
            // descending order.
            int indexToAdd = 0;
            // Finding a position for a custom year.
            while (indexToAdd < _allYears.Count)
            {
                // Skipping separators to save our position
                if (_allYears[indexToAdd] == _separator)
                {
                    indexToAdd++;
                    continue;
                }

                // Make a YYYY representation out of any year or decade in the current combo box position
                int currentYear = int.Parse(_allYears[indexToAdd].Substring(0, 4));

                // Custom year is YYYY, so it should go before the first year or decade (ends with "s") that is less than or equal to it
                if (strCustomYear.Length == 4)
                {
                    // A plain year passes every larger entry and also its own decade label (five
                    // characters). For 2015 it passes "2020s" … "2016" and "2010s", and goes in
                    // before "2015".
                    if (customYear < currentYear ||
                        (customYear - customYear % 10 == currentYear && _allYears[indexToAdd].Length == 5))
                    {
                        indexToAdd++;
                        continue;
                    }
                }

                // Custom year is YYYYs, so it should go before the first decade that is less than or equal to it
                if (strCustomYear.Length == 5)
                {
                    // A decade passes every entry from a later decade. "1990s" stops at the first
                    // entry of the 1990s, which is the existing "1990s" label.
                    if (customYear < currentYear - currentYear % 10)
                    {
                        indexToAdd++;
                        continue;
                    }
                }

                // If we got here, we found our spot
                break;
            }
            
            // We got our position, let's add it
            _allYears.Insert(indexToAdd, strCustomYear);

        }
        #endregion methods


        #region localized labels

        public string labelYearTaken
        {
            get { return LocalizationManager.GetLocalizedString("label_year_taken"); }
        }

        public string labelWrongHint
        {
            get { return LocalizationManager.GetLocalizedString("hint_wrong_year"); }
        }

        #endregion localized labels
    }
}
