/*
 * Builds the side menu's four entries and keeps their highlight in sync with navigation. A tap in
 * OnItemSelected logs an analytics event, highlights the tapped entry and then asks
 * TalsaliaFlyoutPage to navigate. Highlight changes requested from elsewhere arrive as
 * "PageSelected" messages and take the same SelectMenuItem path. An entry is highlighted when its
 * target page type name and its Code both match the request.
 */
using System;
using System.Threading.Tasks;

using Microsoft.AppCenter.Analytics;

using Talsalia.Resource;
using Talsalia.Messages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TalsaliaMenuPage : ContentPage
    {
        public TalsaliaMenuPage()
        {
            InitializeComponent();
            MainMenuListView.ItemsSource = GetMenuItems();

            // The subscription is tied to this page instance, so other code can mark an entry as
            // selected without holding a reference to the menu.
            MessagingCenter.Subscribe<PageSelectedMessage>(this, "PageSelected", m =>
            {
                SelectMenuItem(m.SelectedPageName, m.Code);
            });
        }

        /// <summary>
        /// Get the list of menu  items.
        /// </summary>
        /// <returns>The list of menu items.</returns>
        private List<MenuPageItem> GetMenuItems()
        {
            // Both map entries target SearchOnMapPage and are told apart only by Code. These
            // strings must match the cases in TalsaliaFlyoutPage.GoToPage.
            var offStreetMenuItem = new MenuPageItem("off_street_active.png", "off_street_grey.png")
            {
                Title = TalsaliaResources.LotParkingCommandText,
                TargetType = typeof(SearchOnMapPage),
                Code = "SearchOnMapPage_off_street"
            };

            var onStreetMenuItem = new MenuPageItem("on_street_active.png", "on_street_grey.png")
            {
                Title = TalsaliaResources.StreetParkingCommandText,
                TargetType = typeof(SearchOnMapPage),
                Code = "SearchOnMapPage_on_street"
            };

            var activeProcessesMenuItem = new MenuPageItem("passes_selected.png", "passes.png")
            {
                Title = TalsaliaResources.ActiveProcessesPageTitle,
                TargetType = typeof(ActiveProcessesPage)
            };

            var profileMenuItem = new MenuPageItem("profile_main_selected.png", "profile_main.png")
            {
                Title = TalsaliaResources.ProfilePageTitle,
                TargetType = typeof(ProfilePage)
            };

            var items = new List<MenuPageItem>()
            {
                offStreetMenuItem,
                onStreetMenuItem,
                activeProcessesMenuItem,
                profileMenuItem
            };

            return items;
        }

        /// <summary>
        /// Does nothing if ItemsSource is not an IList of MenuPageItem. Otherwise every entry and
        /// its sub items are recomputed in one batch on the main thread, so the matching entries
        /// end up selected and all others are cleared.
        /// </summary>
        private void SelectMenuItem(string selectedPageName, string menuItemCode)
        {
            var menuItemSource = MainMenuListView.ItemsSource as IList<MenuPageItem>;
            if (menuItemSource != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    MainMenuListView.BatchBegin();

                    foreach (var item in menuItemSource)
                    {
                        UpdateMenuItem(selectedPageName, menuItemCode, item);

                        if (item.HasSubItems)
                        {
                            foreach (var subItem in item.SubItems)
                            {
                                UpdateMenuItem(selectedPageName, menuItemCode, subItem);
                            }
                        }
                    }

                    MainMenuListView.BatchCommit();
                });
            }
        }

        /// <summary>
        /// Matches on the simple type name first, then on Code: two non-blank codes must be equal,
        /// and a blank code matches only another blank code. For example, with "SearchOnMapPage"
        /// and "SearchOnMapPage_on_street", the street entry is selected, the lot entry is cleared
        /// because its code differs, and the profile entry is cleared because its type differs. The
        /// same page name with no code would select neither map entry.
        /// </summary>
        private static void UpdateMenuItem(string selectedPageName, string menuItemCode, MenuPageItem menuItem)
        {
            if (menuItem.TargetType.Name == selectedPageName)
            {
                if (!string.IsNullOrWhiteSpace(menuItem.Code) && !string.IsNullOrWhiteSpace(menuItemCode))
                {
                    if (menuItem.Code == menuItemCode)
                    {
                        menuItem.IsSelected = true;
                    }
                    else
                    {
                        menuItem.IsSelected = false;
                    }
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(menuItem.Code) && string.IsNullOrWhiteSpace(menuItemCode))
                    {
                        menuItem.IsSelected = true;
                    }
                    else
                    {
                        menuItem.IsSelected = false;
                    }
                }
            }
            else
            {
                menuItem.IsSelected = false;
            }
        }

        /// <summary>
        /// Clearing SelectedItem lets the same row raise the event again on the next tap. The reset
        /// itself re-enters this handler with a null item, which the type check below ignores.
        /// </summary>
        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var currentListView = sender as ListView;
            currentListView.SelectedItem = null;

            MainMenuListView.SelectedItem = null;

            if (e.SelectedItem is MenuPageItem item)
            {
                switch (item.TargetType.Name)
                {
                    case nameof(SearchOnMapPage):
                        Analytics.TrackEvent("Menu.SearchOnMap");
                        break;

                    case nameof(ProfilePage):
                        Analytics.TrackEvent("Menu.SettingsMain");
                        break;

                    case nameof(ActiveProcessesPage):
                        Analytics.TrackEvent("Menu.MyBookings");
                        break;

                    default:
                        break;
                }

                SelectMenuItem(item.TargetType.Name, item.Code);

                // The highlight update is queued before this short wait, and navigation happens
                // after it.
                await Task.Delay(40); 

                // Initiate a navigation along with a filter value.
                var page = Application.Current.MainPage;
                // Navigation happens only when the main page is the flyout page; otherwise the tap
                // changes only the highlight and analytics.
                if (page is TalsaliaFlyoutPage flyoutPage)
                {
                    flyoutPage.GoToPage(item.TargetType, item.Code);
                }
            }
        }
    }
}
