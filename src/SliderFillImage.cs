/*
 * Crops its texture horizontally to mSlider.value whenever its rect resizes; a value of 0.3 gives
 * a UV rect spanning 0 to 0.3.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderFillImage : RawImage
{
    public Slider mSlider;

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();

        if(mSlider != null)
        {
            uvRect = new Rect(0, 0, mSlider.value, 1);
        }
    }
}
