/*
 * Keeps an ordered list of timeline lines in an ArrayList and raises CollectionChanged with Add or
 * Remove for every line that Add, Remove, RemoveAt or Clear handles, so a listener can track the
 * contents. Replacing an item through the indexer raises no event.
 */
using System.Collections;

namespace Mivotra.PhotonFlow.Timeline.WinForms
{
    public class TLLineCollection : ILineCollection, ICollection, IEnumerable
    {
        public enum Action
        {
            Add,
            Remove
        }

        public delegate void CollectionChangedEvent(Action action, ILine line);
        public event CollectionChangedEvent CollectionChanged;

        private ArrayList list;

        /// <summary>
		/// Public standard constructor
		/// </summary>
		public TLLineCollection()
        {
            this.list = new ArrayList();
        }

        /// <summary>
        /// Public constructor that accepts ILine
        /// </summary>
        /// <param name="line"></param>
        public TLLineCollection(ILine line)
        {
            this.list = new ArrayList();
            this.Add(line);
        }

        /// <summary>
        /// Gets or sets the ILine at given index
        /// </summary>
        public ILine this[int index]
        {
            // Items are read back with a cast to TLLine, so an ILine of any other type reads as
            // null.
            get { return list[index] as TLLine; }
            set { list[index] = value; }
        }

        /// <summary>
        /// Adds an ILine to colelction
        /// </summary>
        /// <param name="line"></param>
        public void Add(ILine line)
        {
            list.Add(line);

            if (CollectionChanged != null)
            {
                CollectionChanged(Action.Add, line);
            }
        }

        /// <summary>
        /// Removes ILine from collection
        /// </summary>
        public void Remove(ILine line)
        {
            // ArrayList.Remove does nothing for a line that isn't present, and with duplicates it
            // removes only the first one. The Remove event is raised in either case.
            list.Remove(line);
            if (CollectionChanged != null)
            {
                CollectionChanged(Action.Remove, line);
            }
        }

        /// <summary>
        /// Clears the collection
        /// </summary>
        public void Clear()
        {
            // A Remove event is raised for each line while it is still in the list, and the list
            // is emptied afterwards. A handler that changes the collection during this loop makes
            // the ArrayList enumeration throw.
            foreach (ILine line in list)
            {
                if (CollectionChanged != null)
                {
                    CollectionChanged(Action.Remove, line);
                }
            }
            list.Clear();
        }

        /// <summary>
        /// Removes ILine from given index
        /// </summary>
        /// <param name="index"></param>
        public void RemoveAt(int index)
        {
            // The line is read before removal, so the event can still report it.
            ILine line = list[index] as ILine;
            list.RemoveAt(index);
            if (CollectionChanged != null)
            {
                CollectionChanged(Action.Remove, line);
            }
        }

        /// <summary>
        /// Returns the index of given line
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public int IndexOf(ILine line)
        {
            return list.IndexOf(line);
        }

        public bool IsSynchronized
        {
            get { return list.IsSynchronized; }
        }

        public int Count
        {
            get { return list.Count; }
        }

        public void CopyTo(System.Array array, int index)
        {
            // foreach casts each item to TLLine, and copying starts at the given index of the
            // target array.
            foreach (TLLine line in list)
            {
                array.SetValue(line, index);
                index++;
            }
        }

        public object SyncRoot
        {
            get { return list.SyncRoot; }
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }
}
