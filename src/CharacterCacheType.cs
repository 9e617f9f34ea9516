/*
 * Serializable character cache kinds, with a single member, Defence, at 0.
 */
using System;

[Serializable]
public enum CharacterCacheType {
    Defence
}
