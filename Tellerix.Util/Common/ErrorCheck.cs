/*
 * Argument and state guards that throw ArgumentNullException, ArgumentException or
 * InvalidOperationException, naming the parameter. The richer checks call NotNull first, so a null
 * string or collection reports as null rather than as empty, and the element checks build on each
 * other. Messages are formatted with the invariant culture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Tellerix.Util.Common
{
    /// <summary>
    /// Argument and state checks used across the product; each failed check throws at once.
    /// </summary>
    public static class ErrorCheck
    {
        public static void NotNull(object value, string name)
        {
            if (value == null)
                throw new ArgumentNullException(name);
        }

        public static void NotNull<T>(T value, string name)
        {
            // Boxing sends the value to the object overload, so a non-null value type always
            // passes and a null Nullable<T> fails.
            NotNull((object)value, name);
        }

        public static void NotEmpty(string value, string name)
        {
            NotNull(value, name);
            if (value.Length == 0)
                throw new ArgumentException(Format("{0} must not be empty", name), name);
        }

        public static void NotEmpty(IEnumerable value, string name)
        {
            NotNull(value, name);
            // Only one MoveNext is made, so a lazy sequence is read up to its first element.
            if (!value.GetEnumerator().MoveNext())
                throw new ArgumentException(Format("{0} must not be empty", name), name);
        }

        public static void ElementsNotNull(IEnumerable value, string name)
        {
            NotNull(value, name);
            foreach (var element in value)
                if (element == null)
                    throw new ArgumentException(Format("{0} must not hold a null element", name), name);
        }

        public static void ElementsNotEmpty(IEnumerable<string> value, string name)
        {
            ElementsNotNull(value, name);
            // Length cannot meet null here because the pass above has already thrown on any null
            // element; the sequence is enumerated twice.
            foreach (var element in value)
                if (element.Length == 0)
                    throw new ArgumentException(Format("{0} must not hold an empty element", name), name);
        }

        public static void ValidateEachElement<T>(IEnumerable<T> value, string name, Predicate<T> isValid, string message)
        {
            NotNull(value, name);
            foreach (var element in value)
                if (!isValid(element))
                    throw new ArgumentException(message, name);
        }

        /// <summary>
        /// Throws InvalidOperationException with the message when the condition does not hold.
        /// </summary>
        public static void Assert(bool condition, string message, params object[] args)
        {
            if (!condition)
                throw new InvalidOperationException(args == null || args.Length == 0 ? message : Format(message, args));
        }

        private static string Format(string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }
    }
}
