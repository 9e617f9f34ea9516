/*
 * Holds one martial ID and one move ID on a Unity object.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ActionUIItem : MonoBehaviour
{ 
    public string MartialID;
    public int MoveID;
}
