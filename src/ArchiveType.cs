/*
 * Declares ArchiveType with two values: Load is zero and Save is one.
 */
using Steamworks.Data;
using UnityEngine;

public enum ArchiveType
{
    Load,
    Save
}
