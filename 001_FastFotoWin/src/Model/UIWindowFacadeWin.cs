/*
 * Treats a window as open only while its WPF Visibility is Visible; Hidden and Collapsed count as
 * closed.
 */
using System.Windows;
using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;

namespace FastFotoWin.Model
{
    public class UIWindowFacadeWin : IUiWindowFacade
    {
        public bool IsWindowOpen(IWindow window)
        {
            return (window as Window).Visibility == Visibility.Visible;
        }
    }
}
