/*
 * A binary min-heap ordered by priority, kept in a flat array where the children of slot i sit at
 * 2i+1 and 2i+2. Enqueue appends at the end and sifts the new entry up. TryDequeue takes the root,
 * moves the last entry into the hole and sifts it down, so both cost O(log n). The array doubles
 * when it is full and never shrinks, and count alone marks which slots hold live entries.
 */
using global::System.Collections.Generic;

namespace CopyOf.System.Collections.Generic
{
    /// <summary>
    /// Min-priority queue on a binary heap: TryDequeue returns the element with the lowest priority.
    /// Equal priorities come out in no fixed order.
    /// </summary>
    public class PriorityQueue<TElement, TPriority>
    {
        /// <summary>
        /// Slots 0 through count-1 form the heap, with each slot's priority no greater than its
        /// children's. Slots from count on are kept at default.
        /// </summary>
        private (TElement Element, TPriority Priority)[] nodes;
        private int count;
        private readonly IComparer<TPriority> comparer;

        public PriorityQueue() : this(0) { }

        public PriorityQueue(int initialCapacity)
        {
            // A capacity of zero or less falls back to 4, which also keeps the doubling in Enqueue
            // from staying at zero.
            nodes = new (TElement, TPriority)[initialCapacity > 0 ? initialCapacity : 4];
            // With the default comparer TPriority must be comparable; otherwise the first Compare
            // call throws.
            comparer = Comparer<TPriority>.Default;
        }

        public int Count => count;

        public void Enqueue(TElement element, TPriority priority)
        {
            if (count == nodes.Length)
            {
                // global:: is needed because inside the CopyOf.System namespace a bare System
                // would name that namespace. Doubling, for example 4 to 8 to 16, keeps the growth
                // cost constant per Enqueue on average.
                global::System.Array.Resize(ref nodes, nodes.Length * 2);
            }
            int index = count++;
            // Sift up: move parents down until the new node's place is found.
            while (index > 0)
            {
                // The parent of slot i is (i-1)/2, so slots 5 and 6 both have parent 2.
                int parent = (index - 1) >> 1;
                // The >= test stops at an equal parent, so a newcomer stays below earlier entries
                // with the same priority; later sift-downs can still reorder them.
                if (comparer.Compare(priority, nodes[parent].Priority) >= 0)
                {
                    break;
                }
                // The parent is copied down instead of swapped, and the new entry is written once
                // at its final slot after the loop.
                nodes[index] = nodes[parent];
                index = parent;
            }
            nodes[index] = (element, priority);
        }

        public bool TryDequeue(out TElement element, out TPriority priority)
        {
            if (count == 0)
            {
                element = default;
                priority = default;
                return false;
            }
            element = nodes[0].Element;
            priority = nodes[0].Priority;
            // The last entry is taken out to be placed again from the root, and clearing its old
            // slot drops the references it held.
            var last = nodes[--count];
            nodes[count] = default;
            // If the queue has just become empty, the root was the only entry and nothing needs
            // placing.
            if (count > 0)
            {
                // Sift down: move the smaller child up until the last node's place is found.
                int index = 0;
                while (true)
                {
                    int child = (index << 1) + 1;
                    if (child >= count)
                    {
                        break;
                    }
                    // Pick the smaller of the two children; when only a left child exists (child +
                    // 1 == count), it is used alone.
                    if (child + 1 < count && comparer.Compare(nodes[child + 1].Priority, nodes[child].Priority) < 0)
                    {
                        child++;
                    }
                    // The <= test stops once the moving entry is no larger than the smaller child,
                    // which keeps the heap order.
                    if (comparer.Compare(last.Priority, nodes[child].Priority) <= 0)
                    {
                        break;
                    }
                    nodes[index] = nodes[child];
                    index = child;
                }
                nodes[index] = last;
            }
            return true;
        }

        public void Clear()
        {
            // Only live slots need clearing, and the array keeps its capacity.
            global::System.Array.Clear(nodes, 0, count);
            count = 0;
        }
    }
}
