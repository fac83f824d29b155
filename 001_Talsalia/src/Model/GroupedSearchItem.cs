/*
 * Holds one group of search results as an observable list, with its header's long and short names
 * and the kind of result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Talsalia.Model
{
    /// <summary>
    /// A group of search results of one kind, under its header.
    /// </summary>
    public class GroupedSearchItem : ObservableCollection<SearchItem>
    {
        public string LongName { get; set; }
        public string ShortName { get; set; }
        public SearchItemTypeEnum Type { get; set; }

        public void AddRange(IEnumerable<SearchItem> itemsToAdd)
        {
            if (itemsToAdd == null)
            {
                throw new ArgumentNullException("itemsToAdd");
            }

            // Items are added one at a time, so each raises its own change notice; a null sequence
            // throws before anything is added.
            foreach (var item in itemsToAdd)
            {
                this.Add(item);
            }
        }
    }
}
