/*
 * Component that exposes the SpriteRenderer of a native effect object to other code.
 */
using UnityEngine;

public class NativeFXData : MonoBehaviour
{
    public SpriteRenderer Renderer;
}
