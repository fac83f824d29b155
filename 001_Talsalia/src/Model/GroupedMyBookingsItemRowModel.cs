/*
 * An observable list of grouped booking rows, labelled by a long and a short name; AddRange
 * appends items one at a time, so each addition raises its own collection-change notification.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Talsalia.Model
{
    public class GroupedMyBookingsItemRowModel : ObservableCollection<object>
    {
        public string LongName { get; set; }
        public string ShortName { get; set; }

        public void AddRange(IEnumerable<object> itemsToAdd)
        {
            if (itemsToAdd == null)
            {
                throw new ArgumentNullException("itemsToAdd");
            }

            foreach (var item in itemsToAdd)
            {
                this.Add(item);
            }
        }
    }
}
