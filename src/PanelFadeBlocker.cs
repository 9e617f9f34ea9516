/*
 * Fades Image to opaque over 0.7 s and back over 0.7 s, then closes the panel. An Action in
 * args[0] runs at 0.7 s, while the screen is fully covered.
 */
using DG.Tweening;
using System;
using UnityEngine.UI;

public class PanelFadeBlocker : PanelBase
{
    public Image Image;

    public override void Init(params object[] args)
    {
    }

    public override void Show(params object[] args)
    {
        Sequence sequence = DOTween.Sequence();
        sequence.Append(Image.DOFade(1, 0.7f));
        sequence.Append(Image.DOFade(0, 0.7f));

        if (args.Length > 0)
        {
            Action callback = args[0] as Action;

            sequence.InsertCallback(0.7f, () =>
            {
                callback.Invoke();
            });
        }

        sequence.OnComplete(() =>
        {
            SingletonMonoBehaviour<UIManager>.Instance.Close(this);
        });

        // Runs on unscaled time, so the fade plays even when Time.timeScale is zero.
        sequence.SetUpdate(true);
        sequence.SetAutoKill(true);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
    }

    public override void UnInit()
    {
    }
}
