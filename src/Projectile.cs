/*
 * Serializable projectile record holding a type code, a name and an integer speed.
 */
using System;
using UnityEngine;

[Serializable]
public class Projectile
{
    public int Type;
    public string Name;
    public int Speed;
}
