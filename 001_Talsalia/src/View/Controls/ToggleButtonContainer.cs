/*
 * Turns a grid of ToggleButtons into a single-choice selector. Each ToggleButton added as a child
 * gets a tap handler and a watcher on its Value, and is styled at once. A change to SelectedValue,
 * MaxValue or any of the six styles restyles every ToggleButton child. StyleButton decides each
 * button's enablement from MaxValue and then picks one of three style pairs. A tap goes through
 * Select, whose change to SelectedValue restyles the buttons before ValueSelected and Command run.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Talsalia.View.Controls
{
    /// <summary>
    /// A grid of ToggleButtons of which one is selected: the one whose Value equals SelectedValue.
    /// A tap on an enabled button sets SelectedValue (two-way), raises ValueSelected and runs
    /// Command with the value. Buttons whose Value is above MaxValue are disabled; a negative
    /// MaxValue sets no limit. Buttons take the Selected/UnSelected/Disabled styles, their titles
    /// the matching label styles.
    /// </summary>
    public class ToggleButtonContainer : Grid
    {
        /// <summary>
        /// Matched against each button's Value, not its position. If no button has that value, none
        /// looks selected; if several share it, they all do.
        /// </summary>
        public static readonly BindableProperty SelectedValueProperty = BindableProperty.Create(nameof(SelectedValue), typeof(int), typeof(ToggleButtonContainer), 0, BindingMode.TwoWay, propertyChanged: Restyle);

        /// <summary>
        /// The default -1 means no limit. With MaxValue 2, buttons valued 0, 1 and 2 stay enabled
        /// and a button valued 3 is disabled. With MaxValue 0, only values at or below zero stay
        /// enabled.
        /// </summary>
        public static readonly BindableProperty MaxValueProperty = BindableProperty.Create(nameof(MaxValue), typeof(int), typeof(ToggleButtonContainer), -1, propertyChanged: Restyle);

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ToggleButtonContainer), null);

        /// <summary>
        /// A style change restyles every button, so styles set after the children were added still
        /// take effect.
        /// </summary>
        public static readonly BindableProperty SelectedButtonStyleProperty = BindableProperty.Create(nameof(SelectedButtonStyle), typeof(Style), typeof(ToggleButtonContainer), null, propertyChanged: Restyle);
        public static readonly BindableProperty UnSelectedButtonStyleProperty = BindableProperty.Create(nameof(UnSelectedButtonStyle), typeof(Style), typeof(ToggleButtonContainer), null, propertyChanged: Restyle);
        public static readonly BindableProperty DisabledButtonStyleProperty = BindableProperty.Create(nameof(DisabledButtonStyle), typeof(Style), typeof(ToggleButtonContainer), null, propertyChanged: Restyle);
        public static readonly BindableProperty SelectedButtonLabelStyleProperty = BindableProperty.Create(nameof(SelectedButtonLabelStyle), typeof(Style), typeof(ToggleButtonContainer), null, propertyChanged: Restyle);
        public static readonly BindableProperty UnSelectedButtonLabelStyleProperty = BindableProperty.Create(nameof(UnSelectedButtonLabelStyle), typeof(Style), typeof(ToggleButtonContainer), null, propertyChanged: Restyle);
        public static readonly BindableProperty DisabledButtonLabelStyleProperty = BindableProperty.Create(nameof(DisabledButtonLabelStyle), typeof(Style), typeof(ToggleButtonContainer), null, propertyChanged: Restyle);

        /// <summary>
        /// Raised on every tap of an enabled button, even when its value was already selected.
        /// </summary>
        public event EventHandler<ValueSelectedEventArg> ValueSelected;

        public int SelectedValue
        {
            get => (int)GetValue(SelectedValueProperty);
            set => SetValue(SelectedValueProperty, value);
        }

        public int MaxValue
        {
            get => (int)GetValue(MaxValueProperty);
            set => SetValue(MaxValueProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public Style SelectedButtonStyle
        {
            get => (Style)GetValue(SelectedButtonStyleProperty);
            set => SetValue(SelectedButtonStyleProperty, value);
        }

        public Style UnSelectedButtonStyle
        {
            get => (Style)GetValue(UnSelectedButtonStyleProperty);
            set => SetValue(UnSelectedButtonStyleProperty, value);
        }

        public Style DisabledButtonStyle
        {
            get => (Style)GetValue(DisabledButtonStyleProperty);
            set => SetValue(DisabledButtonStyleProperty, value);
        }

        public Style SelectedButtonLabelStyle
        {
            get => (Style)GetValue(SelectedButtonLabelStyleProperty);
            set => SetValue(SelectedButtonLabelStyleProperty, value);
        }

        public Style UnSelectedButtonLabelStyle
        {
            get => (Style)GetValue(UnSelectedButtonLabelStyleProperty);
            set => SetValue(UnSelectedButtonLabelStyleProperty, value);
        }

        public Style DisabledButtonLabelStyle
        {
            get => (Style)GetValue(DisabledButtonLabelStyleProperty);
            set => SetValue(DisabledButtonLabelStyleProperty, value);
        }

        /// <summary>
        /// Only ToggleButton children are wired up; any other child of the grid is never styled or
        /// tapped through here.
        /// </summary>
        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            if (child is ToggleButton button)
            {
                var tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) => Select(button);
                button.GestureRecognizers.Add(tap);
                // A change to Value restyles only this button, since both its enablement and its
                // selection depend on Value.
                button.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == ToggleButton.ValueProperty.PropertyName)
                    {
                        StyleButton(button);
                    }
                };
                StyleButton(button);
            }
        }

        /// <summary>
        /// A button disabled by MaxValue ignores taps. SelectedValue is set first, then
        /// ValueSelected is raised, then Command runs if it accepts the value.
        /// </summary>
        private void Select(ToggleButton button)
        {
            if (!button.IsEnabled)
            {
                return;
            }

            var value = button.Value;
            // Setting the value that is already selected raises no change, so no restyle runs, but
            // the event and the command below still fire.
            SelectedValue = value;
            ValueSelected?.Invoke(this, new ValueSelectedEventArg(value));
            if (Command != null && Command.CanExecute(value))
            {
                Command.Execute(value);
            }
        }

        /// <summary>
        /// Shared callback for all restyling properties. The old and new values are ignored and
        /// every ToggleButton child is styled again.
        /// </summary>
        private static void Restyle(BindableObject bindable, object oldValue, object newValue)
        {
            var container = (ToggleButtonContainer)bindable;
            foreach (var button in container.Children.OfType<ToggleButton>())
            {
                container.StyleButton(button);
            }
        }

        private void StyleButton(ToggleButton button)
        {
            // Enablement is decided here on every restyle, so an IsEnabled set elsewhere on a
            // ToggleButton is overwritten the next time a restyling property changes.
            button.IsEnabled = MaxValue < 0 || button.Value <= MaxValue;
            // The disabled case wins: a selected value above MaxValue still gets the disabled
            // styles.
            if (!button.IsEnabled)
            {
                button.Style = DisabledButtonStyle;
                button.TitleLabel.Style = DisabledButtonLabelStyle;
            }
            else if (button.Value == SelectedValue)
            {
                button.Style = SelectedButtonStyle;
                button.TitleLabel.Style = SelectedButtonLabelStyle;
            }
            else
            {
                button.Style = UnSelectedButtonStyle;
                button.TitleLabel.Style = UnSelectedButtonLabelStyle;
            }
        }
    }
}
