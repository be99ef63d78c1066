using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SyteRa.ViewModels
{
    /// <summary>
    /// Base of the view models: SetProperty stores the value and raises PropertyChanged with the
    /// calling property's name.
    /// </summary>
    public class ViewModelBased : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            OnPropertyChanged(propertyName);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
