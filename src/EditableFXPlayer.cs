/*
 * Plays an FXData clip on a sprite. PlayAnim sets the clip and resets time, Update moves
 * SampleTime forward by deltaTime times Speed while IsPlaying is set, and Sample writes the clip's
 * transform, colour and sprite at that time onto SpriteTrans and Sprite. Init must run first,
 * since it stores the renderer's starting sprite, which Sample falls back on.
 */
using UnityEngine;

/// <summary>
/// Plays an FXData on a sprite: its transform, colour and sprite tracks. A looping effect starts
/// over at its end; any other holds its last frame.
/// </summary>
public class EditableFXPlayer : MonoBehaviour
{
    public FXData CurData { get; private set; }
    public float Speed = 1;
    public float SampleTime = 0;
    public SpriteRenderer Sprite;
    public Transform SpriteTrans;
    public Transform PlayerTrans;
    public bool IsPlaying;
    public System.Action OnFinish; // 播放完成后的回调函数

    private Sprite DefaultSprite;

    public void Init()
    {
        if (PlayerTrans == null)
        {
            PlayerTrans = transform;
        }
        DefaultSprite = Sprite.sprite;
        Speed = 1;
    }

    public void PlayAnim(FXData data)
    {
        CurData = data;
        Speed = data != null ? data.Speed : 1;
        SampleTime = 0;
        Sample(SampleTime);
    }

    private void Update()
    {
        if (!IsPlaying || CurData == null)
        {
            return;
        }

        // Once a clip that does not loop has run past its length, time stops advancing and the
        // last sampled frame stays.
        if (SampleTime > CurData.Length)
        {
            return;
        }

        SampleTime += Time.deltaTime * Speed;
        Sample(SampleTime);

        // OnFinish fires whenever a pass reaches the length, so a looping clip fires it once per
        // cycle.
        if (SampleTime >= CurData.Length)
        {
            OnFinish?.Invoke();
            if (CurData.IsLoop)
            {
                SampleTime = 0;
            }
        }
    }

    public void Sample(float time)
    {
        // With no clip, the sprite is reset to an identity transform, white and the default
        // sprite.
        if (CurData == null)
        {
            SpriteTrans.localPosition = Vector3.zero;
            SpriteTrans.localRotation = Quaternion.identity;
            SpriteTrans.localScale = Vector3.one;
            Sprite.color = Color.white;
            Sprite.sprite = DefaultSprite;
            return;
        }

        CurData.SpriteTrans.Sample(time, out var pos, out var rot, out var sca);
        SpriteTrans.localPosition = pos;
        SpriteTrans.localRotation = rot;
        SpriteTrans.localScale = sca;

        CurData.ColorCurve.Sample(time, out Color color, Color.white);
        Sprite.color = color;

        CurData.SpriteCurve.Sample(time, out SpriteFrameData sprite, null);
        // The looked-up sprite is stored on the frame data, so the manager is asked only while it
        // is still unresolved.
        if (!string.IsNullOrEmpty(sprite?.FullName) && sprite.Sprite == null)
        {
            sprite.Sprite = EditableAssetsManager.GetSprite(sprite.FullName);
        }

        if (sprite != null && sprite.Sprite != null && sprite.Sprite.Sprite != null)
            Sprite.sprite = sprite.Sprite.Sprite;
        else
            Sprite.sprite = DefaultSprite;
    }
}
