/*
 * Shows and hides windows and views by name and records, for each window, the view last shown on
 * it. Windows come from the UiFactory on first request and are then cached. Views are always taken
 * from the factory, so a name maps to one instance. Init must run before instance is used, or it
 * returns null.
 */
using System.Collections.Generic;
using FastFotoCore.Ui.UiInterface;

namespace FastFotoCore.Ui
{
    public class UiManager
    {
        private UiFactory _uiFactory;
        private IUiWindowFacade _uiWindowFacade;
        /// <summary>
        /// Filled lazily by GetWindow; a window enters it only after its first request.
        /// </summary>
        private Dictionary<string, IWindow> _dictWindows = new Dictionary<string, IWindow>();
        /// <summary>
        /// Keyed by window name. The value is the last view shown there; the entry is dropped when
        /// that window is hidden.
        /// </summary>
        private Dictionary<string, IView> _dictDisplayingViews = new Dictionary<string, IView>();

        private static UiManager _instance;

        public UiManager(UiFactory uiFactory, IUiWindowFacade windowFacade)
        {
            _uiFactory = uiFactory;
            _uiWindowFacade = windowFacade;
        }

        public static void Init(UiFactory uiFactory, IUiWindowFacade windowFacade)
        {
            _instance = new UiManager(uiFactory, windowFacade);
        }

        public static UiManager instance => _instance;

        public void ShowWindow(string windowName, params object[] windowParams)
        {
            // Builds a log string like "a; b; c"; a null parameter logs as empty.
            string paramsLog = windowParams.Length > 0 ? windowParams[0]?.ToString() : "no params";
            for (int i = 1; i < windowParams.Length; i++)
            {
                paramsLog += "; " + windowParams[i];
            }
            Log.Debug("ui", "Calling ShowWindow: windowName '{0}', windowParams: {1}.", windowName, paramsLog);
            var window = GetWindow(windowName);
            window.Show(windowParams);
        }

        public void HideWindow(string windowName)
        {
            Log.Debug("ui", "Calling HideWindow: windowName '{0}'", windowName);
            var window = GetWindow(windowName);
            window.Hide();
            // Clearing the record means GetIsViewShownOnWindow reports false for this window until
            // a view is shown on it again.
            if (_dictDisplayingViews.ContainsKey(windowName))
                _dictDisplayingViews.Remove(windowName);
        }

        /// <summary>
        /// The first request for a name asks the factory and caches the result; later requests
        /// return the cached window.
        /// </summary>
        public IWindow GetWindow(string windowName)
        {
            if (!_dictWindows.ContainsKey(windowName))
            {
                _dictWindows.Add(windowName, _uiFactory.GetWindow(windowName));
            }
            return _dictWindows[windowName];
        }

        /// <summary>
        /// Accepts any view object. GetIsViewShownOnWindow compares it with the factory's instance,
        /// so a view built elsewhere is never reported as shown.
        /// </summary>
        public void ShowView(IView view, string windowName, params object[] viewParams)
        {
            var window = GetWindow(windowName);
            // The record is updated before the window shows the view, so it already names the new
            // view if ShowView throws.
            _dictDisplayingViews[windowName] = view;
            window.ShowView(view, viewParams);
        }

        public void ShowView(string viewName, string windowName, params object[] viewParams)
        {
            string paramsLog = viewParams.Length > 0 ? viewParams[0]?.ToString() : "no params";
            for (int i = 1; i < viewParams.Length; i++)
            {
                paramsLog += "; " + viewParams[i];
            }
            Log.Debug("ui", "Calling ShowWindow: viewName '{0}', windowName '{1}', windowParams: {2}.", viewName, windowName, paramsLog);
            var window = GetWindow(windowName);
            var view = _uiFactory.GetView(viewName);
            _dictDisplayingViews[windowName] = view;
            window.ShowView(view, viewParams);
        }

        public IView GetView(string viewName)
        {
            return _uiFactory.GetView(viewName);
        }

        /// <summary>
        /// Example: after ShowView(viewScanProgress, windowScan) this returns true for that pair,
        /// and after HideWindow(windowScan) it returns false.
        /// </summary>
        public bool GetIsViewShownOnWindow(string viewName, string windowName)
        {
            var view = _uiFactory.GetView(viewName);
            return _dictDisplayingViews.ContainsKey(windowName) && _dictDisplayingViews[windowName].Equals(view);
        }

        public bool GetIsWindowOpen(string windowName)
        {
            bool result = false;
            // A window never requested through this manager reports closed without being created,
            // since only the cache is checked.
            if (_uiWindowFacade != null && _dictWindows.ContainsKey(windowName))
            {
                result = _uiWindowFacade.IsWindowOpen(GetWindow(windowName));
            }
            return result;
        }
    }
}
