/*
 * Orders music items by Visability descending, so higher values sort first and equal values
 * compare as zero.
 */
using System.Collections.Generic;

namespace IxroVex
{
    public class MusicItemComparerByVisibility : IComparer<MusicUniverseBaseItem>
    {
        public int Compare(MusicUniverseBaseItem x, MusicUniverseBaseItem y)
        {
            if (x.Visability > y.Visability)
                return -1;
            return x.Visability < y.Visability ? 1 : 0;
        }
    }
}
