/*
 * Turns ListBase into a grouped list: grouping is enabled with a subclass header template, and the
 * filtered items are split by GetGroups into groups for the ListView.
 */
namespace Bririvo.Pages.Base
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Brimevex.Mobile.Forms;
    using Xamarin.Forms;

    public abstract class ListGroupedBase<T, TGroup> : ListBase<T>
    {
        public ListGroupedBase(bool isCheckLastLoaded) : base(isCheckLastLoaded)
        {
            this.ListView.IsGroupingEnabled = true;
            // Called from the constructor, so an override runs before the subclass constructor
            // body.
            this.ListView.GroupHeaderTemplate = this.GetGroupHeaderTemplate();
        }

        protected override IEnumerable GetItemsSource(List<T> items)
        {
            if (items == null)
            {
                // Null items give an empty group list without calling GetGroups.
                return new List<TGroup>();
            }

            return this.GetGroups(items);
        }

        protected virtual List<TGroup> GetGroups(List<T> data)
        {
            throw new NotImplementedException();
        }

        protected virtual DataTemplate GetGroupHeaderTemplate()
        {
            throw new NotImplementedException();
        }
    }
}
