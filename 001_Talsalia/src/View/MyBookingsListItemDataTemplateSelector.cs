/*
 * Picks the list row template for a bookings item from the row model's runtime type and its state.
 * Passes split on IsExpired, and reservations split on running or upcoming versus history.
 * Charging processes and street parkings split on IsRunning. The templates come from the settable
 * properties, so a template that was never assigned comes back as null.
 */
using Talsalia.Model;
using Xamarin.Forms;

namespace Talsalia.View
{
    public class MyBookingsListItemDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate PassTemplate { get; set; }
        public DataTemplate ReservationTemplate { get; set; }
        public DataTemplate HistoryItemTemplate { get; set; }
        public DataTemplate HistoryPassItemTemplate { get; set; }
        public DataTemplate ChargingProcessTemplate { get; set; }
        public DataTemplate FinishedChargingProcessTemplate { get; set; }
        public DataTemplate RunningStreetParkingTemplate { get; set; }
        public DataTemplate FinishedStreetParkingTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Each type is tested with is and then cast with as, so the cast cannot yield null
            // inside the branch.
            if (item is PassRowModel)
            {
                var pass = item as PassRowModel;
                if (pass.IsExpired)
                {
                    return HistoryPassItemTemplate;
                }
                return PassTemplate;
            }

            if (item is ReservationRowModel)
            {
                var reservation = item as ReservationRowModel;
                // A reservation that is neither running nor upcoming falls through to
                // HistoryItemTemplate, the history template used for reservations.
                if (reservation.IsRunning || reservation.IsUpcoming)
                {
                    return ReservationTemplate;
                }
                return HistoryItemTemplate;
            }

            if (item is ChargingProcessRowModel)
            {
                var chargingProcess = item as ChargingProcessRowModel;
                if (chargingProcess.IsRunning)
                {
                    return ChargingProcessTemplate;
                }
                return FinishedChargingProcessTemplate;
            }

            if (item is StreetParkingRowModel)
            {
                var streetParking = item as StreetParkingRowModel;
                if (streetParking.IsRunning)
                {
                    return RunningStreetParkingTemplate;
                }
                return FinishedStreetParkingTemplate;
            }
            // An item of any type not tested above gets no template.
            return null;
        }
    }
}
