// SKELETON: replaced by the full view model from branch vm-new
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using Talsalia.Model;
using Talsalia.Service.Dto;

namespace Talsalia.ViewModel
{
    public class ParkingLotProfileViewModel : ViewModelBase
    {
        public void Init(ParkingPositionSearchResultDto searchResult, ParkingTimeFrame timeFrame, List<int> requiredServices)
        {
            throw new NotImplementedException();
        }
    }
}
