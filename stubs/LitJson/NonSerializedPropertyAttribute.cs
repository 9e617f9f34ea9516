// Stand-in for the changed LitJson library the game uses: marks a property that the JSON mapper
// neither writes nor reads. The game names it without a namespace, so it is declared globally.
using System;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
public class NonSerializedPropertyAttribute : Attribute
{
}
