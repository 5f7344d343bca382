/*
 * Keeps items in a List arranged as an implicit binary min-heap: the children of index i sit at
 * 2i+1 and 2i+2, and no parent compares greater than either child. Enqueue appends an item and
 * sifts it up. Dequeue moves the last item to the root and sifts it down, so Peek and Dequeue
 * return a smallest item by CompareTo. IsValidHeap rechecks that ordering across the whole list.
 * Equal items come out in no fixed order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Contracts
{
    public class PriorityQueue<T> where T : IComparable<T>
    {
        public PriorityQueue()
        {
            items = new List<T>();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Enqueue(T item)
        {
            this.items.Add(item);

            int index = this.items.Count - 1;

            while (index > 0)
            {
                int parent = (index - 1) / 2;

                if (this.items[index].CompareTo(this.items[parent]) < 0)
                {
                    T temp = this.items[index];
                    this.items[index] = this.items[parent];
                    this.items[parent] = temp;
                }
                else
                {
                    break;
                }

                index = parent;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public T Dequeue()
        {
            int last = this.items.Count - 1;

            T result = this.items[0];
            this.items[0] = this.items[last];
            this.items.RemoveAt(last);

            --last;

            int index = 0;

            while (true)
            {
                int child = index * 2 + 1;

                if (child > last)
                    break;

                int rightChild = child + 1;

                // When both children exist, the right one is used only if it is strictly smaller,
                // so ties go to the left child.
                if (rightChild <= last && this.items[rightChild].CompareTo(this.items[child]) < 0)
                    child = rightChild;

                if (this.items[index].CompareTo(this.items[child]) > 0)
                {
                    T temp = this.items[index];
                    this.items[index] = this.items[child];
                    this.items[child] = temp;
                }
                else
                {
                    break;
                }

                index = child;
            }

            return result;
        }

        public T Peek()
        {
            return this.items[0];
        }

        public int GetCount()
        {
            return this.items.Count;
        }

        public override string ToString()
        {
            string str = "";

            for(int i = 0; i < this.items.Count; i++)
            {
                str += this.items[i].ToString() + " ";
            }

            str += "count = " + this.items.Count.ToString();
            return str;
        }

        /// <summary>
        /// Checks every parent against each child that exists; one parent greater than its child
        /// fails the whole heap.
        /// </summary>
        public bool IsValidHeap()
        {
            if (this.items.Count == 0) return true;

            int max = this.items.Count - 1;
            for (int i = 0; i < this.items.Count; i++)
            {
                int left = 2 * i + 1;
                int right = 2 * i + 2;
                if (left <= max)
                {
                    if (items[i].CompareTo(items[left]) > 0) return false;

                }
                if (right <= max)
                {
                    if (items[i].CompareTo(items[right]) > 0) return false;
                }
            }

            return true;
        }
        
        private List<T> items;
    }
}
