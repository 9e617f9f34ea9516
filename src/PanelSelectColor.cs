/*
 * Shows a color picker: a hue bar drives a slider, and the chosen hue fills a square panel texture
 * that fades from white to that hue across and from black upward. A pointer on the panel picks the
 * current color into the sample text and the red, green and blue fields. Show seeds everything
 * from a starting color through UpdateSwatches, which works the color back into a slider value and
 * a pointer position. The slider listener then rebuilds the panel and reads the pixel under the
 * pointer. Preset swatches, battle swatches and the confirm button pass the result to whichever
 * callback Show stored, then close the panel.
 */
using System;
using System.Collections.Generic;
using Custom;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PanelSelectColor : PanelBase
{

    #region UI Variables

    public RawImage ColorPanelImg;
    public RawImage ColorBarImg;
    public TextMeshProUGUI SampleText;
    public TMP_InputField RedInputField;
    public TMP_InputField GreenInputField;
    public TMP_InputField BlueInputField;
    public RectTransform Pointer;
    public ItemList PresetList;
    public ItemList BattleColorList;
    public List<Color> ColorPresetList;

    #endregion

    #region Private Variables

    /// <summary>
    /// A 511×511 texture refilled from mColorArraay whenever the hue changes; SetCurrentColor reads
    /// the picked color back out of it with GetPixel.
    /// </summary>
    private Texture2D ColorPanelTex;
    private Texture2D ColorBarTex;
    private RectTransform ColorPanelRectTransform;
    /// <summary>
    /// The pointer limits are half the panel's sizeDelta either side of zero, worked out once in
    /// Init; a 300-wide panel gives -150..150.
    /// </summary>
    private int PointerMaxX;
    private int PointerMinX;
    private int PointerMaxY;
    private int PointerMinY;
    /// <summary>
    /// 511 pixels give indices 0..510, the same range as the slider maximum and the 510 divisors
    /// used in the color math below.
    /// </summary>
    private const int TexPixelWidth = 511;
    private const int TexPixelHeight = 16;

    /// <summary>
    /// Show sets one of the two callbacks; every dispatch uses StringCallback when it is non-null
    /// and otherwise ColorCallback, and Hide clears both.
    /// </summary>
    private System.Action<string> StringCallback;

    private System.Action<Color> ColorCallback;

    #endregion

    #region Utils

    #endregion

    #region Panel

    /// <summary>
    /// Seven stops make six hue segments, red to yellow to green to cyan to blue to magenta and
    /// back to red; at 85 pixels each they span 0..510.
    /// </summary>
    private Color[] mColorInterval =
    {
            Color.red,
            new Color(1,1,0),
            Color.green,
            Color.cyan,
            Color.blue,
            Color.magenta,
            Color.red
    };

    public override void Init(params object[] args)
    {
        RedInputField.onEndEdit.AddListener((string a) =>
        {
            OnEndEditColorText(RedInputField);
        });
        GreenInputField.onEndEdit.AddListener((string a) =>
        {
            OnEndEditColorText(GreenInputField);
        });
        BlueInputField.onEndEdit.AddListener((string a) =>
        {

            OnEndEditColorText(BlueInputField);
        });

        // Clicking and dragging both move the pointer first and then sample, so the sample always
        // reads the pixel at the new position.
        mContainer["ColorPanel"].SetOnClick((go, eventdata) =>
        {
            UpdatePointerPos(eventdata);
            SetCurrentColor();
        });
        mContainer["ColorPanel"].SetOnDrag((go, eventdata) =>
        {
            UpdatePointerPos(eventdata);
            SetCurrentColor();
        });

        ColorPanelRectTransform = ColorPanelImg.rectTransform;

        PointerMinX = (int)(ColorPanelRectTransform.sizeDelta.x * -0.5);
        PointerMinY = (int)(ColorPanelRectTransform.sizeDelta.y * -0.5);
        PointerMaxX = (int)(ColorPanelRectTransform.sizeDelta.x * 0.5);
        PointerMaxY = (int)(ColorPanelRectTransform.sizeDelta.y * 0.5);

        // The hue bar never changes, so it is filled and uploaded once here; Apply is needed
        // before the SetPixels data shows.
        ColorBarTex = new Texture2D(TexPixelWidth, TexPixelHeight, TextureFormat.RGB24, /*mipChain*/ true);
        ColorBarImg.texture = ColorBarTex;
        ColorBarTex.SetPixels(CalcColorBarArrayColor());
        ColorBarTex.Apply();

        // The panel's pixel buffer is created here, and CalcArrayColor writes into it, so Init has
        // to run before Show or the slider can rebuild the panel.
        mColorArraay = new Color[TexPixelWidth * TexPixelWidth];
        ColorPanelTex = new Texture2D(TexPixelWidth, TexPixelWidth, TextureFormat.RGB24, /*mipChain*/ true);
        ColorPanelImg.texture = ColorPanelTex;

        mContainer["ColorBarSlider"].Slider.onValueChanged.AddListener(OnColorBarSlide);
        // A maximum of 510 lets a slider value address the bar's columns 0..510 directly.
        mContainer["ColorBarSlider"].Slider.maxValue = 510;
        mContainer["ConfirmBtn"].SetButtonOnClick(OnConfirmBtn);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);

        PresetList.Init();
        foreach(Color c in ColorPresetList)
        {
            Color curColor = c;
            var data = mContainer[PresetList.InstantiateItem(-1)];
            data.Image.color = curColor;
            data.SetButtonOnClick(() =>
            {
                if(StringCallback != null)
                {
                    // Presets send the string callback "#" plus six hex digits, for example
                    // "#FF8000".
                    StringCallback("#" + ColorUtility.ToHtmlStringRGB(curColor));
                }
                else
                {
                    ColorCallback(curColor);
                }
              
                UIManager.Instance.Close(this);
            });
        }

        BattleColorList.Init();
        foreach (KeyValuePair<int, BattleValueInfo> battleInfo in BattleModel.Instance.mGameData.BattleValueInfoMap)
        {
            var textInfo = battleInfo.Value;
            var data = mContainer[BattleColorList.InstantiateItem(-1)];
            data.Image.color = textInfo.TextColor;
            data.ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, textInfo.Description);
            data.SetButtonOnClick(() =>
            {
                if (StringCallback != null)
                {
                    // Battle entries send their stored ColorCode text unchanged rather than a
                    // string built from TextColor.
                    StringCallback(textInfo.ColorCode);
                }
                else
                {
                    ColorCallback(textInfo.TextColor);
                }

                UIManager.Instance.Close(this);
            });
        }
    }

    public override void UnInit()
    {

    }


    public override void Show(params object[] args)
    {
        Color InitColor = Color.red;
        // args[0] may be an HTML color string, a Color or null; args[1] must be the callback of
        // the matching type, and a null color keeps the red default with a string callback.
        if (args[0] != null)
        {
            switch (args[0])
            {
                case string text:
                    ColorUtility.TryParseHtmlString(text, out InitColor);
                    StringCallback = (Action<string>)args[1];
                    break;
                default:
                    InitColor = (Color)args[0];
                    ColorCallback = (Action<Color>)args[1];
                    break;
            }
        }
        else
        {
            StringCallback = (Action<string>)args[1];
        }
        UpdateSwatches(InitColor);
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        StringCallback = null;
        ColorCallback = null;
    }

    private void OnEndEditColorText(TMP_InputField inputField)
    {

        // Clamps each channel to 0..255 before the three fields are combined into a hex string;
        // text that is not a number throws in float.Parse.
        if (inputField.text.Length == 0 || float.Parse(inputField.text) < 0)
        {
            inputField.text = "0";
        }
        else if (float.Parse(inputField.text) > 255)
        {
            inputField.text = "255";
        }

        // Each field is rounded and written as two hex digits, so 255, 128 and 0 become "#ff8000".
        string color = string.Format("#{0:x2}{1:x2}{2:x2}", Mathf.RoundToInt(float.Parse(RedInputField.text)), Mathf.RoundToInt(float.Parse(GreenInputField.text)), Mathf.RoundToInt(float.Parse(BlueInputField.text)));
        if (ColorUtility.TryParseHtmlString(color, out Color endColor))
        {
            // UpdateSwatches moves the slider and pointer, and the resampled pixel then rewrites
            // all three fields.
            UpdateSwatches(endColor);
        }
    }

    public void UpdatePointerPos(PointerEventData eventData)
    {
        // When the screen point cannot be mapped into the panel, the pointer stays where it was.
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(ColorPanelRectTransform, eventData.position, eventData.pressEventCamera, out Vector2 localPos))
        {
            Pointer.localPosition = localPos;
            // Each axis is clamped on its own, so a drag past a corner pins both coordinates to
            // the panel edge.
            if (Pointer.anchoredPosition.x < PointerMinX)
            {
                Pointer.anchoredPosition = new Vector2(PointerMinX, Pointer.anchoredPosition.y);
            }
            if (Pointer.anchoredPosition.x > PointerMaxX)
            {
                Pointer.anchoredPosition = new Vector2(PointerMaxX, Pointer.anchoredPosition.y);
            }
            if (Pointer.anchoredPosition.y < PointerMinY)
            {
                Pointer.anchoredPosition = new Vector2(Pointer.anchoredPosition.x, PointerMinY);
            }
            if (Pointer.anchoredPosition.y > PointerMaxY)
            {
                Pointer.anchoredPosition = new Vector2(Pointer.anchoredPosition.x, PointerMaxY);
            }
        }
    }


    public void SetCurrentColor()
    {

        // Pointer coordinates are scaled into texture indices: on a 300×300 panel, x 150 gives
        // column 255 and y -150 gives row (1 - 0.5) × 510 = 255, with y 0 reaching the top row
        // 510.
        var xIndex = Mathf.FloorToInt(Pointer.localPosition.x / ColorPanelRectTransform.sizeDelta.x * 510);
        var yIndex = Mathf.FloorToInt(((1 + Pointer.localPosition.y / ColorPanelRectTransform.sizeDelta.y)) * 510);

        Color swatchesColor = ColorPanelTex.GetPixel(xIndex, yIndex);
        SampleText.color = swatchesColor;
        SampleText.text = ColorUtility.ToHtmlStringRGB(SampleText.color);
        // These values come from float channels times 255, so the text can hold fractions;
        // OnEndEditColorText rounds them when the fields are combined.
        RedInputField.text = (swatchesColor.r * 255).ToString();
        GreenInputField.text = (swatchesColor.g * 255).ToString();
        BlueInputField.text = (swatchesColor.b * 255).ToString();

    }

    public void SetColorPanel(Color endColor)
    {
        // The buffer is filled and uploaded before sampling, so the sample reads the new hue at
        // the unchanged pointer position.
        CalcArrayColor(endColor);
        ColorPanelTex.SetPixels(mColorArraay);
        ColorPanelTex.Apply();

        SetCurrentColor();
    }

    public void CalcArrayColor(Color endColor)
    {
        // The top row runs from white at column 0 to endColor at column 510; for pure red the step
        // is (0, -1, -1, 0)/510, so column 255 is (1, 0.5, 0.5).
        Color colorStep = (endColor - Color.white) / 510;
        Color target;
        int index;
        for (int i = 0; i < TexPixelWidth; i++)
        {
            target = Color.white + colorStep * i;
            index = (TexPixelWidth * 510 + i);
            mColorArraay[index] = target;
        }


        for (int i = 0; i < TexPixelWidth; i++)
        {
            // Each column then fades from black at row 0 up toward its top-row color, with row 509
            // reaching 509/510 of it.
            colorStep = (mColorArraay[TexPixelWidth * 510 + i] - Color.black) / 510;
            for (int j = 0; j < 510; j++)
            {
                target = Color.black + colorStep * j;
                index = (j * TexPixelWidth + i);
                mColorArraay[index] = target;
            }
        }
    }

    public Color[] CalcColorBarArrayColor()
    {
        Color[] color = new Color[TexPixelWidth * TexPixelHeight];
        int gap = 85;

        Color target = new Color(1,1,0);
        for (int arrayIndex = 0; arrayIndex < mColorInterval.Length - 1; arrayIndex++)
        {
            int start = arrayIndex * gap;
            int end = gap * (arrayIndex + 1);
            // The loop end is inclusive, so each boundary pixel is written twice; the next segment
            // writes the same stop color at its start.
            for (int i = start; i <= end; i++)
            {
                color[i] = Color.Lerp(mColorInterval[arrayIndex], mColorInterval[arrayIndex + 1], (float)(i - start) / gap);
            }
        }

        // Only row 0 is computed; rows 1..15 copy it, so the bar has the same color in every row
        // of a column.
        for (int i = 1; i < TexPixelHeight; i++)
        {
            for (int j = 0; j < TexPixelWidth; j++)
            {
                color[i * TexPixelWidth + j] = color[j];
            }
        }

        return color;
    }

    public void OnColorBarSlide(float value)
    {
        int gap = 85;

        Color endColor = mColorInterval[mColorInterval.Length - 1];
        // The slider value picks a segment and a blend within it: 127.5 gives segment 1 with
        // fraction 42.5/85 = 0.5, which is halfway from yellow to green, (0.5, 1, 0).
        int arrayIndex = (int)(value / gap);
        // Only the top value 510 gives index 6, which has no following stop, so it keeps the final
        // red.
        if (arrayIndex < mColorInterval.Length - 1)
        {
            endColor = Color.Lerp(mColorInterval[arrayIndex], mColorInterval[arrayIndex + 1], (value % gap) / gap);
        }

        SetColorPanel(endColor);
    }

    private Color[] mColorArraay;

    public void OnConfirmBtn()
    {
        if (StringCallback != null)
        {
            StringCallback("#" + ColorUtility.ToHtmlStringRGB(SampleText.color));
        }
        else
        {
            ColorCallback(SampleText.color);
        }
       
        UIManager.Instance.Close(this);
    }

    public override void OnConfirm()
    {
        OnConfirmBtn();
    }

    /// <summary>
    /// Works back from a color to the picker state: the largest channel sets the row (y = max ×
    /// 510), one minus min/max sets the column, and the hue with that channel pair rescaled sets
    /// the slider value.
    /// </summary>
    public void UpdateSwatches(Color color)
    {
        Color target;
        float x;
        float y;
        int gap = 85;
        float value = 0;
        // For (1, 0.5, 0): y = 510, x = 510, the hue green works out to 0.5, and value = 42.5,
        // which is the bar pixel for (1, 0.5, 0).
        if (color.r > color.g && color.g >= color.b)
        {
            y = color.r * 510;
            x = (1 - (color.b / color.r)) * 510;
            target = new Color(1, (((color.g - color.r) / x) * 510 + color.r) / y * 510 , 0);
            value = target.g * gap;
        
        }
        else if (color.g >= color.r && color.r > color.b)
        {
            y = color.g * 510;
            x = (1 - (color.b / color.g)) * 510;
            target = new Color(((color.r - color.g) / x * 510 + color.g) / y * 510, 1, 0);
            value = (1 - target.r) * gap + gap;
        }
        else if (color.g > color.b && color.b >= color.r)
        {
            y = color.g * 510;
            x = (1 - (color.r / color.g)) * 510;
            target = new Color(0, 1, (((color.b - color.g) / x) * 510 + color.g) / y * 510);
            value = target.b * gap + gap * 2;
        }
        else if (color.b >= color.g && color.g > color.r)
        {
            y = color.b * 510;
            x = (1 - (color.r / color.b)) * 510;
            target = new Color(0, (((color.g - color.b) / x) * 510 + color.b) / y * 510, 1);
            value = (1 - target.g) * gap + gap * 3;
        }
        else if (color.b > color.r && color.r >= color.g)
        {
            y = color.b * 510;
            x = (1 - (color.g / color.b)) * 510;
            target = new Color(((color.r - color.b) / x * 510 + color.b) / y * 510, 0, 1);
            value = target.r * gap + gap * 4;
        }
        else if (color.r >= color.b && color.b > color.g)
        {
            y = color.r * 510;
            x = (1 - (color.g / color.r)) * 510;
            target = new Color(1, 0, ((color.b - color.r) / x * 510 + color.r) / y * 510);
            value = (1 - target.b) * gap + gap * 5;
        }
        else
        {
            // Grays with equal channels land here: column 0 is the white-to-black fade for any
            // hue, so the slider value stays 0.
            y = color.r * 510;
            x = 0;
        }
        // Maps column and row back to the pointer, so x runs from 0 to the panel width and y from
        // minus the panel height up to 0, matching the inverse in SetCurrentColor.
        Pointer.localPosition = new Vector2(x * ColorPanelRectTransform.sizeDelta.x / 510,(y / 510 - 1) * ColorPanelRectTransform.sizeDelta.y);

        // Setting the slider to its current value raises no onValueChanged event, so the panel is
        // rebuilt directly in that case.
        if(mContainer["ColorBarSlider"].Slider.value == value)
        {
            OnColorBarSlide(value);
        }
        else
        {
            mContainer["ColorBarSlider"].Slider.value = value;
        }       
    }
    #endregion

}
