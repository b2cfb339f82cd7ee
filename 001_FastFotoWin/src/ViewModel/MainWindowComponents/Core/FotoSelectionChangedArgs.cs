/*
 * Carries the current photo selection: the whole list and the single selected photo.
 */
using System.Collections.Generic;
using FastFotoWin.Model.Data;


namespace FastFotoWin.ViewModel.MainWindowComponents.Core
{
public class FotoSelectionChangedArgs
{
	public List< Photo > allSelectedItem { get; private set; }
	public Photo         selectedItem    { get; private set; }

	public FotoSelectionChangedArgs( List< Photo > allItems, Photo selectedItem )
	{
		allSelectedItem = allItems;
		this.selectedItem = selectedItem;
	}
}

}
