/*
 * Asset that holds a plain list of native effect prefabs as GameObjects.
 */
using System.Collections.Generic;
using UnityEngine;

public class NativeFXCollection : ScriptableObject
{
    public List<GameObject> FX;
}
