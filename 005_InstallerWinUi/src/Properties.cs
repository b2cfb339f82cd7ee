using System.Runtime.CompilerServices;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

// The class that the Burn engine creates and runs.
[assembly: BootstrapperApplication(typeof(InstallerWinUi.InstallerWinUi))]
[assembly: InternalsVisibleTo("FastFoto.Tests")]
