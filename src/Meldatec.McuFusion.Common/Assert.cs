/*
 * Checks arguments and throws ArgumentNullException, ArgumentException or
 * ArgumentOutOfRangeException carrying the parameter name.
 */
using System;
using System.Collections.Generic;

namespace Meldatec.McuFusion.Common
{
    /// <summary>
    /// Argument checks that throw the fitting <see cref="ArgumentException"/> kind, naming the parameter.
    /// </summary>
    public static class Assert
    {
        public static void NotNull(object value, string name)
        {
            if (value == null)
                throw new ArgumentNullException(name);
        }

        public static void NotNullOrEmpty(string value, string name)
        {
            // The null check comes first, so null gives ArgumentNullException and never reaches
            // the Length test.
            NotNull(value, name);
            if (value.Length == 0)
                throw new ArgumentException("The value cannot be empty.", name);
        }

        public static void NotNullOrEmpty<T>(ICollection<T> value, string name)
        {
            NotNull(value, name);
            if (value.Count == 0)
                throw new ArgumentException("The collection cannot be empty.", name);
        }

        /// <summary>
        /// The bound itself fails: Greater(0, "count", 0) throws, while GreaterOrEqual with the
        /// same values passes.
        /// </summary>
        public static void Greater(int value, string name, int bound)
        {
            if (value <= bound)
                throw new ArgumentOutOfRangeException(name, value, "The value must be greater than " + bound + ".");
        }

        public static void GreaterOrEqual(int value, string name, int bound)
        {
            if (value < bound)
                throw new ArgumentOutOfRangeException(name, value, "The value must be greater than or equal to " + bound + ".");
        }

        /// <summary>
        /// A null value fails too, because 'is' is false for null, but it gives ArgumentException
        /// rather than ArgumentNullException.
        /// </summary>
        public static void OfType<T>(object value, string name)
        {
            if (!(value is T))
                throw new ArgumentException("The value must be of type " + typeof (T).Name + ".", name);
        }
    }
}
