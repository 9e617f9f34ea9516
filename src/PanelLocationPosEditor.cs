/*
 * Lists every map location whose IsShow flag is set as a toggle placed at its stored coordinates,
 * and lets the user move the selected one by dragging it or by typing X and Y values. Each change
 * is written straight back into the map info from MapModel. Show takes a target location ID and a
 * close callback, then rebuilds the list. The toggle handler stores the selected ID and
 * RectTransform in fields, and the drag closure and both input handlers use them. Closing runs the
 * callback before the panel closes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PanelLocationPosEditor : PanelBase
{
    ItemList mLocationList;

    /// <summary>
    /// ID of the selected location. It is set from Show's first argument and changed whenever a
    /// toggle turns on.
    /// </summary>
    string mTargetID;
    System.Action mCallback;

    /// <summary>
    /// Marker of the selected location, moved by dragging and by the input handlers.
    /// </summary>
    RectTransform mTargetRectTrans;

    public TMP_InputField XInput;
    public TMP_InputField YInput;

    public override void Init(params object[] args)
    {
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);

        mLocationList = mContainer["LocationRoot"].ItemList;
        mLocationList.Init();

        XInput.onEndEdit.AddListener(OnXInputEndEdit);
        YInput.onEndEdit.AddListener(OnYInputEndEdit);
    }

    public override void UnInit()
    {

    }

    public override void Show(params object[] args)
    {
        mTargetID = (string)args[0];
        mCallback = (System.Action)args[1];

        ShowLocation();
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {

    }

    public void OnCloseBtn()
    {
        mCallback?.Invoke();

        UIManager.Instance.Close(this);
    }

    public void ShowLocation()
    {
        mLocationList.GetComponent<ToggleGroup>().allowSwitchOff = true;

        {
            for (int i = 0; i < mLocationList.Count; i++)
            {
                // Turns the toggle off without notifying, so the old item's handler does not run
                // while its item is being cleared.
                mContainer[mLocationList.GetItem(i)].Toggle.SetIsOnWithoutNotify(false);
            }

            mLocationList.Clear(true);
        }

        var allMapInfos = MapModel.Instance.GetAllMapInfos();

        foreach (var location in allMapInfos)
        {
            if (location.Value.IsShow)
            {
                TransformContainer container = mContainer[mLocationList.InstantiateItem()];


                container.rectTransform.anchoredPosition = new Vector2(location.Value.Posx, location.Value.Posy);

                // The marker shows only the first character of the name, and the tooltip carries
                // the full name.
                container["LocationName"].Text.text = location.Value.GetName().Substring(0, 1);
                container.ToolTip.Init(PanelEnum.ToolTip, location.Value.GetName());

                container.SetToggleOnValueChanged((isOn) =>
                {
                    if (isOn)
                    {
                        mTargetID = location.Key;
                        mTargetRectTrans = container.rectTransform;

                        XInput.text = location.Value.Posx.ToString();
                        YInput.text = location.Value.Posy.ToString();

                        container["LocationName"].Text.color = Color.white;
                        // The drag handler exists only while this item is selected, and the else
                        // branch removes it.
                        container.SetOnDrag((go, eventData) =>
                        {
                            if (eventData.button == PointerEventData.InputButton.Left)
                            {
                                // The pointer delta is divided by the canvas scale factor to get
                                // canvas units. For example, with a scale factor of 2, a 10-pixel
                                // drag moves the marker 5 units before clamping to ±960.
                                var x = Mathf.Clamp(mTargetRectTrans.anchoredPosition.x + eventData.delta.x / UILayer.canvas.scaleFactor, -960, 960);
                                var y = Mathf.Clamp(mTargetRectTrans.anchoredPosition.y + eventData.delta.y / UILayer.canvas.scaleFactor, -675, 675);

                                mTargetRectTrans.anchoredPosition = new Vector2(x, y);

                                // Writes into the map info as the drag happens, so the model
                                // always matches the marker.
                                location.Value.Posx = x;
                                location.Value.Posy = y;
                            }
                        });
                        // Moves the selected marker to the end of its siblings so it draws above
                        // the others.
                        mTargetRectTrans.SetAsLastSibling();
                    }
                    else
                    {
                        container["LocationName"].Text.color = new Color(0.7f, 0.7f, 0.7f);
                        container.SetOnDrag(null);
                    }
                });

                // Uses isOn rather than SetIsOnWithoutNotify, so the handler runs for the location
                // matching mTargetID and makes it the selected, draggable item.
                container.Toggle.isOn = mTargetID == location.Key;
            }
        }

        mLocationList.GetComponent<ToggleGroup>().allowSwitchOff = false;
    }

    public override void OnCancel()
    {
        OnCloseBtn();
    }

    public override void OnConfirm()
    {
        OnCloseBtn();
    }

    void OnXInputEndEdit(string value)
    {
        // If parsing fails, x is left at 0. For example, "abc" becomes 0 and "1200" is clamped to
        // 960.
        float.TryParse(value, out var x);
        x = Mathf.Clamp(x, -960, 960);

        // Writes the clamped value back so the field shows what was applied.
        XInput.text = x.ToString();

        var targetMapInfo = MapModel.Instance.GetMapInfo(mTargetID);
        targetMapInfo.Posx = x;
        mTargetRectTrans.anchoredPosition = new Vector2(targetMapInfo.Posx, targetMapInfo.Posy);
    }

    void OnYInputEndEdit(string value)
    {
        float.TryParse(value, out var y);
        y = Mathf.Clamp(y, -675, 675);

        YInput.text = y.ToString();

        var targetMapInfo = MapModel.Instance.GetMapInfo(mTargetID);
        targetMapInfo.Posy = y;
        mTargetRectTrans.anchoredPosition = new Vector2(targetMapInfo.Posx, targetMapInfo.Posy);
    }

}
