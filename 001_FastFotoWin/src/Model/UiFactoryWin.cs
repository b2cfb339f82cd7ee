/*
 * Creates WPF windows for the shared UI layer by reflection from their type, passing the entry
 * assembly to the base factory. Every created window cancels its own Closing event and calls
 * OnTryingClose instead, so any close request is left to the window itself. WindowWithPages
 * instances get ShowsNavigationUI turned off.
 */
using System;
using System.Reflection;
using System.Windows;
using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;
using FastFotoWin.View.Core;

namespace FastFotoWin.Model
{
    public class UiFactoryWin : UiFactory
    {
        public UiFactoryWin() : base(Assembly.GetEntryAssembly())
        {
        }

        protected override IWindow DoCreateWindow(Type windowType)
        {
            // Creating window and assigning delegates
            var window = Activator.CreateInstance(windowType) as IWindow;
            ((Window)window).Closing += (sender, args) =>
            {
                args.Cancel = true;
                window.OnTryingClose();
            };

            var windowWithPages = window as WindowWithPages;
            if (windowWithPages != null)
            {
                windowWithPages.ShowsNavigationUI = false;
            }

            return window;
        }
    }
}
