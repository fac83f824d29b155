// SKELETON: replaced by the full view model from branch vm-new
using System;
using GalaSoft.MvvmLight;
using Talsalia.Model;

namespace Talsalia.ViewModel
{
    public class BookingDetailsViewModel : ViewModelBase
    {
        public void Init(ReservationDetailsModel reservationDetails)
        {
            throw new NotImplementedException();
        }
    }
}
