/*
 * Base for main-window components that follow the photo selection. OnFotoSelectionChange stores
 * the whole selection, the single photo and the subset that can be edited, and derived classes
 * read these to decide what to enable.
 */
using FastFotoWin.ViewModel.Core;
using System.Collections.Generic;
using FastFotoWin.Model.Data;
using System.Linq;


namespace FastFotoWin.ViewModel.MainWindowComponents.Core
{
public abstract class MainWindowComponentBase : ViewModelBase
{
	protected List< Photo > allSelectedFoto { get; private set; }
	protected Photo         selectedPhoto   { get; private set; }
	protected List< Photo > editablePhoto   { get; private set; }

	/// <summary>
	/// Each component frees its own resources here.
	/// </summary>
	public abstract void ReleaseResources();


	public virtual void OnFotoSelectionChange( object sender, FotoSelectionChangedArgs args )
	{
		allSelectedFoto = args.allSelectedItem;
		selectedPhoto   = args.selectedItem;

		// The list is filtered only when some photo is read-only or invalid; otherwise
		// editablePhoto is the same list object as allSelectedFoto.
		if( args.allSelectedItem.Any( p =>  !p.canWritePhoto || !p.isValidPhoto ))
		{
			editablePhoto = args.allSelectedItem.Where( p => p.isValidPhoto && p.canWritePhoto ).ToList();
		}
		else
		{
			editablePhoto  = args.allSelectedItem;
		}
	}

	protected bool IsCanClickUploadAndShareButtons()
	{
		bool result = false;
		// A null or empty selection gives false.
		if( allSelectedFoto?.Count > 0 )
		{
			// Every selected photo has to be valid. Write access is not required here, unlike for
			// editablePhoto.
			result = allSelectedFoto.TrueForAll( p => p.isValidPhoto );
		}

		return result;
	}

}

}
