/*
 * Builds a button panel. Init must run first: it sets up ButtonList and wires closeCallback to the
 * CloseBtn element. CreateButton then adds a labelled item with its handler, and ShowButton
 * toggles one button.
 */
using UnityEngine;
using UnityEngine.Events;

public class EditorPanel : MonoBehaviour
{
	public Color[] ButtonColors;
    public ItemList ButtonList;
    private TransformContainer Container;
    public void Init(UnityAction closeCallback) {
        ButtonList.Init(null);
        Container = new TransformContainer(transform);
        Container["CloseBtn"].SetButtonOnClick(closeCallback);
    }
    public void CreateButton(string text, UnityAction callback) {
        var item = Container[ButtonList.InstantiateItem()];
        item["Text"].TextMeshProUGUI.text = text;
        item.SetButtonOnClick(callback);
    }
    public void ShowButton(int index, bool show) {
        // Indices at or past ButtonList.Count are ignored.
        if (ButtonList.Count > index) {
            Container[ButtonList.GetItem(index)].Active = show;
        }
    }
}
