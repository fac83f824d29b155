// SKELETON: replaced by the full view model from branch vm-new
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;

namespace Talsalia.ViewModel
{
    public class OpenGatePickGateViewModel : ViewModelBase
    {
        public long ReservationId { get; set; }

        public ObservableCollection<string> GateIdentificationList { get; } = new ObservableCollection<string>();
    }
}
