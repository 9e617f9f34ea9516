/*
 * Unity component that carries an integer ID for a building object.
 */
using UnityEngine;

public class BuildingEntity : MonoBehaviour
{
    public int ID;
}
