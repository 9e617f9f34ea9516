// Stand-in for the changed LitJson library the game uses: the error thrown for bad JSON or an
// impossible conversion.
using System;

namespace LitJson
{
    public class JsonException : Exception
    {
        public JsonException(string message) : base(message) { }
        public JsonException(string message, Exception inner) : base(message, inner) { }
    }
}
