using Xamarin.Forms;

namespace Talsalia.View.Controls
{
    /// <summary>
    /// A toolbar item that can be hidden: while IsVisible is false it is taken off its page's
    /// toolbar, and it is put back when IsVisible turns true. It follows the page's binding context
    /// also while it is off the toolbar.
    /// </summary>
    public class BindableToolbarItem : ToolbarItem
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(BindableToolbarItem), true, propertyChanged: (b, o, n) => ((BindableToolbarItem)b).UpdateToolbar());

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        private Page _page;

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent is Page page && page != _page)
            {
                if (_page != null)
                {
                    _page.BindingContextChanged -= Page_BindingContextChanged;
                }
                // Taken before the page is kept, so a visibility change it brings waits for the
                // update below.
                _page = null;
                BindingContext = page.BindingContext;
                _page = page;
                _page.BindingContextChanged += Page_BindingContextChanged;
                // The page is still adding this item to its toolbar; the toolbar is changed after.
                Device.BeginInvokeOnMainThread(UpdateToolbar);
            }
        }

        private void Page_BindingContextChanged(object sender, System.EventArgs e)
        {
            BindingContext = _page.BindingContext;
        }

        private void UpdateToolbar()
        {
            if (_page == null)
            {
                return;
            }

            var shown = _page.ToolbarItems.Contains(this);
            if (IsVisible && !shown)
            {
                _page.ToolbarItems.Add(this);
            }
            else if (!IsVisible && shown)
            {
                _page.ToolbarItems.Remove(this);
            }
        }
    }
}
