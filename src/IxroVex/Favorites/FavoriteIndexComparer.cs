using AutoRip ;
using System;
using System.Collections;
using System.Collections.Generic;

namespace IxroVex.Favorites
{
    /// <summary>
    /// Represents a favorite station index comparer that implements the IComparer interface.
    /// </summary>
    public class FavoriteIndexComparer : IComparer<FavoriteStationInterface>
    {
        /// <summary>
        /// Compares two objects and returns a value indicating whether one is less
        /// than, equal to, or greater than the other.
        /// </summary>
        /// <param name="x">The first object to compare.</param>
        /// <param name="y">The second object to compare.</param>
        /// <returns>
        /// A signed integer that indicates the relative values of <paramref name="x"/> and
        /// <paramref name="y"/>.
        /// </returns>
        public int Compare(FavoriteStationInterface x, FavoriteStationInterface y)
        {
            // If the values are the same.
            if (x == y)
                // Return 0
                return 0;

            // Compare the sort indices and return the result.
            return x.sortIndex.CompareTo(y.sortIndex);
        }
    }
}
