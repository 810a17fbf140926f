// Stand-in for NETXPF.Library, an outside library that no registry serves: only the members that
// Bmark calls, written from its callers.
namespace NETXPF.Library
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    public static class SortUtils
    {
        // A new array of the items in the comparer's order; equal items keep their order.
        public static T[] SortedArray<T>(IEnumerable<T> pItems, IComparer<T> pComparer)
        {
            return pItems.OrderBy(item => item, pComparer).ToArray();
        }

        // Compares two objects by the value of one of their properties.
        public class PropertyComparer<T> : IComparer<T>
        {
            private readonly PropertyInfo mProperty;

            public PropertyComparer(string pPropertyName)
            {
                this.mProperty = typeof(T).GetProperty(pPropertyName);
            }

            public int Compare(T pX, T pY)
            {
                return Comparer.Default.Compare(this.mProperty.GetValue(pX, null), this.mProperty.GetValue(pY, null));
            }
        }
    }
}
