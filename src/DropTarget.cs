/*
 * Marks a UI object as a drop spot that DraggableItem matches by ParentID.
 */
using UnityEngine;

public class DropTarget: MonoBehaviour
{
    public int ParentID;

    public int Index;
}
