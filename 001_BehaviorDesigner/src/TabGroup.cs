using UnityEngine;

/// <summary>
/// Shows one direct child at a time; the others are hidden. The first child is the default tab,
/// shown when no name is given. A name or index that matches no child hides them all.
/// </summary>
public class TabGroup : MonoBehaviour
{
    public void Switch(string tabName = null)
    {
        if (string.IsNullOrEmpty(tabName))
        {
            Switch(0);
            return;
        }
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            SetTabActive(child, child.name == tabName);
        }
    }

    public void Switch(Transform tab)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            SetTabActive(child, child == tab);
        }
    }

    public void Switch(int index)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            SetTabActive(transform.GetChild(i), i == index);
        }
    }

    private static void SetTabActive(Transform tab, bool active)
    {
        if (tab.gameObject.activeSelf != active)
        {
            tab.gameObject.SetActive(active);
        }
    }
}
