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
    }
}

namespace UnityEngine.Sprites
{
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        private readonly List<Sprite> m_Sprites = new List<Sprite>();
        public string tag => name;
        public Sprite GetSprite(string name) { foreach (var s in m_Sprites) if (s != null && s.name == name) return s; return null; }
    }
}
