/*
 * Abstract base for panel argument objects, which subclasses reset through Clear.
 */
using UnityEngine;

public abstract class PanelArgs
{
    public abstract void Clear();
}
