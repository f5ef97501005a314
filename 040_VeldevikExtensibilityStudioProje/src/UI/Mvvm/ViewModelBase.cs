using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Veldevik.ExtensibilityStudio.ProjectConverter.UI.Mvvm
{
    /// <summary>
    /// Base of the converter's view models (made by IViewModelFactory): tells bound views about
    /// property changes.
    /// </summary>
    internal abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
