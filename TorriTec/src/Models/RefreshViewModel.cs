/*
 * Backs a pull-to-refresh control: RefreshCommand sets IsRefreshing on, broadcasts a
 * MessagingCenter message under the name given to the constructor, then sets it off. The view
 * model itself loads nothing; listeners subscribed to that name do the work, so instances with
 * different names drive separate lists.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorriTec.Models
{
    class RefreshViewModel : INotifyPropertyChanged
    {
        readonly string _RefreshName;
        public RefreshViewModel(string RefreshName)
        {
            _RefreshName = RefreshName;
        }

        bool _IsRefreshing;
        public bool IsRefreshing
        {
            get => _IsRefreshing;
            set
            {
                _IsRefreshing = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        Xamarin.Forms.Command _RefreshCommand;
        /// <summary>
        /// The command is created on first read and then reused.
        /// </summary>
        public ICommand RefreshCommand =>
                       _RefreshCommand ?? (_RefreshCommand =
                       new Command(CollectionViewRefresh));

        void CollectionViewRefresh()
        {
            IsRefreshing = true;
            MessagingCenter.Send(this, _RefreshName);
            // Send runs its subscribers before returning, so IsRefreshing drops back to false once
            // they have returned.
            IsRefreshing = false;
        }
    }
}
