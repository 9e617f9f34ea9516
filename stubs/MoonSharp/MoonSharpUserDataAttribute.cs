// Stand-in for the MoonSharp Lua interpreter: the attribute that registers a class for use from
// Lua scripts. No scripts run here, so it only marks the class.
using System;

namespace MoonSharp.Interpreter
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = true, AllowMultiple = false)]
    public sealed class MoonSharpUserDataAttribute : Attribute
    {
    }
}
