// SKELETON: replaced by the full view model from branch vm-new
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using Talsalia.Service.Dto;

namespace Talsalia.ViewModel
{
    public class OpenEndedParkingLotProfileViewModel : ViewModelBase
    {
        public void Init(OpenEndedParkingPositionSearchResultDto searchResult, List<int> requiredServices)
        {
            throw new NotImplementedException();
        }
    }
}
