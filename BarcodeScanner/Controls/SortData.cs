/*
 * Sorts a list in place, ascending or descending, by a property given as a string, found by
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BarcodeScanner.Controls
{
    public static class SortData
    {
        /// <summary>
        /// Because the list is passed by reference, the caller's variable is replaced with a new
        /// sorted list. A null list, an empty list or an empty property name leaves it unchanged.
        /// </summary>
        public static void SortList<T>(ref List<T> lista, SortingOrder sort, string propertyToOrder)
        {
            if (!string.IsNullOrEmpty(propertyToOrder))
            {
                if (lista != null)
                {
                    if (lista.Count > 0)
                    {
                        // The property is looked up on the type of the first element, so every
                        // element must have a property of that name.
                        Type myType = lista[0].GetType();
                        if (sort == SortingOrder.Ascendant)
                        {
                            // The keys are compared as objects, so the property's values must be
                            // comparable with each other. OrderBy keeps equal keys in their
                            // original order.
                            lista = lista.OrderBy(a => myType.InvokeMember(propertyToOrder, System.Reflection.BindingFlags.GetProperty, null, a, null)).ToList();
                        }
                        else
                        {
                            lista = lista.OrderByDescending(a => myType.InvokeMember(propertyToOrder, System.Reflection.BindingFlags.GetProperty, null, a, null)).ToList();
                        }
                    }
                }
            }
        }
    }
}
