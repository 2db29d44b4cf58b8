using System.ComponentModel;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace AmbientiConfinati.ViewModel
{
    /// <summary>
    /// Base of every view model: change notification, the page's Navigation (set by the page)
    /// and the dialogs service.
    /// </summary>
    public abstract class AbstractViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public INavigation Navigation { get; set; }

        public IUserDialogs Dialogs { get; } = UserDialogs.Instance;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
