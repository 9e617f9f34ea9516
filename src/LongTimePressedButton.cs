/*
 * Turns a held left click into repeated clicks. Once the pointer has stayed down on an
 * interactable Button for thresholdTime seconds, Update invokes the button's onClick, then again
 * every 0.05 seconds while it is held. Releasing the pointer, leaving the button, or the button
 * becoming non-interactable ends the hold.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// 长按按钮，在按下后，一段时间内调用单机方法，同时延长一段时间后连续调用
/// 需要给按钮所在物体添加LongTimePressedButton脚本
/// </summary>
[RequireComponent(typeof(Button))]
public class LongTimePressedButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    /// <summary>
    /// Hold time before the first repeated onClick. It is measured with Time.time, so it follows
    /// the time scale.
    /// </summary>
    public float thresholdTime = 1f;

    private Button button;
    private bool isPointerDown = false;
    private bool isStarted = false;

    private float lastTime = 0;

    public void OnPointerDown(PointerEventData eventData)
    {
        // Only a left press on an interactable Button starts a hold; any other press leaves the
        // state untouched.
        if (eventData.button != PointerEventData.InputButton.Left || !button.interactable)
            return;

        isPointerDown = true;

        lastTime = Time.time;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isPointerDown = false;
        isStarted = false;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isPointerDown = false;
        isStarted = false;
    }

    void Awake()
    {
        button = GetComponent<Button>();
    }

    void Update()
    {
        if (!isPointerDown)
            return;

        if (!isStarted)
        {
            // With thresholdTime 1 and a press at 10.0, onClick fires on the first frame at or
            // after 11.0, then about every 0.05 seconds, at most once per frame.
            if (Time.time - lastTime >= thresholdTime)
            {
                isStarted = true;
                lastTime = Time.time;

                if (button.interactable)
                    button.onClick.Invoke();
                else
                {
                    isPointerDown = false;
                    isStarted = false;
                }
            }
        }
        else
        {
            if (Time.time - lastTime >= 0.05f)
            {
                lastTime = Time.time;

                if (button.interactable)
                    button.onClick.Invoke();
                else
                {
                    isPointerDown = false;
                    isStarted = false;
                }
            }
        }


    }

}
