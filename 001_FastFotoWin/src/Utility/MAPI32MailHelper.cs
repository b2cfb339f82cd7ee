/*
 * Builds a Simple MAPI message and hands it to MAPISendMail with the UI flags, so the mail program
 * shows a filled-in compose window. ComposeMail copies the recipient and file descriptors into
 * native memory with ToArray and frees them with Free after the call. Free runs in a finally
 * block, so the memory is released whether the call succeeds or throws. A cancel by the user
 * counts as success, and any other nonzero code throws InvalidOperationException.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace FastFotoWin.Utility
{
    /// <summary>
    /// Opens a new message in the default e-mail program through Simple MAPI, with the files
    /// attached. Throws when there is no MAPI provider.
    /// </summary>
    public class MAPI32MailHelper
    {
        /// <summary>
        /// MAPI_LOGON_UI lets the provider ask the user to log on, and MAPI_DIALOG shows the
        /// message for editing instead of sending it at once.
        /// </summary>
        private const int MAPI_LOGON_UI = 0x1;
        private const int MAPI_DIALOG = 0x8;
        private const int MAPI_TO = 1;
        private const int SUCCESS_SUCCESS = 0;
        private const int MAPI_USER_ABORT = 1;

        /// <summary>
        /// The fields must keep this order and these types, since the class is marshalled field by
        /// field into the native message structure, with strings as ANSI.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiFileDesc
        {
            public int reserved;
            public int flags;
            /// <summary>
            /// -1 keeps the attachment out of the note text.
            /// </summary>
            public int position = -1;
            public string path;
            public string name;
            public IntPtr type;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiRecipDesc
        {
            public int reserved;
            public int recipClass = MAPI_TO;
            public string name;
            public string address;
            public int eIDSize;
            public IntPtr entryID;
        }

        /// <summary>
        /// The message is a class, so it is passed as a pointer to its marshalled copy.
        /// </summary>
        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

        public void ComposeMail(string[] recipients, string subject, string body, string[] files)
        {
            var message = new MapiMessage { subject = subject, noteText = body };
            // Each address is prefixed with SMTP: and passed as a complete address, so the
            // provider doesn't have to look it up.
            var recipientDescriptions = recipients.Select(address => new MapiRecipDesc { name = address, address = "SMTP:" + address }).ToArray();
            var fileDescriptions = files.Select(path => new MapiFileDesc { path = path, name = Path.GetFileName(path) }).ToArray();
            // The counts come from the same arrays through out, so each count matches the block
            // its pointer refers to.
            message.recips = ToArray(recipientDescriptions, out message.recipCount);
            message.files = ToArray(fileDescriptions, out message.fileCount);
            try
            {
                // No session and no parent window are passed, IntPtr.Zero for both.
                int result = MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_LOGON_UI | MAPI_DIALOG, 0);
                if (result != SUCCESS_SUCCESS && result != MAPI_USER_ABORT)
                    throw new InvalidOperationException("MAPISendMail failed with code " + result);
            }
            finally
            {
                Free<MapiRecipDesc>(message.recips, message.recipCount);
                Free<MapiFileDesc>(message.files, message.fileCount);
            }
        }

        private static IntPtr ToArray<T>(T[] items, out int count)
        {
            count = items.Length;
            if (count == 0)
                return IntPtr.Zero;
            // Elements sit end to end, each Marshal.SizeOf bytes long; for example, three items of
            // s bytes take 3s bytes at offsets 0, s and 2s.
            int size = Marshal.SizeOf(typeof(T));
            IntPtr block = Marshal.AllocHGlobal(size * count);
            for (int i = 0; i < count; i++)
                Marshal.StructureToPtr(items[i], block + i * size, false);
            return block;
        }

        /// <summary>
        /// Undoes ToArray: DestroyStructure frees the strings each element owns, then the block
        /// itself is freed. The zero pointer from an empty array is skipped.
        /// </summary>
        private static void Free<T>(IntPtr block, int count)
        {
            if (block == IntPtr.Zero)
                return;
            int size = Marshal.SizeOf(typeof(T));
            for (int i = 0; i < count; i++)
                Marshal.DestroyStructure(block + i * size, typeof(T));
            Marshal.FreeHGlobal(block);
        }
    }
}
