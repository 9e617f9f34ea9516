/*
 * Declares the AIStatus states; Normal, with value zero, is the default.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public enum AIStatus
{
    Normal,
    Sleeping,
    Training,
    Zazen,
    Gamble,
    Working,
    Confession,
    PerformMartial,
    Reading
}
