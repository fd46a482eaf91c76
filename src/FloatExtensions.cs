/*
 * Finds the position of a float in a sequence, matching with Mathf.Approximately instead of exact
 * equality.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dravinor
{
    public static class FloatExtensions
    {
        public static int IndexOf(this IEnumerable<float> checkList, float toCheck)
        {
            int retIndex = 0;
            foreach (float f in checkList)
            {
                if (Mathf.Approximately(f, toCheck))
                    return retIndex;
                retIndex++;
            }
            // A sequence with no close match, including an empty one, gives -1.
            return -1;
        }
    }
}
