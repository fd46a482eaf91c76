// Stand-in for UnityEngine.Assertions.Assert and AssertionException (Unity engine): failed checks throw AssertionException.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    /// <summary>
    /// Derives from Exception directly, while Unity's AssertionException derives from
    /// UnityException, so a catch for UnityException misses it here.
    /// </summary>
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
    }

    public static class Assert
    {
        static void Fail(string message, string user) => throw new AssertionException(message, user);
        public static void IsTrue(bool condition, string message = null) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition, string message = null) { if (condition) Fail("Value was True", message); }
        public static void IsNull(object value, string message = null) { if (!(value == null || value is Object o && o == null)) Fail($"Value was not Null ({value})", message); }
        public static void IsNotNull(object value, string message = null) { if (value == null || value is Object o && o == null) Fail("Value was Null", message); }
        public static void AreEqual<T>(T expected, T actual, string message = null)
        { if (!EqualityComparer<T>.Default.Equals(expected, actual)) Fail($"Values are not equal.\nExpected: {expected} == {actual}", message); }
        public static void AreNotEqual<T>(T expected, T actual, string message = null)
        { if (EqualityComparer<T>.Default.Equals(expected, actual)) Fail($"Values are equal.\nExpected: {expected} != {actual}", message); }
    }
}
