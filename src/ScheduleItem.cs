/*
 * Unity component that only stores a character id.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ScheduleItem : MonoBehaviour
{
    public int ChrID;
}
