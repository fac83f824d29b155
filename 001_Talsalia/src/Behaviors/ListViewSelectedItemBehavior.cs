using System.Globalization;
using System.Windows.Input;
using Xamarin.Forms;

namespace Talsalia.Behaviors
{
    /// <summary>
    /// Runs Command with the item picked in the list and clears the selection, so the same row can
    /// be picked again. Converter, when set, turns the ItemSelected event arguments into the
    /// command's parameter; without it the selected item is passed. The behaviour takes the list's
    /// binding context, so Command binds like the list's own properties.
    /// </summary>
    public class ListViewSelectedItemBehavior : Behavior<ListView>
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ListViewSelectedItemBehavior), null);

        public static readonly BindableProperty ConverterProperty = BindableProperty.Create(nameof(Converter), typeof(IValueConverter), typeof(ListViewSelectedItemBehavior), null);

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public IValueConverter Converter
        {
            get => (IValueConverter)GetValue(ConverterProperty);
            set => SetValue(ConverterProperty, value);
        }

        private ListView _listView;

        protected override void OnAttachedTo(ListView bindable)
        {
            base.OnAttachedTo(bindable);
            _listView = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += ListView_BindingContextChanged;
            bindable.ItemSelected += ListView_ItemSelected;
        }

        protected override void OnDetachingFrom(ListView bindable)
        {
            bindable.BindingContextChanged -= ListView_BindingContextChanged;
            bindable.ItemSelected -= ListView_ItemSelected;
            _listView = null;
            BindingContext = null;
            base.OnDetachingFrom(bindable);
        }

        private void ListView_BindingContextChanged(object sender, System.EventArgs e)
        {
            BindingContext = _listView.BindingContext;
        }

        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection raises ItemSelected again with no item, which is skipped.
            if (e.SelectedItem == null)
            {
                return;
            }

            var parameter = Converter != null ? Converter.Convert(e, typeof(object), null, CultureInfo.CurrentUICulture) : e.SelectedItem;
            _listView.SelectedItem = null;

            if (Command != null && Command.CanExecute(parameter))
            {
                Command.Execute(parameter);
            }
        }
    }
}
