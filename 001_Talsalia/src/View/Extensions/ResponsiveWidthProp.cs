/*
 * XAML markup extension that picks a value from the main page's width: Query is sorted by
 * ascending MaxSize, the first set whose MaxSize is at least that width wins, and otherwise
 * Default is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View.Extensions
{
    [ContentProperty("Query")]
    public class ResponsiveWidthProp<T> : IMarkupExtension
    {
        public IList<ResponsiveSet> Query { get; set; } = new List<ResponsiveSet>();

        public T Default { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var size = GetSize();
            // Sorting comes first, so sets of 400 and 800 at width 500 give the 800 value, and a
            // width of exactly 400 matches the 400 set.
            foreach (var queryItem in Query.OrderBy(r => r.MaxSize))
            {
                if (size <= queryItem.MaxSize)
                {
                    return queryItem.Value;
                }
            }
            return Default == null ? default(T) : Default;
        }

        public int GetSize()
        {
            double width = Application.Current.MainPage.Width;
            return (int)width;
        }
    }

    [ContentProperty("Value")]
    public class ResponsiveSet
    {
        public int MaxSize { get; set; }

        public object Value { get; set; }
    }
}
