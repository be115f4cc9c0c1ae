/*
 * Extends List<T> so that adding or inserting items through this type raises NewItem with the item
 * and an index. Add, AddRange, Insert and InsertRange hide the List<T> methods with new rather
 * than overriding them. Calls made through a List<T> or IList<T> reference therefore add items
 * without raising the event.
 */
using System;
using System.Collections.Generic;

namespace Dalnevia.Collections.Generic
{
	/// <summary>
	/// An array which grows as more items are added to it.<br/>
    /// Furthermore it implements an event ('NewItem') which is fired every time a new item is added.
	/// </summary>
	/// <typeparam name="T">The type of the items</typeparam>
    [Serializable]
    public class DynamicArray<T> : List<T>
    {
        /// <summary>
        /// Payload of NewItem. Index is the item's position after the change, or -1 when the item
        /// came in as part of a range.
        /// </summary>
        [Serializable]
        public class DynamicArrayEvenArgs<Z> : EventArgs
        {
            public int Index;
            public Z Item;

            public DynamicArrayEvenArgs(int index, Z item)
            {
                Index = index;
                Item = item;
            }
        }

        public event EventHandler<DynamicArrayEvenArgs<T>> NewItem;

        /// <summary>
        /// Called after Add, where Count-1 is the slot of the item just appended; the first Add
        /// into an empty list reports index 0.
        /// </summary>
        protected virtual void OnNewItem(T item)
        {
            if (NewItem != null)
            {
                NewItem(this, new DynamicArrayEvenArgs<T>(Count-1, item));
            }
        }
        protected virtual void OnNewItem(DynamicArrayEvenArgs<T> e)
        {
            if (NewItem != null)
            {
                NewItem(this, e);
            }
        }
        protected virtual void OnNewItem(int index, T item)
        {
            if (NewItem != null)
            {
                NewItem(this, new DynamicArrayEvenArgs<T>(index, item));
            }
        }

        public new void Add(T item)
        {
            base.Add(item);
            OnNewItem(item);
        }
        public new void AddRange(IEnumerable<T> collection)
        {
            base.AddRange(collection);
            if (NewItem != null)
            {
                // The collection is enumerated a second time here, only when a handler is
                // attached, and every item is reported with index -1 instead of its position.
                foreach (T item in collection) OnNewItem(-1, item);
            }
        }
        public new void Insert(int index, T item)
        {
            base.Insert(index, item);
            OnNewItem(index, item);
        }
        public new void InsertRange(int index, IEnumerable<T> collection)
        {
            base.InsertRange(index, collection);
            if (NewItem != null)
            {
                foreach (T item in collection) OnNewItem(-1, item);
            }
        }
    }
}
