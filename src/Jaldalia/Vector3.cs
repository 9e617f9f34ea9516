/*
 * Double-precision xyz holder; ToVector3 narrows each component to float for a Unity Vector3.
 */
using UnityEngine;

namespace Jaldalia
{
    public class Vector3
    {
        public double x = 0;
        public double y = 0;
        public double z = 0;

        public UnityEngine.Vector3 ToVector3 () {
            return new UnityEngine.Vector3 ((float) x, (float) y, (float) z);
        }
    }

    
}
