// Stand-in for the Unity engine: the smaller namespaces that game files import (Assertions, Sprites, U2D,
// Profiling, PlayerLoop, UIElements, SocialPlatforms), each with its commonly used entry point.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception { public AssertionException(string message, string userMessage) : base(message + (userMessage != null ? " " + userMessage : "")) { } }
    /// <summary>As in Unity's player builds with UNITY_ASSERTIONS off: a failed assertion is logged, not thrown, unless raiseExceptions is set.</summary>
    public static class Assert
    {
        public static bool raiseExceptions { get; set; }
        private static void Fail(string message, string userMessage)
        {
            if (raiseExceptions) throw new AssertionException(message, userMessage);
            Debug.LogAssertion("Assertion failed. " + message + (userMessage != null ? " " + userMessage : ""));
        }
        public static void IsTrue(bool condition) { if (!condition) Fail("Value was False", null); }
        public static void IsTrue(bool condition, string message) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition) { if (condition) Fail("Value was True", null); }
        public static void IsFalse(bool condition, string message) { if (condition) Fail("Value was True", message); }
        public static void IsNull(object value) { if (!(value == null || (value is Object o && o == null))) Fail("Value was not Null", null); }
        public static void IsNull(object value, string message) { if (!(value == null || (value is Object o && o == null))) Fail("Value was not Null", message); }
        public static void IsNotNull(object value) { if (value == null || (value is Object o && o == null)) Fail("Value was Null", null); }
        public static void IsNotNull(object value, string message) { if (value == null || (value is Object o && o == null)) Fail("Value was Null", message); }
        public static void AreEqual<T>(T expected, T actual) { if (!EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Values are not equal.\nExpected: " + expected + " == " + actual, null); }
        public static void AreEqual<T>(T expected, T actual, string message) { if (!EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message); }
        public static void AreNotEqual<T>(T expected, T actual) { if (EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Values are equal.\nExpected: " + expected + " != " + actual, null); }
        public static void AreNotEqual<T>(T expected, T actual, string message) { if (EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Values are equal.\nExpected: " + expected + " != " + actual, message); }
    }
}

namespace UnityEngine.Sprites
{
    public sealed class DataUtility
    {
        public static Vector4 GetInnerUV(Sprite sprite) => new Vector4(0, 0, 1, 1);
        public static Vector4 GetOuterUV(Sprite sprite) => new Vector4(0, 0, 1, 1);
        public static Vector4 GetPadding(Sprite sprite) => Vector4.zero;
        public static Vector2 GetMinSize(Sprite sprite) => sprite == null ? Vector2.zero : new Vector2(sprite.border.x + sprite.border.z, sprite.border.y + sprite.border.w);
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        private readonly List<Sprite> m_Sprites = new List<Sprite>();
        public bool isVariant => false;
        public string tag => name;
        public int spriteCount => m_Sprites.Count;
        public bool CanBindTo(Sprite sprite) => m_Sprites.Contains(sprite);
        public Sprite GetSprite(string name) { foreach (var s in m_Sprites) if (s != null && s.name == name) return s; return null; }
        public int GetSprites(Sprite[] sprites) { int n = Math.Min(sprites.Length, m_Sprites.Count); for (int i = 0; i < n; i++) sprites[i] = m_Sprites[i]; return n; }
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }
        public static void BeginSample(string name) { }
        public static void BeginSample(string name, Object targetObject) { }
        public static void EndSample() { }
        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);
        public static long GetMonoUsedSizeLong() => GC.GetTotalMemory(false);
    }
}

namespace UnityEngine.PlayerLoop
{
    public struct Update { }
    public struct PreLateUpdate { }
    public struct PostLateUpdate { }
}

namespace UnityEngine.UIElements
{
    public enum SelectionType { None, Single, Multiple }
}

namespace UnityEngine.SocialPlatforms
{
    public enum UserScope { Global, FriendsOnly }
    public enum TimeScope { Today, Week, AllTime }
    public struct Range { public int from; public int count; public Range(int fromValue, int valueCount) { from = fromValue; count = valueCount; } }
}
