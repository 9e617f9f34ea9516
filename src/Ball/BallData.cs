/*
 * Declares an empty Unity component in the Ball namespace, with no members.
 */
namespace Ball
{
    using UnityEngine;

    public class BallData : MonoBehaviour 
    {
    }
}
