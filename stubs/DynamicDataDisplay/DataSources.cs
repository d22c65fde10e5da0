// Stand-in for the outside plotting library Microsoft.Research.DynamicDataDisplay (not served by NuGet).
// Data sources, the ring buffer, and the namespaces the programs import without using a type of them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay.DataSources {
    /// <summary>
    /// Points for a line graph; DataChanged tells that they must be read again.
    /// </summary>
    public interface IPointDataSource {
        IEnumerable<Point> GetPoints();
        event EventHandler DataChanged;
    }

    /// <summary>
    /// Reads the points from a collection through the X and Y mappings, each time they are asked for.
    /// Set both mappings before the points are read. When the collection notifies a change (as
    /// RingArray does), DataChanged is raised.
    /// </summary>
    public class EnumerableDataSource<T> : IPointDataSource {
        public EnumerableDataSource(IEnumerable<T> data) {
            this.data = data;
            if (data is INotifyCollectionChanged notifying)
                notifying.CollectionChanged += (sender, e) => RaiseDataChanged();
        }

        public event EventHandler DataChanged;

        public void SetXMapping(Func<T, double> mapping) {
            xMapping = mapping;
            RaiseDataChanged();
        }

        public void SetYMapping(Func<T, double> mapping) {
            yMapping = mapping;
            RaiseDataChanged();
        }

        public IEnumerable<Point> GetPoints() {
            return data.Select(item => new Point(xMapping(item), yMapping(item)));
        }

        private void RaiseDataChanged() {
            DataChanged?.Invoke(this, EventArgs.Empty);
        }

        /////****** Private Varibales ******/////
        private readonly IEnumerable<T> data;
        private Func<T, double> xMapping = null;
        private Func<T, double> yMapping = null;
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Common {
    /// <summary>
    /// Holds at most Capacity items, oldest first; Add drops the oldest item when full. Every change
    /// raises CollectionChanged (as Reset).
    /// </summary>
    public class RingArray<T> : IEnumerable<T>, INotifyCollectionChanged {
        public RingArray(int capacity) {
            this.capacity = capacity;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count {
            get { return items.Count; }
        }

        public void Add(T item) {
            if (items.Count == capacity) items.RemoveAt(0);
            items.Add(item);
            RaiseCollectionChanged();
        }

        public void RemoveAt(int index) {
            items.RemoveAt(index);
            RaiseCollectionChanged();
        }

        public void Clear() {
            items.Clear();
            RaiseCollectionChanged();
        }

        public IEnumerator<T> GetEnumerator() {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        private void RaiseCollectionChanged() {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /////****** Private Varibales ******/////
        private readonly int capacity;
        private readonly List<T> items = new List<T>();
    }
}

// Imported by the programs, but no type of them is used.
namespace Microsoft.Research.DynamicDataDisplay.Filters {
    internal static class NamespacePlaceholder { }
}

namespace Microsoft.Research.DynamicDataDisplay.Sources {
    internal static class NamespacePlaceholder { }
}
