/*
 * Keeps an ordered list of DpSerializer-derived items, each made with its parameterless
 * constructor and then given its own session name built from SaveName and its position, so each
 * item saves and restores its properties under a separate XML node. Resize either adds newly named
 * items or trims items from the end, and both enumerators walk the same inner list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Components.UI.Config
{
    public class DpSerializerList<T> : IEnumerable<T>
        where T : DpSerializer, new()
    {
        public string SaveName { get; set; }
        private List<T> aggList = new List<T>();

        public DpSerializerList(string saveName, int count)
        {
            SaveName = saveName;

            for (int i = 0; i < count; i++)
            {
                T item = new T();
                aggList.Add(item);
                InitItem(item);
            }
        }

        public T this[int index]
        {
            get { return aggList[index]; }
        }

        public int IndexOf(T item)
        {
            return aggList.IndexOf(item);
        }

        public int Count
        {
            get { return aggList.Count(); }
        }

        /// <summary>
        /// Growing keeps the existing names: with 3 items, Resize(5) adds items initialized as
        /// positions 3 and 4. Shrinking walks down from the last index, so Resize(1) on 3 items
        /// calls Cleanup on index 2 and then index 1 before each is removed; a negative count
        /// changes nothing.
        /// </summary>
        public void Resize(int ncount)
        {
            if (ncount > aggList.Count)
            {
                int addCount = ncount - aggList.Count;
                for (int i = 0; i < addCount; i++)
                {
                    T item = new T();
                    aggList.Add(item);
                    InitItem(item);
                }
            }
            else
            {
                if (ncount < 0) // no-op
                    return;
                for (int i = aggList.Count - 1; i >= ncount; i--)
                {
                    aggList[i].Cleanup();
                    aggList.Remove(aggList[i]);
                }
            }
        }

        public void Clear()
        {
            aggList.Clear();
        }

        public bool Contains(T item)
        {
            return aggList.Contains(item);
        }


        public void CopyTo(T[] array, int arrayIndex)
        {
            aggList.CopyTo(array, arrayIndex);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (T item in aggList)
            {
                yield return item;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            foreach (T item in aggList)
            {
                yield return item;
            }
        }

        /// <summary>
        /// Called right after Add, so IndexOf finds the item at the last position; with SaveName
        /// "cam" the third item is initialized as "cam_lindex_2". With no SaveName the item is left
        /// uninitialized, and the result of Initialize is not checked here.
        /// </summary>
        private void InitItem(T item)
        {
            if (item == null)
                return;
            int index = IndexOf(item);
            if (index >= 0 && index < aggList.Count() && !string.IsNullOrEmpty(this.SaveName))
            {
                aggList[index].Initialize(SaveName + "_lindex_" + index);
            }
        }
    }
}
