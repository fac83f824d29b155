using System;
using GalaSoft.MvvmLight;

namespace Talsalia.View
{
    /// <summary>
    /// Represents an item in the master page menue
    /// </summary>
    public class MasterPageItem : ObservableObject
    {
        /// <summary>
        /// Holds the title of the menu item
        /// </summary>
        private string _title;

        /// <summary>
        /// Holds a code for the associated action (e.g. for event handling)
        /// </summary>
        private string _code;

        /// <summary>
        /// Holds the source of the selection icon
        /// </summary>
        private string _selectedIconSource;

        /// <summary>
        /// Holds the source of the unselected icon
        /// </summary>
        private string _unSelectedIconSource;
        
        /// <summary>
        /// Optional target type for association with ViewModels
        /// </summary>
        private Type _targetType;

        /// <summary>
        /// Holds the selected state
        /// </summary>
        private bool _isSelected;

        /// <summary>
        /// Holds a collection of subitems of this item
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<MasterPageItem>  _subItems;

        /// <summary>
        /// Creates a new MasterPageItem instance
        /// </summary>
        public MasterPageItem()
        {
            // Created once and never replaced, so SubItems is never null. HasSubItems reads Count
            // on each access and raises no change notification when items are added or removed.
            this._subItems = new System.Collections.ObjectModel.ObservableCollection<MasterPageItem>();
        }

        /// <summary>
        /// Creates a new MasterPageItem instance
        /// </summary>
        /// <param name="selectedIconSource"></param>
        /// <param name="unSelectedIconSource"></param>
        public MasterPageItem(string selectedIconSource, string unSelectedIconSource)
            :this()
        {
            // Fields are set directly after chaining to the parameterless constructor, so no
            // PropertyChanged is raised for these first values.
            this._selectedIconSource = selectedIconSource;
            this._unSelectedIconSource = unSelectedIconSource;
        }

        /// <summary>
        /// Gets or sets the title of the menu item
        /// </summary>
        public string Title
        {
            get => this._title;
            // MVVM Light's Set raises PropertyChanged only when the new value differs from the
            // stored one. The lambda supplies the property name.
            set => this.Set(() => this.Title, ref this._title, value);
        }

        /// <summary>
        /// Gets or sets the code 
        /// </summary>
        public string Code
        {
            get => this._code;
            set => this.Set(() => this.Code, ref this._code, value);
        }

        /// <summary>
        /// Gets or sets the source of the selected icon
        /// </summary>
        public string SelectedIconSource
        {
            // Both icon sources are kept side by side; this class does not pick one from
            // IsSelected.
            get => this._selectedIconSource;
            set => this.Set(() => this.SelectedIconSource, ref this._selectedIconSource, value);
        }

        /// <summary>
        /// Gets or sets the source of the unselected icon
        /// </summary>
        public string UnSelectedIconSource
        {
            get => this._unSelectedIconSource;
            set => this.Set(() => this.UnSelectedIconSource, ref this._unSelectedIconSource, value);
        }

        /// <summary>
        /// Gets or sets an optional target type for association with ViewModels
        /// </summary>
        public Type TargetType
        {
            get => this._targetType;
            set => this.Set(() => this.TargetType, ref this._targetType, value);
        }

        /// <summary>
        /// Gets or sets the selection state
        /// </summary>
        public bool IsSelected
        {
            get => this._isSelected;
            set => this.Set(() => this.IsSelected, ref this._isSelected, value);
        }

        /// <summary>
        /// Gets if this item has subitems or not
        /// </summary>
        public bool HasSubItems => this._subItems.Count > 0;

        /// <summary>
        /// Gets an observable collection of subitems for this item
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<MasterPageItem> SubItems => this._subItems;
    }
}
