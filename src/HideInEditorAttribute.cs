/*
 * Marker attribute with no data; without an AttributeUsage it may mark any target.
 */
using UnityEngine;

public class HideInEditorAttribute : System.Attribute
{

}
