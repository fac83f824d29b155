/*
 * Lets a view inside this page bind to a value derived from its surroundings: when the attached
 * ParentValue changes, the enclosing page and the view's parent values are gathered, and only when
 * all are present is the view's Value bound to the page through a converter.
 */
using System;
using Talsalia.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyBookingsPage : BindableContentPage
    {
        private sealed class ParentValueContext
        {
            internal object[] parentValues;
            internal MyBookingsPage root;
        }

        // found here: https://forums.xamarin.com/discussion/15000/binding-to-a-listview-in-a-viewcell-and-binding-to-its-own-listview
        public static BindableProperty ParentValueProperty = BindableProperty.CreateAttached("ParentValue", typeof(object), typeof(MyBookingsPage), null, propertyChanged:
        (b,o,n) => {
            // Compares the exact type, so a subclass of the page is not found.
            var lastRoot = ((Xamarin.Forms.View)b).FindParent(d => d.GetType() == typeof(MyBookingsPage));
            ParentValueContext context = new ParentValueContext()
            {
                parentValues = MyBookingsPage.GetParentValues(b),
                root = lastRoot as MyBookingsPage
            };
            // An empty array passes; any null value or a missing page skips binding until
            // ParentValue changes again.
            bool hasAll = Array.TrueForAll(context.parentValues, value => value != null) && (context.root != null);
            if (hasAll)
                b.SetBinding(MyBookingsPage.ValueProperty, new Binding(".[0]", BindingMode.Default, new MyBookingsPage.GetValueConverter(), context.parentValues, null, context.root));
            return;
        });

        public MyBookingsPage()
        {
            InitializeComponent();
        }
    }
}
