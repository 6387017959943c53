using System.Collections;
using System.Collections.Generic;

namespace Autodesk.SmartMonkey.Compatibility.CollectionExtension.Collection
{
    /// <summary>
    /// Compares by each comparer in turn: the first one that tells the two apart decides. A view's CustomSort
    /// takes it as a non-generic IComparer.
    /// </summary>
    public class ChainComparer<T> : IComparer<T>, IComparer
    {
        private readonly IComparer<T>[] m_comparers;

        public ChainComparer(params IComparer<T>[] comparers)
        {
            m_comparers = comparers;
        }

        public int Compare(T x, T y)
        {
            foreach (IComparer<T> comparer in m_comparers)
            {
                int result = comparer.Compare(x, y);
                if (result != 0)
                    return result;
            }
            return 0;
        }

        int IComparer.Compare(object x, object y)
        {
            return Compare((T)x, (T)y);
        }
    }
}
