/*
 * Builds the four-entry side menu and keeps each entry's highlight in step with the page being
 * shown. Selection reaches SelectMenuItem from two places: a tap in the list through
 * OnItemSelected, and a "PageSelected" message whose page name and code are passed straight
 * through. SelectMenuItem recomputes IsSelected for every item and sub-item in one batched update
 * on the main thread. A tap also logs an analytics event and then asks the master-detail page to
 * navigate.
 */
using System;
using System.Collections.Generic;
using Talsalia.Messages;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;

namespace Talsalia.View
{
    public partial class TalsaliaMasterPage : ContentPage
    {
        public TalsaliaMasterPage()
        {
            InitializeComponent();

            this.MainMenuListView.ItemsSource = GetMenuItems();

            MessagingCenter.Subscribe<PageSelectedMessage>(this, "PageSelected", (m) => {
                SelectMenuItem(m.SelectedPageName, m.Code);
            });
        }


        private List<MasterPageItem> GetMenuItems()
        {
            // Both map entries share SearchOnMapPage as their TargetType, so Code is the only
            // thing that tells them apart; the other two entries leave Code empty.
            var offStreetItem = new MasterPageItem("off_street_active.png", "off_street_grey.png")
            {
                Title = Resource.TalsaliaResources.LotParkingCommandText,
                TargetType = typeof(SearchOnMapPage),
                Code = "SearchOnMapPage_off_street"
            };

            var onStreetItem = new MasterPageItem("on_street_active.png", "on_street_grey.png")
            {
                Title = Resource.TalsaliaResources.StreetParkingCommandText,
                TargetType = typeof(SearchOnMapPage),
                Code = "SearchOnMapPage_on_street"
            };

            var myPassesItem = new MasterPageItem("passes_selected.png", "passes.png")
            {
                Title = Resource.TalsaliaResources.MyPassesPageTitle,
                TargetType = typeof(MyBookingsPage)
            };

            var profileItem = new MasterPageItem("profile_selected.png", "profile.png")
            {
                Title = Resource.TalsaliaResources.SettingsMainPageTitle,
                TargetType = typeof(SettingsMainPage)
            };

            return new List<MasterPageItem>() { offStreetItem, onStreetItem, myPassesItem, profileItem };
        }

        private void SelectMenuItem(string selectedPageName, string menuItemCode)
        {
            // The cast succeeds because ItemsSource was set to a List in the constructor; if
            // ItemsSource were something else, no highlight would change.
            var menuItemList = MainMenuListView.ItemsSource as IList<MasterPageItem>;

            if (menuItemList != null)
            {
                // The message may arrive off the UI thread, so the update is queued on the main
                // thread, and the batch groups all IsSelected changes into one list refresh.
                Device.BeginInvokeOnMainThread(() => {
                    this.MainMenuListView.BatchBegin();

                    foreach (var menuItem in menuItemList)
                    {
                        UpdateMenuItem(selectedPageName, menuItemCode, menuItem);

                        if (menuItem.HasSubItems)
                        {
                            foreach (var subItem in menuItem.SubItems)
                            {
                                UpdateMenuItem(selectedPageName, menuItemCode, subItem);
                            }
                        }
                    }

                    this.MainMenuListView.BatchCommit();
                });
            }
        }

        private static void UpdateMenuItem(string selectedPageName, string menuItemCode, MasterPageItem menuItem)
        {
            // Example: name "SearchOnMapPage" with code "SearchOnMapPage_on_street" selects only
            // the on-street entry. The same name with an empty code selects neither map entry,
            // because both have codes.
            if (menuItem.TargetType.Name == selectedPageName)
            {
                if (!string.IsNullOrWhiteSpace(menuItem.Code) && !string.IsNullOrWhiteSpace(menuItemCode))
                {
                    menuItem.IsSelected = menuItem.Code == menuItemCode;
                }
                else
                {
                    menuItem.IsSelected = string.IsNullOrWhiteSpace(menuItem.Code) && string.IsNullOrWhiteSpace(menuItemCode);
                }
            }
            else
            {
                menuItem.IsSelected = false;
            }
        }

        async void OnItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MasterPageItem;

            var currentListView = sender as ListView;
            // Clearing the selection lets the same entry be tapped again, but it raises this
            // handler a second time with a null item, which the check below ignores.
            currentListView.SelectedItem = null;

            MainMenuListView.SelectedItem = null;

            if (item != null)
            {

                // Both map entries log the same event, since the switch looks only at the type
                // name.
                switch (item.TargetType.Name)
                {
                    case "SearchOnMapPage":                        
                        Analytics.TrackEvent("Menu.SearchOnMap");
                        break;
                    case "SettingsMainPage":
                        Analytics.TrackEvent("Menu.SettingsMain");
                        break;
                    case "MyBookingsPage":
                        Analytics.TrackEvent("Menu.MyBookings");
                        break;
                }

                SelectMenuItem(item.TargetType.Name, item.Code);

                // The short pause gives the highlight update queued on the main thread a chance to
                // run before navigation starts.
                await System.Threading.Tasks.Task.Delay(40);

                // Navigation happens only when the application's main page is a
                // TalsaliaMasterDetailPage; otherwise the tap only changes the highlight.
                var page = Xamarin.Forms.Application.Current.MainPage as TalsaliaMasterDetailPage;
                if (page != null)
                {
                    page.GoToPage(item.TargetType, item.Code);
                }
            }
        }
    }
}
