/*
 * Lets core code switch TWAIN window suppression on or off and hear when a window was suppressed,
 * while the work is done by a platform provider passed to Init. Setting shouldSuppress before Init
 * only logs an error. Init relays the provider's notification to the static onWindowSuppressed.
 */
using System;

namespace FastFotoCore.TwainMessageSuppressor
{
    public class TwainWindowSuppressor
    {
        public static bool shouldSuppress
        {
            set
            {
                if (_suppressorProvider != null)
                    _suppressorProvider.shouldSuppress = value;
                else
                    Log.Error("twain_window_suppressor", "SuppressorProvider should be not null, init first");
            }
        }

        /// <summary>
        /// A public field rather than an event, so any assignment replaces every earlier handler.
        /// </summary>
        public static Action onWindowSuppressed;
        private static ITwainWindowSuppressorProvider _suppressorProvider;

        public static void Init(ITwainWindowSuppressorProvider suppressorProvider)
        {
            _suppressorProvider = suppressorProvider;
            _suppressorProvider.onWindowSuppressed += OnWindowSuppressed;
        }

        private static void OnWindowSuppressed()
        {
            if (onWindowSuppressed != null)
                onWindowSuppressed();
        }
    }
}
