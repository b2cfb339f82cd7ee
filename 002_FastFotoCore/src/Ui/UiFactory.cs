/*
 * Builds one window or view for each class in the given assembly that carries AttWindow or
 * AttView, and keys it by the name in that attribute. Windows are created by the subclass's
 * DoCreateWindow; views come from their parameterless constructors. Every later lookup returns
 * that same instance, which is what lets UiManager compare views with Equals.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FastFotoCore.Ui.UiInterface;

namespace FastFotoCore.Ui
{
    public abstract class UiFactory
    {
        protected Dictionary<string, IWindow> _dictWindows = new Dictionary<string, IWindow>();
        protected Dictionary<string, IView> _dictViews = new Dictionary<string, IView>();

        /// <summary>
        /// Reading attributes with inherit set to true means a subclass of a registered class is
        /// registered again under the same name, and Dictionary.Add then throws ArgumentException.
        /// DoCreateWindow runs here, before the derived constructor body has run.
        /// </summary>
        protected UiFactory(Assembly entryAssembly)
        {
            foreach (var type in entryAssembly.GetTypes())
            {
                object[] windowAttributes = type.GetCustomAttributes(typeof(AttWindow), true);
                if (windowAttributes.Length > 0)
                {
                    var windowAttribute = windowAttributes.First() as AttWindow;
                    _dictWindows.Add(windowAttribute.windowName, CreateWindow(type));
                }

                object[] viewAttributes = type.GetCustomAttributes(typeof(AttView), true);
                if (viewAttributes.Length > 0)
                {
                    var viewAttribute = viewAttributes.First() as AttView;
                    _dictViews.Add(viewAttribute.viewName, CreateView(type));
                }
            }
        }

        public IView GetView(string viewName)
        {
            Log.Assert(_dictViews.ContainsKey(viewName), "There is no view for view name '{0}'.", viewName);
            // For a name that was never registered, the indexer throws KeyNotFoundException.
            return _dictViews[viewName];
        }

        public IWindow GetWindow(string windowName)
        {
            Log.Assert(_dictWindows.ContainsKey(windowName), "There is no window for window name '{0}'", windowName);
            return _dictWindows[windowName];
        }

        private IWindow CreateWindow(System.Type windowType)
        {
            Log.Debug("ui", "Creating window of type {0}", windowType.Name);
            return DoCreateWindow(windowType);
        }

        private IView CreateView(System.Type viewType)
        {
            Log.Debug("ui", "Creating view of type {0}", viewType.Name);
            // A type that doesn't implement IView is stored as null, because of the as cast.
            return System.Activator.CreateInstance(viewType) as IView;
        }

        protected abstract IWindow DoCreateWindow(System.Type windowType);
    }
}
