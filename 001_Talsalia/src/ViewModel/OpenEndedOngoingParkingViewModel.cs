// SKELETON: replaced by the full view model from branch vm-new
using System;
using GalaSoft.MvvmLight;
using Talsalia.Model;

namespace Talsalia.ViewModel
{
    public class OpenEndedOngoingParkingViewModel : ViewModelBase
    {
        public void Init(OpenEndedReservationDetailsModel reservationDetails)
        {
            throw new NotImplementedException();
        }
    }
}
