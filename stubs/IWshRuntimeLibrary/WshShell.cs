// Stand-in for the Windows Script Host object model's COM interop library (IWshRuntimeLibrary):
// only WshShell.CreateShortcut and the IWshShortcut members that the installer uses, written from
// those callers. Save writes a shell link (.lnk) file that holds the target, its arguments and
// its icon.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new Shortcut(pathLink);
        }

        private class Shortcut : IWshShortcut
        {
            private static readonly Guid _shellLinkClassId = new Guid("00021401-0000-0000-C000-000000000046");
            private const int _hasRelativePath = 0x08, _hasArguments = 0x20, _hasIconLocation = 0x40, _isUnicode = 0x80;
            private const int _showNormal = 1;

            private readonly string _fullName;

            public Shortcut(string fullName)
            {
                _fullName = fullName;
            }

            public string TargetPath { get; set; } = "";
            public string Arguments { get; set; } = "";
            public string IconLocation { get; set; } = "";

            /// <summary>
            /// A header, then the target, arguments and icon as counted UTF-16 strings, then the
            /// terminal block.
            /// </summary>
            public void Save()
            {
                using (var writer = new BinaryWriter(File.Create(_fullName), Encoding.Unicode))
                {
                    writer.Write(0x4C);
                    writer.Write(_shellLinkClassId.ToByteArray());
                    writer.Write(_hasRelativePath | _hasArguments | _hasIconLocation | _isUnicode);
                    writer.Write(0);                  // file attributes
                    writer.Write(new byte[3 * 8]);    // creation, access and write times
                    writer.Write(0);                  // file size
                    writer.Write(0);                  // icon index
                    writer.Write(_showNormal);
                    writer.Write(new byte[2 + 2 + 4 + 4]); // hot key and reserved fields
                    foreach (var text in new[] { TargetPath, Arguments, IconLocation })
                    {
                        writer.Write((ushort)text.Length);
                        writer.Write(Encoding.Unicode.GetBytes(text));
                    }
                    writer.Write(0);                  // terminal block
                }
            }
        }
    }
}
