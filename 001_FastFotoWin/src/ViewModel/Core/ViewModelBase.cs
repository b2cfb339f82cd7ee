using System;
using System.ComponentModel;
using System.Windows;

namespace FastFotoWin.ViewModel.Core
{
    /// <summary>
    /// Raises PropertyChanged on the UI thread, whichever thread the change comes from.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.Invoke(new Action<string>(OnPropertyChanged), propertyName);
                return;
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Every property of the given object changed, e.g. after the language changed.
        /// </summary>
        protected void PropertyChangedAll(object source)
        {
            foreach (var property in source.GetType().GetProperties())
            {
                OnPropertyChanged(property.Name);
            }
        }
    }
}
