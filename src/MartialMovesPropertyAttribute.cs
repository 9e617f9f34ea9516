/*
 * Attribute carrying four values fixed by its constructor: the ShowOnEditor, ShowForNormal and
 * IsFloat flags and a Comment string, none of which can change afterward.
 */
using UnityEngine;
using System;

public class MartialMovesPropertyAttribute : Attribute
{
    public MartialMovesPropertyAttribute(bool showOnEditor, bool showForNormal, bool isFloat, string comment)
    {
        this.ShowOnEditor = showOnEditor;
        this.ShowForNormal = showForNormal;
        this.Comment = comment;
        this.IsFloat = isFloat;
    }
    public bool ShowOnEditor { get; private set; }
    public bool IsFloat { get; private set; }
    public bool ShowForNormal { get; private set; }
    public string Comment { get; private set; }
}
