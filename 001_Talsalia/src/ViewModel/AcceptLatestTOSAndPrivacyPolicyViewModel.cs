// SKELETON: replaced by the full view model from branch vm-new
using GalaSoft.MvvmLight;

namespace Talsalia.ViewModel
{
    public class AcceptLatestTOSAndPrivacyPolicyViewModel : ViewModelBase
    {
    }
}
