// Example: shows the setup dialogs one after another and prints the button pressed in each.
//
//   xvfb-run -a mono bin/SetupDialogsExample.exe [English|French]
using System;
using FastFotoSetup.View;
using InstallerWinUi.Model;

namespace SetupDialogsExample
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            LocalizationManager.Init();
            if (args.Length > 0)
                LocalizationManager.currentLanguage = args[0];

            using (var cancelSetup = new WindowCancelSetup())
                Console.WriteLine("WindowCancelSetup: {0}", cancelSetup.ShowDialog());
            using (var retry = new WindowMessageDialog("The setup could not finish.", WindowMessageDialog.Buttons.RetryCancel))
                Console.WriteLine("WindowMessageDialog RetryCancel: {0}", retry.ShowDialog());
            using (var ok = new WindowMessageDialog("The setup is ready.", WindowMessageDialog.Buttons.OkCancel))
                Console.WriteLine("WindowMessageDialog OkCancel: {0}", ok.ShowDialog());
        }
    }
}
