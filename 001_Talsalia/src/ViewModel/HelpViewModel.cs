/*
 * Holds the address shown by the modal help page and closes that page. Url raises a property
 * change through Set, and CloseCommand starts the modal pop without awaiting it, so the command
 * returns at once.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.AppCenter.Analytics;
using Talsalia.Service.Interface;
using System.Windows.Input;

namespace Talsalia.ViewModel
{
    public class HelpViewModel : ViewModelBase
    {
        public ICommand CloseCommand { get; private set; }
        private readonly INavigationService _navigationService;
        private string _url;

        public HelpViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            CloseCommand = new RelayCommand(CloseAction);
        }

        public string Url
        {
            get
            {
                return _url;
            }
            set
            {
                // Set raises the change only when the new address differs from the current one.
                Set(() => Url, ref _url, value);
            }
        }

        private void CloseAction()
        {
            _navigationService.PopModalAsync();
        }
    }
}
