/*
 * Shows a list of the user's bookings and connects that page to its MyBookingsViewModel. The
 * constructor installs a DataTemplate that builds each list row in code through LoadDataTemplate.
 * OnAppearing subscribes to the view model's navigation, error and cancel events and to a refresh
 * message, and OnDisappearing removes exactly the same subscriptions, so the two must stay in
 * step. Error alerts are handed to _actionManager, whose pending work is run on the next
 * appearance. A cancel request shows a loading page modally while the supplied cancel delegate
 * runs.
 */
using Talsalia.Resource;
using Talsalia.ViewModel;
using System;
using System.ComponentModel.DataAnnotations;
using System.Xml.XPath;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyBookingsPage : BindableContentPage
    {
        /// <summary>
        /// Created once per page and shared by OnErrorRaised, which queues alert work on it, and
        /// OnAppearing, which calls RunIfPending on it before anything else.
        /// </summary>
        private ApplicationActionManager _actionManager = new ApplicationActionManager();
        /// <summary>
        /// Sets the page background and the row template; the template only stores the
        /// LoadDataTemplate delegate, so no cell is built here.
        /// </summary>
        public MyBookingsPage()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception)
            {
            }

            BackgroundImageSource = "background.png";
            // Each time the template is applied, LoadDataTemplate runs again and returns a fresh
            // ViewCell, so rows never share controls.
            this.DataTemplate = new DataTemplate(LoadDataTemplate);
        }

        protected override void OnAppearing()
        {
            // Runs before the handlers below are attached, so work queued while the page was
            // hidden, such as an error alert, is handled as soon as the page shows again.
            _actionManager.RunIfPending();

            // The handlers attach to whatever BindingContext holds when the page appears;
            // OnDisappearing detaches from BindingContext at that later time, so the context must
            // not be swapped while the page is visible.
            var viewModel = BindingContext as MyBookingsViewModel;
            viewModel.NavigateToDetail += OnNavigateToDetail;
            viewModel.OnErrorRaised += OnErrorRaised;
            viewModel.CancelBookingRequested += ViewModel_CancelBookingRequested;
            // The subscription is keyed on this page and MessageKeys.RefreshRequired and is
            // removed in OnDisappearing; without that pairing each return to the page would add
            // another handler and refresh the list once per earlier visit.
            MessagingCenter.Subscribe<EditBookingViewModel>(this, MessageKeys.RefreshRequired, (sender) =>
               {
                   // Passes null because the refresh command is run without a parameter.
                   viewModel.RefreshCommand.Execute(null);
               });
            base.OnAppearing();
        }

        /// <summary>
        /// Shows a loading page while the cancel delegate carried in the event args runs, then
        /// removes it. The sequence is push loader, await the delegate, show an alert only if it
        /// throws, then pop, so the loader stays up until the user dismisses a failure alert.
        /// </summary>
        private void ViewModel_CancelBookingRequested(object sender, CancelBookingRequestedEventArgs args)
        {
            var notification = args.Notification;
            // Resolved and cast before the dispatch, so a registered ILoadingPage that is not a
            // ContentPage throws an InvalidCastException right here, before anything is pushed.
            var loader = (ContentPage)ServiceLocator.Instance.Resolve<ILoadingPage>();

            // Navigation and alerts are page operations, so the whole sequence is queued onto the
            // UI thread rather than run on the thread that raised the event.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await this.Navigation.PushModalAsync(loader);

                try
                {
                    // The view model supplies the work as an awaitable delegate; awaiting it here
                    // is what keeps the loader visible for the full duration of the cancel.
                    await notification();

                }
                catch
                {
                    // Any exception from the delegate is reduced to this single message; the
                    // exception itself is not shown or kept.
                    await UserDialogs.Instance.AlertAsync("Cancel failed.");
                }

                // Reached on both the success and the failure path, so the modal pushed above is
                // always the one removed.
                await Navigation.PopModalAsync();
            });
        }

        /// <summary>
        /// Mirrors OnAppearing one for one; any subscription added there must also be removed here.
        /// </summary>
        protected override void OnDisappearing()
        {
            var viewModel = BindingContext as MyBookingsViewModel;
            viewModel.NavigateToDetail -= OnNavigateToDetail;
            viewModel.OnErrorRaised -= OnErrorRaised;
            viewModel.CancelBookingRequested -= ViewModel_CancelBookingRequested;
            MessagingCenter.Unsubscribe<EditBookingViewModel>(this, MessageKeys.RefreshRequired);
            base.OnDisappearing();
        }

        /// <summary>
        /// Does not show the alert itself; the alert is wrapped as an action and given to
        /// _actionManager.
        /// </summary>
        private void OnErrorRaised(object sender, EventArgs args)
        {
            _actionManager.QueueAction(async () => await DisplayAlert(TalsaliaResources.NoConnection, TalsaliaResources.ErrorMessage, TalsaliaResources.OK));
        }

        /// <summary>
        /// Opens the detail page first and only then fetches its view model, so the page exists
        /// before Refresh is called. It is async void because it is an event handler, so exceptions
        /// are not returned to the caller.
        /// </summary>
        private async void OnNavigateToDetail(object sender, BookingModelEventArgs args)
        {
            await View.Helpers.ViewUtils.NavigateModallyAsync<DetailPage>();

            var detailVM = View.Helpers.ViewUtils.ViewModelFor<DetailPage>();
            // With a null BookingModel the detail page still opens but Refresh is not called.
            if (args.BookingModel != null)
            {
                detailVM.Refresh(args.BookingModel);
            }
        }

        /// <summary>
        /// Builds one list row: an outer stack holding a content grid and a separator. The grid has
        /// columns Auto, star, Auto and rows star, Auto, holding the icon, the lot name and
        /// address, a date block and an optional restriction line. All bindings are relative to the
        /// row's item.
        /// </summary>
        private object LoadDataTemplate()
        {
            var cell = new ViewCell();
            // Gives each cell its own name scope, so element names inside one row do not clash
            // with those in other rows.
            NameScope.SetNameScope(cell, new NameScope());
            var layout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
            };

            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Padding = new Thickness(10, 10, 10, 10),
                ColumnSpacing = 0,
                RowSpacing = 0,
            };

            // The string converters give the same values a XAML attribute would; Auto sizes the
            // icon and date columns to their content and the star column takes the width left
            // over.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
            grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
            grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });

            // A 24 by 24 icon spanning both grid rows, with a right margin of 10 separating it
            // from the text column.
            var image = new Image
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 24,
                WidthRequest = 24,
                Margin = new Thickness(0, 0, 10, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(image, 0);
            Grid.SetRow(image, 0);
            Grid.SetRowSpan(image, 2);
            image.SetBinding(Image.SourceProperty, new Binding("IconFileName"));

            grid.Children.Add(image);

            // Spans both rows of column 1, so the name and address are centred vertically against
            // the full row height.
            var infoStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 0
            };
            Grid.SetColumn(infoStack, 1);
            Grid.SetRow(infoStack, 0);
            Grid.SetRowSpan(infoStack, 2);

            var nameLabel = new Label
            {
                FontSize = (Double)new FontSizeConverter().ConvertFromInvariantString("Small")
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding("ParkingLotName"));

            var addressStack = new StackLayout
            {
                Spacing = 2,
                Padding = new Thickness(0, 2, 0, 0)
            };
            // Sets the stack's BindingContext to the item's ParkingLotAddress object, so the two
            // labels inside resolve AddressLine1 and AddressLine2 against that object rather than
            // against the booking itself.
            addressStack.SetBinding(Label.BindingContextProperty, new Binding("ParkingLotAddress"));
            var addressLine1Label = new Label
            {
                FontSize = (Double)new FontSizeConverter().ConvertFromInvariantString("Micro"),
                TextColor = (Color)Application.Current.Resources["FormLabelColor"]
            };
            addressLine1Label.SetBinding(Label.TextProperty, new Binding("AddressLine1"));
            addressStack.Children.Add(addressLine1Label);

            var addressLine2Label = new Label
            {
                FontSize = (Double)new FontSizeConverter().ConvertFromInvariantString("Micro"),
                TextColor = (Color)Application.Current.Resources["FormLabelColor"]
            };
            addressLine2Label.SetBinding(Label.TextProperty, new Binding("AddressLine2"));
            addressStack.Children.Add(addressLine2Label);

            infoStack.Children.Add(nameLabel);
            infoStack.Children.Add(addressStack);

            grid.Children.Add(infoStack);

            // Fixed at a width request of 155 and placed in column 2, row 0, with no row span.
            var dateStack = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 2,
                Margin = new Thickness(0),
                WidthRequest = 155
            };
            Grid.SetColumn(dateStack, 2);

            // Two 50* columns split the width evenly; with a request of 155 and column spacing 2,
            // each gets (155 - 2) / 2 = 76.5.
            dateStack.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("50*") });
            dateStack.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("50*") });
            dateStack.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
            dateStack.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
            dateStack.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });

            // Title on row 0 spanning both columns; its text colour comes from IsDisabled passed
            // through the InDisabledColorConverter resource.
            var passTitle = new Label
            {
                FontSize = (Double)new FontSizeConverter().ConvertFromInvariantString("Small"),
                Margin = new Thickness(0),
            };
            Grid.SetColumn(passTitle, 0);
            Grid.SetRow(passTitle, 0);
            Grid.SetColumnSpan(passTitle, 2);
            passTitle.SetBinding(Label.TextColorProperty, new Binding { Path = "IsDisabled", Converter = (IValueConverter)Application.Current.Resources["InDisabledColorConverter"] });
            passTitle.SetBinding(Label.TextProperty, new Binding("PassTypeString"));
            passTitle.HorizontalOptions = LayoutOptions.FillAndExpand;
            // This pattern is repeated for every alignment below: when the converted value is a
            // TextAlignment it is used; otherwise it falls back to default(TextAlignment), which
            // is Start.
            passTitle.HorizontalTextAlignment = new TextAlignmentConverter().ConvertFromInvariantString("End") is TextAlignment alignment ? alignment : default(TextAlignment);
            passTitle.VerticalTextAlignment = new TextAlignmentConverter().ConvertFromInvariantString("End") is TextAlignment alignment1 ? alignment1 : default(TextAlignment);
            passTitle.LineBreakMode = (LineBreakMode)new LineBreakModeConverter().ConvertFromInvariantString("NoWrap");
            // Start date sits on row 1, column 0 and is shown only when the
            // StringToVisibiltyConverter result for StartDateString allows it.
            var startDateNotation = new Label
            {
                Margin = new Thickness(0),
            };
            Grid.SetColumn(startDateNotation, 0);
            Grid.SetRow(startDateNotation, 1);
            startDateNotation.SetBinding(Label.TextProperty, new Binding("StartDateString"));
            startDateNotation.SetBinding(Label.IsVisibleProperty, new Binding { Path = "StartDateString", Converter = (IValueConverter)Application.Current.Resources["StringToVisibiltyConverter"] });
            startDateNotation.FontSize = (Double)new FontSizeConverter().ConvertFromInvariantString("Micro");
            startDateNotation.TextColor = (Color)Application.Current.Resources["FormLabelColor"];
            startDateNotation.HorizontalOptions = LayoutOptions.FillAndExpand;
            startDateNotation.HorizontalTextAlignment = new TextAlignmentConverter().ConvertFromInvariantString("End") is TextAlignment alignment2 ? alignment2 : default(TextAlignment);
            startDateNotation.VerticalTextAlignment = new TextAlignmentConverter().ConvertFromInvariantString("End") is TextAlignment alignment3 ? alignment3 : default(TextAlignment);
            startDateNotation.LineBreakMode = (LineBreakMode)new LineBreakModeConverter().ConvertFromInvariantString("NoWrap");
            // Start time sits on row 2, column 0 in the larger bold purple style, and its
            // visibility follows StartTimeString.
            var startTime = new Label
            {
                Margin = new Thickness(0)
            };
            Grid.SetColumn(startTime, 0);
            Grid.SetRow(startTime, 2);
            startTime.SetBinding(Label.TextProperty, new Binding("StartTimeString"));
            startTime.SetBinding(Label.IsVisibleProperty, new Binding { Path = "StartTimeString", Converter = (IValueConverter)Application.Current.Resources["StringToVisibiltyConverter"] });
            startTime.HorizontalOptions = LayoutOptions.FillAndExpand;
            startTime.VerticalOptions = LayoutOptions.End;
            startTime.HorizontalTextAlignment = new TextAlignmentConverter().ConvertFromInvariantString("End") is TextAlignment alignment4 ? alignment4 : default(TextAlignment);
            startTime.VerticalTextAlignment = new TextAlignmentConverter().ConvertFromInvariantString("End") is TextAlignment alignment5 ? alignment5 : default(TextAlignment);
            startTime.FontSize = (Double)new FontSizeConverter().ConvertFromInvariantString("Medium");
            startTime.FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold");
            startTime.TextColor = (Color)Application.Current.Resources["TalsaliaPurpleColor"];
            startTime.LineBreakMode = (LineBreakMode)new LineBreakModeConverter().ConvertFromInvariantString("NoWrap");
            // End date and end time below bind IsVisible to IsUnlimited through NegationConverter,
            // so they disappear for an unlimited booking.
            var endDateNotation = new Label
            {
                Margin = new Thickness(0),
            };
            Grid.SetColumn(endDateNotation, 1);
            Grid.SetRow(endDateNotation, 1);
            endDateNotation.SetBinding(Label.TextProperty, new Binding("EndDateString"));
            endDateNotation.SetBinding(Label.IsVisibleProperty, new Binding { Path = "IsUnlimited", Converter = (IValueConverter)Application.Current.Resources["NegationConverter"] });
            endDateNotation.FontSize = (Double)new FontSizeConverter().ConvertFromInvariantString("Micro");
            endDateNotation.TextColor = (Color)Application.Current.Resources["FormLabelColor"];
            endDateNotation.HorizontalOptions = LayoutOptions.FillAndExpand;
            endDateNotation.HorizontalTextAlignment = new TextAlignmentConverter().ConvertFromInvariantString("End") is TextAlignment alignment6 ? alignment6 : default(TextAlignment);
            endDateNotation.VerticalTextAlignment = new TextAlignmentConverter().ConvertFromInvariantString("End") is TextAlignment alignment7 ? alignment7 : default(TextAlignment);
            endDateNotation.LineBreakMode = (LineBreakMode)new LineBreakModeConverter().ConvertFromInvariantString("NoWrap");
            var endTimeLabel = new Label
            {
                Margin = new Thickness(0)
            };
            Grid.SetColumn(endTimeLabel, 1);
            Grid.SetRow(endTimeLabel, 2);
            endTimeLabel.SetBinding(Label.TextProperty, new Binding("EndTimeString"));
            endTimeLabel.SetBinding(Label.IsVisibleProperty, new Binding { Path = "IsUnlimited", Converter = (IValueConverter)Application.Current.Resources["NegationConverter"] });
            endTimeLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
            endTimeLabel.VerticalOptions = LayoutOptions.End;
            endTimeLabel.HorizontalTextAlignment = new TextAlignmentConverter().ConvertFromInvariantString("End") is TextAlignment alignment8 ? alignment8 : default(TextAlignment);
            endTimeLabel.VerticalTextAlignment = new TextAlignmentConverter().ConvertFromInvariantString("End") is TextAlignment alignment9 ? alignment9 : default(TextAlignment);
            endTimeLabel.FontSize = (Double)new FontSizeConverter().ConvertFromInvariantString("Medium");
            endTimeLabel.FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold");
            endTimeLabel.TextColor = (Color)Application.Current.Resources["TalsaliaPurpleColor"];
            endTimeLabel.LineBreakMode = (LineBreakMode)new LineBreakModeConverter().ConvertFromInvariantString("NoWrap");
            // Fills row 2 across both columns and is shown only when IsUnlimited is true; end date
            // and time are hidden in that case, while start time keeps its own visibility rule in
            // column 0 of the same row.
            var unlimited = new Label
            {
                Margin = new Thickness(0),
            };
            Grid.SetColumn(unlimited, 0);
            Grid.SetRow(unlimited, 2);
            Grid.SetColumnSpan(unlimited, 2);
            unlimited.SetBinding(Label.IsVisibleProperty, new Binding("IsUnlimited"));
            // Plain text from resources, not bound, so every unlimited row shows the same wording.
            unlimited.Text = TalsaliaResources.Unlimited;
            unlimited.HorizontalOptions = LayoutOptions.FillAndExpand;
            unlimited.VerticalOptions = LayoutOptions.End;
            unlimited.HorizontalTextAlignment = new TextAlignmentConverter().ConvertFromInvariantString("End") is TextAlignment alignment10 ? alignment10 : default(TextAlignment);
            unlimited.VerticalTextAlignment = new TextAlignmentConverter().ConvertFromInvariantString("End") is TextAlignment alignment11 ? alignment11 : default(TextAlignment);
            unlimited.FontSize = (Double)new FontSizeConverter().ConvertFromInvariantString("Medium");
            unlimited.FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold");
            unlimited.TextColor = (Color)Application.Current.Resources["TalsaliaPurpleColor"];
            unlimited.LineBreakMode = (LineBreakMode)new LineBreakModeConverter().ConvertFromInvariantString("NoWrap");
            dateStack.Children.Add(passTitle);
            dateStack.Children.Add(startDateNotation);
            dateStack.Children.Add(startTime);
            dateStack.Children.Add(endDateNotation);
            dateStack.Children.Add(endTimeLabel);
            dateStack.Children.Add(unlimited);


            grid.Children.Add(dateStack);

            // Goes in row 1 across columns 1 and 2 and is shown only when PassRestrictionString
            // passes the visibility converter. It shares row 1 of column 1 with the info stack,
            // which spans both rows, and EndAndExpand pushes it to the right.
            var passRestrictionLabel = new Label();
            Grid.SetRow(passRestrictionLabel, 1);
            Grid.SetColumn(passRestrictionLabel, 1);
            Grid.SetColumnSpan(passRestrictionLabel, 2);
            passRestrictionLabel.SetBinding(Label.TextProperty, new Binding("PassRestrictionString"));
            passRestrictionLabel.SetBinding(Label.IsVisibleProperty, new Binding { Path = "PassRestrictionString", Converter = (IValueConverter)Application.Current.Resources["StringToVisibiltyConverter"] });
            passRestrictionLabel.FontSize = (Double)new FontSizeConverter().ConvertFromInvariantString("Micro");
            passRestrictionLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
            passRestrictionLabel.HorizontalTextAlignment = new TextAlignmentConverter().ConvertFromInvariantString("End") is TextAlignment alignment12 ? alignment12 : default(TextAlignment);
            passRestrictionLabel.VerticalTextAlignment = new TextAlignmentConverter().ConvertFromInvariantString("Center") is TextAlignment alignment13 ? alignment13 : default(TextAlignment);
            passRestrictionLabel.TextColor = (Color)Application.Current.Resources["FormLabelColor"];
            grid.Children.Add(passRestrictionLabel);

            layout.Children.Add(grid);
            // A separator below each row, styled by the FormSeparator resource.
            layout.Children.Add(new BoxView { Style = (Style)Application.Current.Resources["FormSeparator"] });

            // All of the resource lookups above happen when a cell is built, not when the page is
            // constructed, so those resource keys must exist by the time the list renders.
            cell.View = layout;

            return cell;
        }
    }
}
