using UnityEngine;

/// <summary>
/// Shows one tab at a time; the other tabs are hidden. The tabs are those in Tabs, or every direct child
/// when Tabs is empty; other children are left as they are. The first tab is the default tab,
/// shown when no name is given. A name or index that matches no tab hides them all.
/// </summary>
public class TabGroup : MonoBehaviour
{
    public Transform[] Tabs;

    private int TabCount => Tabs?.Length > 0 ? Tabs.Length : transform.childCount;
    private Transform Tab(int i) => Tabs?.Length > 0 ? Tabs[i] : transform.GetChild(i);

    public void Switch(string tabName = null)
    {
        if (string.IsNullOrEmpty(tabName))
        {
            Switch(0);
            return;
        }
        for (int i = 0; i < TabCount; i++)
        {
            Transform child = Tab(i);
            SetTabActive(child, child.name == tabName);
        }
    }

    public void Switch(Transform tab)
    {
        for (int i = 0; i < TabCount; i++)
        {
            Transform child = Tab(i);
            SetTabActive(child, child == tab);
        }
    }

    public void Switch(int index)
    {
        for (int i = 0; i < TabCount; i++)
        {
            SetTabActive(Tab(i), i == index);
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
