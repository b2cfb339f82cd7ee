/*
 * Marks a UI class with the name it is registered under; UiFactory finds these attributes by
 * reflection when it is built.
 */
using System;

namespace FastFotoCore.Ui
{
    [AttributeUsage(AttributeTargets.Class)]
    public class AttView : System.Attribute
    {
        /// <summary>
        /// The name UiFactory uses as the key, so it must be unique among views.
        /// </summary>
        public string viewName;

        public AttView(string viewName)
        {
            this.viewName = viewName;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class AttWindow : System.Attribute
    {
        public string windowName;

        public AttWindow(string windowName)
        {
            this.windowName = windowName;
        }
    }
}
