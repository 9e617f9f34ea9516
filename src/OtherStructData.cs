/*
 * Declares arithmetic operators, each labelled with its symbol as Description text, and the
 * background music types.
 */
using System;
using Random = UnityEngine.Random;
using UnityEngine;
using System.ComponentModel;

public enum ArithmeticOperator
{
    [Description("+")]
    Plus,
    [Description("-")]
    Minus,
    [Description("×")]
    Times,
    [Description("÷")]
    Division
}

public enum BackgroundMusicType
{
    Login,
    Game,
    Battle,
    GameOver
}
