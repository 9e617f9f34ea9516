// Stand-in for the UIWidgets library: a list that raises OnChange when items are added, removed
// or reordered, or when an observed item (IObservable) changes. Between BeginUpdate and EndUpdate
// the changes are collected and raised once at the end. With Comparison set the list keeps
// itself sorted.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UIWidgets
{
    public class ObservableList<T> : IList<T>, IReadOnlyList<T>, IObservable
    {
        readonly List<T> items;
        readonly bool observeItems;
        int updateLevel;
        bool changePending;
        Comparison<T> comparison;

        /// <summary>Raised for any change of the list or of an observed item.</summary>
        public event OnChange OnChange;

        internal event Action<T> ItemAdded;
        internal event Action<T> ItemRemoved;

        public ObservableList(bool observeItems = true)
        {
            items = new List<T>();
            this.observeItems = observeItems;
        }

        public Comparison<T> Comparison
        {
            get => comparison;
            set
            {
                comparison = value;
                if (comparison != null)
                {
                    items.Sort(comparison);
                    CollectionChanged();
                }
            }
        }

        public int Count => items.Count;
        public bool IsReadOnly => false;

        public T this[int index]
        {
            get => items[index];
            set
            {
                Detach(items[index]);
                Attach(value, index);
                SortIfNeeded();
                CollectionChanged();
            }
        }

        public void BeginUpdate()
        {
            updateLevel++;
        }

        public void EndUpdate()
        {
            if (updateLevel > 0)
                updateLevel--;
            if (updateLevel == 0 && changePending)
            {
                changePending = false;
                OnChange?.Invoke();
            }
        }

        /// <summary>Raises the collection change now (or at EndUpdate while updating).</summary>
        public void CollectionChanged()
        {
            if (updateLevel > 0)
            {
                changePending = true;
                return;
            }
            OnChange?.Invoke();
        }

        void ItemChanged()
        {
            if (updateLevel > 0)
            {
                changePending = true;
                return;
            }
            OnChange?.Invoke();
        }

        void Attach(T item, int index = -1)
        {
            if (index < 0) items.Add(item);
            else items[index] = item;
            if (observeItems && item is IObservable observable)
                observable.OnChange += ItemChanged;
            ItemAdded?.Invoke(item);
        }

        void Detach(T item)
        {
            if (observeItems && item is IObservable observable)
                observable.OnChange -= ItemChanged;
            ItemRemoved?.Invoke(item);
        }

        void SortIfNeeded()
        {
            if (comparison != null)
                items.Sort(comparison);
        }

        public void Add(T item)
        {
            Attach(item);
            SortIfNeeded();
            CollectionChanged();
        }

        public void Insert(int index, T item)
        {
            items.Insert(index, default(T));
            Attach(item, index);
            SortIfNeeded();
            CollectionChanged();
        }

        public bool Remove(T item)
        {
            int index = items.IndexOf(item);
            if (index < 0)
                return false;
            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            T item = items[index];
            items.RemoveAt(index);
            Detach(item);
            CollectionChanged();
        }

        public void Clear()
        {
            T[] old = items.ToArray();
            items.Clear();
            for (int i = 0; i < old.Length; i++)
                Detach(old[i]);
            CollectionChanged();
        }

        public void Sort()
        {
            if (comparison != null) items.Sort(comparison);
            else items.Sort();
            CollectionChanged();
        }

        /// <summary>Sorts once by the given comparison; the list's own Comparison stays as it is.</summary>
        public void Sort(Comparison<T> sortComparison)
        {
            items.Sort(sortComparison);
            CollectionChanged();
        }

        public bool Contains(T item) => items.Contains(item);
        public int IndexOf(T item) => items.IndexOf(item);
        public void CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);
        public List<T>.Enumerator GetEnumerator() => items.GetEnumerator();
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
