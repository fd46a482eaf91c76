/*
 * Tests bit overlap between enum values. HasAny widens both values to long and ANDs them; HasAll
 * uses Enum.HasFlag.
 */
using System;

namespace Dravinor
{
    public static class EnumExtensions
    {
        public static bool HasAny(this Enum @enum, Enum anotherEnum)
        {
            long num1 = Convert.ToInt64(@enum);
            long num2 = Convert.ToInt64(anotherEnum);

            // Example: flags 0b0101 and 0b0100 AND to 0b0100, so the result is true.
            return (num1 & num2) != 0;
        }

        public static bool HasAll(this Enum @enum, Enum anotherEnum)
        {
            return @enum.HasFlag(anotherEnum);
        }
    }
}
