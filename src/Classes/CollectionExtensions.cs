/*
 * Adds an extension method that copies any sequence into a new ObservableCollection for binding
 * lists to the UI.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MobileTime_vNext.Classes
{
    public static class CollectionExtensions
    {
        #region Methods

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> enumerableList)
        {
            // A null source gives null, not an empty collection, so callers must check the result.
            if (enumerableList != null)
            {
                var collection = new ObservableCollection<T>();
                // Items are added one at a time in enumeration order, and a lazy query runs once
                // here.
                foreach (var item in enumerableList)
                {
                    collection.Add(item);
                }

                return collection;
            }

            return null;
        }

        #endregion
    }
}
