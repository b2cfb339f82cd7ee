/*
 * Base form for the setup windows. It raises itself to the foreground when constructed and raises
 * PropertyChanged notifications, moving them onto the UI thread first when needed. Subclasses call
 * OnPropertyChanged for one property, or PropertyChangedAll to announce every public property of
 * the runtime type.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace FastFotoSetup.Model
{
    public class BaseWindow : Form, INotifyPropertyChanged
    {
        public BaseWindow()
        {
            BringWindowToFront();
        }

        protected void BringWindowToFront()
        {
            if (WindowState == FormWindowState.Minimized)
            {
                WindowState = FormWindowState.Normal;
            }

            // Turning TopMost on and then off lifts the window above the others without leaving it
            // pinned on top.
            TopMost = true;
            Focus();
            BringToFront();
            TopMost = false;
        }

        protected void OnPropertyChanged(string property)
        {
            // When called off the UI thread, the call is re-run synchronously on the form's thread
            // so that handlers can touch controls.
            if (InvokeRequired)
            {
                Invoke(new Action<string>(OnPropertyChanged), property);
                return;
            }

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        protected void PropertyChangedAll()
        {
            foreach (PropertyInfo info in GetType().GetProperties())
            {
                OnPropertyChanged(info.Name);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
