/*
 * Static grid step vectors; all lists the four unit steps in up, left, right, down order.
 */
using UnityEngine;

namespace Dungeon
{
    public class Directions
    {
        public static Vector2Int none = new Vector2Int(0, 0);
        public static Vector2Int up = new Vector2Int(0, 1);
        public static Vector2Int down = new Vector2Int(0, -1);
        public static Vector2Int left = new Vector2Int(-1, 0);
        public static Vector2Int right = new Vector2Int(1, 0);

        public static Vector2Int[] all = new Vector2Int[]
        {
            up, left, right, down
        };

        /// <summary>
        /// Entry k is the code for step k in all, and opposite steps sum to 7 (up 1 and down 6,
        /// left 3 and right 4).
        /// </summary>
        public static int[] MapDirections = new int[]
        {
            1, 3, 4, 6
        };
    }
}
