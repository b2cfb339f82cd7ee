/*
 * Backs a month-or-season picker where the combo box shows localized names and the class stores
 * the unlocalized key. The constructor calls LocalizeMonthsNames once to fill the displayed list
 * and a map from localized text back to the key. When built with shouldSetToConfig true, each
 * accepted selection is also written to ConfigManager.photoPrefixMonth, and the box is enabled
 * only while a year prefix is set.
 */
using FastFotoWin.ViewModel.Core;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using FastFotoCore.Localization;
using FastFotoCore.Config;


namespace FastFotoWin.ViewModel.DateComponents
{
public class MonthAndSeason : ViewModelBase
{
	/// <summary>
	/// The list order is the display order. The empty entry becomes a blank separator row between
	/// the seasons and the months, and it gets no map entry.
	/// </summary>
	private static List< string >	_allMonths			= new List< string >() {
													"spring",
													"summer",
													"autumn",
													"winter",
													"",
													"january",
													"february",
													"march",
													"april",
													"may",
													"june",
													"july",
													"august",
													"september",
													"october",
													"november",
													"december"
														};
	private Dictionary< string, string >	_dictMonthsLocalized = new Dictionary<string, string>();
	private ObservableCollection< string >	_localizedMonths	= new ObservableCollection<string>();
	private			string					_selectedMonth;
	private			bool					_shouldSetToConfig;
	private			bool					_isMonthComboboxEnabled;


	public	bool							isMonthComboboxEnabled
	{
		get
		{
			// Reading this getter can clear the selection. When the result is false, the selection
			// is set to null, which raises selectedMonth's change but leaves photoPrefixMonth
			// untouched, because the setter writes config only for non-null values.
			bool result = _shouldSetToConfig ? ! string.IsNullOrEmpty( ConfigManager.photoPrefixYear ) : _isMonthComboboxEnabled;

			if( ! result )
			{
				selectedMonth = null;
			}

			return result;
		}

		set
		{
			_isMonthComboboxEnabled = value;
		}
	}

	public	ObservableCollection< string >	localizedMonths	{ get { return _localizedMonths; } }

	public	string						selectedMonth
	{
		get
		{
		  // _selectedMonth holds the key, such as "march", so the getter hands back its localized
		  // text.
		  return _selectedMonth == null ? null : LocalizationManager.GetLocalizedString( _selectedMonth );
		}

		set
		{
			if( value != null )
			{
				// Text missing from the map, including the blank separator row, is ignored, but
				// the change notification below is still raised.
				if( _dictMonthsLocalized.ContainsKey( value ) )
				{
					_selectedMonth = _dictMonthsLocalized[ value ];
					if( _shouldSetToConfig )
					{
						ConfigManager.photoPrefixMonth = _dictMonthsLocalized[ value ];
					}
				}
			}
			else
			{
				_selectedMonth = null;
			}
			OnPropertyChanged( nameof( selectedMonth ) );
		}
	}

	public int  selectedMonthIndex
	{
		// The localized selection is mapped back to its key and then to ConfigManager's month
		// number. With no selection the result is 1.
		get{ return ! string.IsNullOrEmpty( selectedMonth ) ? ConfigManager.dictMonthsNameToNumber[ _dictMonthsLocalized[ selectedMonth ] ] : 1; }
	}


	public MonthAndSeason() : this( true )
	{
	}


	public MonthAndSeason( bool shouldSetToConfig )
	{
		_shouldSetToConfig = shouldSetToConfig;
		LocalizeMonthsNames();
	}


	/// <summary>
	/// Lets callers make bindings re-read isMonthComboboxEnabled, for instance after the year
	/// prefix changes.
	/// </summary>
	public void  UpdateProperty()
	{
		OnPropertyChanged( nameof( isMonthComboboxEnabled) );
	}

	
	/// <summary>
	/// Takes an unlocalized key, skipping both the reverse map and the config write.
	/// </summary>
	public void  SetMonth( string month )
	{
		_selectedMonth = month;
		OnPropertyChanged( nameof(selectedMonth) );
	}
	

	private void  LocalizeMonthsNames()
	{
		_dictMonthsLocalized.Clear();
		_localizedMonths.Clear();
		foreach( string month in _allMonths )
		{
			if( month != "" )
			{
				string localizedMonth = string.IsNullOrEmpty( month ) ? "" : LocalizationManager.GetLocalizedString( month );
				_localizedMonths.Add( localizedMonth );
				// Dictionary.Add throws if two keys localize to the same text.
				_dictMonthsLocalized.Add( localizedMonth, month );
			}
			else
			{
				_localizedMonths.Add( "" );
			}
		}
	}
	
	
	#region  Localization labels
	public string labelMonthTaken		   { get { return LocalizationManager.GetLocalizedString( "label_month_taken" ); } }
	#endregion
}

}
