// SKELETON: stands in for App.xaml.cs and ViewModelLocator.cs, which reference every page and come
// into the build with issue 5 (pages); delete this file then. Only the members the view models call.
using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;

namespace Talsalia
{
    public class App
    {
        public static Task<bool> IsLoggedInAsync()
        {
            throw new NotImplementedException();
        }

        public static Task<bool> AutoLoginAsync()
        {
            throw new NotImplementedException();
        }

        public static Task SetupStartPage()
        {
            throw new NotImplementedException();
        }

        public static Task ProcessGuestReservation()
        {
            throw new NotImplementedException();
        }

        public static Task ProcessCompanyInvitation()
        {
            throw new NotImplementedException();
        }

        public static void GoToMainPage(int pageIndex = 0)
        {
            throw new NotImplementedException();
        }
    }
}

namespace Talsalia.ViewModel
{
    public class ViewModelLocator
    {
        public static void ResetViewModel<T>() where T : ViewModelBase
        {
            throw new NotImplementedException();
        }
    }
}
