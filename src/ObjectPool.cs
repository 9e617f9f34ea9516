using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scene component pooling copies of one template transform. The template comes from the
/// inspector or from Init. Get reuses a recycled copy or instantiates a new one under the pool's
/// own transform and sets its active state; Recycle keeps a copy for the next Get.
/// </summary>
public class ObjectPool : MonoBehaviour
{
    [SerializeField]
    private Transform Template;

    private readonly Stack<Transform> mFreeStack = new Stack<Transform>();

    public void Init(Transform template)
    {
        Template = template;
    }

    public Transform Get(bool active = true)
    {
        Transform trans = mFreeStack.Count > 0 ? mFreeStack.Pop() : Instantiate(Template, transform);
        trans.gameObject.SetActive(active);
        return trans;
    }

    public void Recycle(Transform trans, bool deactivate = true)
    {
        if (deactivate)
        {
            trans.gameObject.SetActive(false);
        }
        mFreeStack.Push(trans);
    }
}
