/*
 * Shows the Sprite passed as the first Show argument, at native size or scaled down to fit a
 * 128x128 box while keeping its aspect ratio. The other lifecycle methods do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelImagePreview : PanelBase
{
    [SerializeField] private Image m_Image;

    public override void Init(params object[] args)
    {
    }

    public override void Show(params object[] args)
    {
        // args[0] must be a Sprite, because the lines below read its rect directly.
        m_Image.sprite = args[0] as Sprite;

        // For 256x64, the ratio 4 is at least 1, so the width divisor 2 gives 128x32. For 64x256,
        // the height divisor 2 gives 32x128. A 100x100 sprite stays 100x100.
        if (m_Image.sprite.rect.width > 128f || m_Image.sprite.rect.height > 128f)
        {
            var num = m_Image.sprite.rect.width / m_Image.sprite.rect.height;
            if (num < 1f)
            {
                var num2 = m_Image.sprite.rect.height / 128f;
                m_Image.rectTransform.sizeDelta = new Vector2(
                    m_Image.sprite.rect.width / num2,
                    128f
                );
            }
            else
            {
                var num3 = m_Image.sprite.rect.width / 128f;
                m_Image.rectTransform.sizeDelta = new Vector2(
                    128f,
                    m_Image.sprite.rect.height / num3
                );
            }
        }
        else
        {
            m_Image.rectTransform.sizeDelta = new Vector2(
                m_Image.sprite.rect.width,
                m_Image.sprite.rect.height
            );
        }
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
