using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif
public class DisplayOnly : PropertyAttribute { }
