/*
 * Turns editor actions on the timeline into changes to the animation or effect data being edited.
 * CurAnimData is checked before CurFXData, and the current frame is cast to InEditAnimFrame or
 * InEditFXFrame to match. Each channel of a frame carries Changed (it has a key) and Editted (it
 * still needs writing). Value handlers set these flags, then WriteFrameIntoData turns them into
 * inserts or removals on the sorted FrameCurve lists and clears Editted, after which the player is
 * resampled and the panels refreshed. Frames are created and selected through FrameDict and
 * FrameItemDict, which these handlers share with the rest of the class.
 */
using Custom;
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class PanelEditableAnimEditor
{
    /// <summary>
    /// Opens the image picker with the sprite shown in SpriteField preselected. The chosen sprite
    /// becomes the current frame's sprite key through OnChangeCurFrameValue, which writes it,
    /// resamples and refreshes the inspector.
    /// </summary>
    private void OnClickSprite()
    {
        PanelImagePicker panel = UIManager.Instance.OpenUnique(PanelEnum.ImagePicker) as PanelImagePicker;
        panel.SetCurSelect(SpriteField.Sp);
        panel.OnSelect = s =>
        {
            // Picking the sprite already shown is ignored, so confirming the current choice adds
            // no key.
            if (s == SpriteField.Sp) { return; }

            // Animation data is checked first, and the frame is treated as an effect frame only
            // when it is null. With no current frame the pick is dropped.
            if (CurAnimData != null)
            {
                if (CurFrame != null)
                {
                    InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                    OnChangeCurFrameValue(frame.SpriteValue,
                        new SpriteFrameData()
                        {
                            Sprite = s,
                            FullName = s.LongName
                        });
                }
            }
            else if (CurFXData != null)
            {
                if (CurFrame != null)
                {
                    InEditFXFrame frame = CurFrame as InEditFXFrame;
                    OnChangeCurFrameValue(frame.SpriteValue,
                        new SpriteFrameData()
                        {
                            Sprite = s,
                            FullName = s.LongName
                        });
                }
            }
        };
    }

    /// <summary>
    /// Opens the color picker seeded with the current color as "#" plus the RGBA hex, and keys the
    /// returned color on the current frame.
    /// </summary>
    private void OnClickColor()
    {
        Color col = ColorField.Sprite.color;
        string colStr = ColorUtility.ToHtmlStringRGBA(col);
        Action<string> ColorChange = (htmlString) =>
        {
            // colStr is the hex string as ColorUtility.ToHtmlStringRGBA returns it, without a
            // leading "#". A returned string equal to it leaves the frame untouched.
            if (colStr == htmlString) { return; }
            ColorUtility.TryParseHtmlString(htmlString, out Color c);

            // CurFrame and the data fields are read when the picker calls back, not when it
            // opened, so the color lands on whatever frame is selected at that moment.
            if (CurFrame != null)
                if (CurAnimData != null)
                {
                    InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                    OnChangeCurFrameValue(frame.SpriteColor, c);
                }
                else if (CurFXData != null)
                {
                    InEditFXFrame frame = CurFrame as InEditFXFrame;
                    OnChangeCurFrameValue(frame.SpriteColor, c);
                }
        };
        UIManager.Instance.OpenUnique(PanelEnum.SelectColor, "#" + colStr, ColorChange);
    }

    /// <summary>
    /// Sets or clears the event name of the current animation frame. Effect frames have no event
    /// channel, so nothing happens for them.
    /// </summary>
    private void OnEditEvent(string eventName)
    {
        if (CurFrame != null)
            if (CurAnimData != null)
            {
                InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                InEditFrameData<string> value = frame.Events;
                // A null or empty name counts as no event, so the key is removed rather than
                // stored as an empty string.
                value.Changed = !string.IsNullOrEmpty(eventName);
                value.Editted = true;
                value.Value = eventName;
                // Only the set path writes directly. The clear path goes through
                // OnClearCurFrameValue, which also resamples the player.
                if (value.Changed)
                    WriteFrameIntoData(CurFrame);
                else
                {
                    OnClearCurFrameValue(frame.Events);
                }
                //Make Sure InspectorPanel is correct
                UpdateInspectorPanel();
            }
    }

    /// <summary>
    /// Shared setter for one channel: it marks the channel as keyed and dirty, stores the value,
    /// then flushes the whole current frame into the curves. The channel passed in is expected to
    /// belong to CurFrame, because only CurFrame is written.
    /// </summary>
    private void OnChangeCurFrameValue<T>(InEditFrameData<T> frame, T value)
    {
        frame.Changed = true;
        frame.Editted = true;
        // The flags must be set before the write, since WriteFrameIntoData only handles channels
        // whose Editted is true and clears it afterwards.
        frame.Value = value;
        //在帧编辑框更新时，对其进行保存。
        if (CurFrame != null)
        {
            //Save Into AnimData
            WriteFrameIntoData(CurFrame);
        }

        // Resampling after the write makes the preview show the new key.
        SamplePlayer();
        //Make Sure InspectorPanel also changed
        UpdateInspectorPanel();
    }

    /// <summary>
    /// Removes one channel's key from the current frame. Changed false with Editted true makes
    /// WriteFrameIntoData delete the key at this frame's index. The stored value is kept, except
    /// for sprites, which the write step nulls.
    /// </summary>
    private void OnClearCurFrameValue<T>(InEditFrameData<T> frameData)
    {
        frameData.Changed = false;
        frameData.Editted = true;

        if (CurFrame != null)
        {
            //Save Into AnimData
            WriteFrameIntoData(CurFrame);
        }

        SamplePlayer();
        //Make Sure InspectorPanel also changed
        UpdateInspectorPanel();
    }

    /// <summary>
    /// Example: CurFrameIndex 130 becomes 120 and -3 becomes 0, so frames made here always land in
    /// the visible range 0 to 120.
    /// </summary>
    private IInEditFrame CreateNewFrameAtCurLocating()
    {
        //Locate Frame
        int index = Mathf.Clamp(CurFrameIndex, 0, 120);
        return CreateNewFrame(index);
    }

    /// <summary>
    /// Returns the frame at index, creating it when absent, and makes it the selected frame. An
    /// existing frame is selected as it is.
    /// </summary>
    private IInEditFrame CreateNewFrame(int index)
    {
        //Create Or Select New Frame
        if (!FrameDict.TryGetValue(index, out IInEditFrame newFrame))
        {
            // UpdateAnimLength runs after the new frame is in FrameDict, so the length counts it.
            if (CurAnimData != null)
            {
                newFrame = FrameDict[index] = new InEditAnimFrame();
                newFrame.Index = index;
                UpdateAnimLength();
            }
            else if (CurFXData != null)
            {
                newFrame = FrameDict[index] = new InEditFXFrame();
                newFrame.Index = index;
                UpdateAnimLength();
            }
            
            FrameItem item = GetFrameItem(newFrame);
            // Indices outside 0 to 120 still get a frame and an item, but the item stays hidden
            // because it has no timeline slot.
            if (index >= 0 && index <= 120)
            {
                item.Container.SetActive(true);
                SetFrameItemPos(item);
            }
            else
            {
                item.Container.SetActive(false);
            }
        }

        //有可能当前正在编辑，此时需要调色为NormalColor
        if (CurFrame != null)
        {
            // The previously selected item gets its normal color back before the selection moves,
            // so only one item shows as selected.
            if(FrameItemDict.TryGetValue(CurFrame, out FrameItem lastItem))
            {
                lastItem.Img.color = EditableAnimConsts.NormalFrameColor;
            }
        }
        //自动选择新帧
        CurFrame = newFrame;
        // Only frames with an item in FrameItemDict are highlighted. CurFrame is still set when no
        // item is found.
        if (FrameItemDict.TryGetValue(newFrame, out FrameItem curItem))
        {
            CurFrame = curItem.Frame;
            curItem.Img.color = EditableAnimConsts.SelectFrameColor;
        }

        // All three panels are refreshed so they show the newly selected frame.
        UpdateInspectorPanel();
        UpdateToolPanel();
        UpdateHandlePanel();
        return newFrame;
    }

    /// <summary>
    /// Drops the selected frame from the timeline: its item goes to FrameItemDict.Recycle and its
    /// FrameDict entry is removed by Index. Curve keys are not touched here; RemoveFrameInData
    /// deletes those.
    /// </summary>
    private void RemoveCurFrame()
    {
        if (CurFrame == null) { return; }
        FrameItemDict.Recycle(CurFrame);
        FrameDict.Remove(CurFrame.Index);
        UpdateAnimLength();
        // CurFrame is cleared before the refresh so the panels show no selection.
        CurFrame = null;

        SamplePlayer();
        //Make Sure InspectorPanel is correct
        UpdateInspectorPanel();
        UpdateToolPanel();
    }

    /// <summary>
    /// Deletes the keys this frame owns from the curves, using its FrameIndex. Only channels
    /// flagged Changed are searched, since the others have no key at that index. Effect frames have
    /// only sprite, color and sprite transform channels.
    /// </summary>
    private void RemoveFrameInData(IInEditFrame frame)
    {
        if (CurAnimData != null)
        {
            InEditAnimFrame inEditFrame = frame as InEditAnimFrame;
            int index = inEditFrame.FrameIndex;

            if (inEditFrame.SpriteValue.Changed)
            {
                RemoveValueFromData(CurAnimData.SpriteCurve, index);
            }
            if (inEditFrame.SpriteColor.Changed)
            {
                RemoveValueFromData(CurAnimData.ColorCurve, index);
            }
            if (inEditFrame.Events.Changed)
            {
                RemoveValueFromData(CurAnimData.EventCurve, index);
            }
            // For transform groups each component is checked on its own, so a frame that keyed
            // only rotation leaves the position and scale curves alone.
            if (inEditFrame.SpriteTrans.Position.Changed)
            {
                RemoveValueFromData(CurAnimData.SpriteTrans.PositionCurve, index);
            }
            if (inEditFrame.SpriteTrans.Rotation.Changed)
            {
                RemoveValueFromData(CurAnimData.SpriteTrans.RotationCurve, index);
            }
            if (inEditFrame.SpriteTrans.Scale.Changed)
            {
                RemoveValueFromData(CurAnimData.SpriteTrans.ScaleCurve, index);
            }
            if (inEditFrame.UpHurtSlotTrans.Position.Changed)
            {
                RemoveValueFromData(CurAnimData.UpHurtSlotTrans.PositionCurve, index);
            }
            if (inEditFrame.UpHurtSlotTrans.Rotation.Changed)
            {
                RemoveValueFromData(CurAnimData.UpHurtSlotTrans.RotationCurve, index);
            }
            if (inEditFrame.UpHurtSlotTrans.Scale.Changed)
            {
                RemoveValueFromData(CurAnimData.UpHurtSlotTrans.ScaleCurve, index);
            }
            if (inEditFrame.MiddleHurtSlotTrans.Position.Changed)
            {
                RemoveValueFromData(CurAnimData.MiddleHurtSlotTrans.PositionCurve, index);
            }
            if (inEditFrame.MiddleHurtSlotTrans.Rotation.Changed)
            {
                RemoveValueFromData(CurAnimData.MiddleHurtSlotTrans.RotationCurve, index);
            }
            if (inEditFrame.MiddleHurtSlotTrans.Scale.Changed)
            {
                RemoveValueFromData(CurAnimData.MiddleHurtSlotTrans.ScaleCurve, index);
            }
            if (inEditFrame.DownHurtSlotTrans.Position.Changed)
            {
                RemoveValueFromData(CurAnimData.DownHurtSlotTrans.PositionCurve, index);
            }
            if (inEditFrame.DownHurtSlotTrans.Rotation.Changed)
            {
                RemoveValueFromData(CurAnimData.DownHurtSlotTrans.RotationCurve, index);
            }
            if (inEditFrame.DownHurtSlotTrans.Scale.Changed)
            {
                RemoveValueFromData(CurAnimData.DownHurtSlotTrans.ScaleCurve, index);
            }
            if (inEditFrame.HitEffectSlotTrans.Position.Changed)
            {
                RemoveValueFromData(CurAnimData.HitEffectSlotTrans.PositionCurve, index);
            }
            if (inEditFrame.HitEffectSlotTrans.Rotation.Changed)
            {
                RemoveValueFromData(CurAnimData.HitEffectSlotTrans.RotationCurve, index);
            }
            if (inEditFrame.HitEffectSlotTrans.Scale.Changed)
            {
                RemoveValueFromData(CurAnimData.HitEffectSlotTrans.ScaleCurve, index);
            }
            if (inEditFrame.EnvEffectSlotTrans.Position.Changed)
            {
                RemoveValueFromData(CurAnimData.EnvEffectSlotTrans.PositionCurve, index);
            }
            if (inEditFrame.EnvEffectSlotTrans.Rotation.Changed)
            {
                RemoveValueFromData(CurAnimData.EnvEffectSlotTrans.RotationCurve, index);
            }
            if (inEditFrame.EnvEffectSlotTrans.Scale.Changed)
            {
                RemoveValueFromData(CurAnimData.EnvEffectSlotTrans.ScaleCurve, index);
            }
        }
        else if (CurFXData != null)
        {
            InEditFXFrame inEditFrame = frame as InEditFXFrame;
            int index = inEditFrame.FrameIndex;

            if (inEditFrame.SpriteValue.Changed)
            {
                RemoveValueFromData(CurFXData.SpriteCurve, index);
            }
            if (inEditFrame.SpriteColor.Changed)
            {
                RemoveValueFromData(CurFXData.ColorCurve, index);
            }
            if (inEditFrame.SpriteTrans.Position.Changed)
            {
                RemoveValueFromData(CurFXData.SpriteTrans.PositionCurve, index);
            }
            if (inEditFrame.SpriteTrans.Rotation.Changed)
            {
                RemoveValueFromData(CurFXData.SpriteTrans.RotationCurve, index);
            }
            if (inEditFrame.SpriteTrans.Scale.Changed)
            {
                RemoveValueFromData(CurFXData.SpriteTrans.ScaleCurve, index);
            }
        }
    }

    //Write All Edited Data In A Frame Into AnimData
    //need a Editted to determine these values can be discard or not
    private void WriteFrameIntoData(IInEditFrame frame, bool forceWrite = false)
    {
        // Flushes a frame's dirty channels into the curves at its FrameIndex. A dirty channel with
        // Changed adds or replaces its key, and one without removes it. Editted is then cleared so
        // the next call skips the channel. forceWrite rewrites every channel from the frame's
        // flags regardless of Editted.
        if (CurAnimData != null)
        {
            InEditAnimFrame inEditFrame = frame as InEditAnimFrame;
            int index = inEditFrame.FrameIndex;

            if (inEditFrame.SpriteValue.Editted || forceWrite)
            {
                if (inEditFrame.SpriteValue.Changed)
                    InsertValueIntoData(CurAnimData.SpriteCurve, inEditFrame.SpriteValue.Value, index);
                else
                {
                    RemoveValueFromData(CurAnimData.SpriteCurve, index);
                    // A cleared sprite also drops its value, so no leftover sprite remains in the
                    // frame.
                    inEditFrame.SpriteValue.Value = null;
                }
                inEditFrame.SpriteValue.Editted = false;
            }
            if (inEditFrame.SpriteColor.Editted || forceWrite)
            {
                if (inEditFrame.SpriteColor.Changed)
                    InsertValueIntoData(CurAnimData.ColorCurve, inEditFrame.SpriteColor.Value, index);
                else
                    RemoveValueFromData(CurAnimData.ColorCurve, index);
                inEditFrame.SpriteColor.Editted = false;
            }
            if (inEditFrame.Events.Editted || forceWrite)
            {
                if (inEditFrame.Events.Changed)
                    InsertValueIntoData(CurAnimData.EventCurve, inEditFrame.Events.Value, index);
                else
                    RemoveValueFromData(CurAnimData.EventCurve, index);
                inEditFrame.Events.Editted = false;
            }

            // Transform groups are flushed whole: if any of position, rotation or scale is dirty,
            // all three are inserted or removed by their own Changed flags, then all are marked
            // clean.
            if (!inEditFrame.SpriteTrans.IsNotEditted() || forceWrite)
            {
                InsertTransIntoData(CurAnimData.SpriteTrans, inEditFrame.SpriteTrans, index);
                inEditFrame.SpriteTrans.ResetEditted();
            }
            if (!inEditFrame.UpHurtSlotTrans.IsNotEditted() || forceWrite)
            {
                InsertTransIntoData(CurAnimData.UpHurtSlotTrans, inEditFrame.UpHurtSlotTrans, index);
                inEditFrame.UpHurtSlotTrans.ResetEditted();
            }
            if (!inEditFrame.MiddleHurtSlotTrans.IsNotEditted() || forceWrite)
            {
                InsertTransIntoData(CurAnimData.MiddleHurtSlotTrans, inEditFrame.MiddleHurtSlotTrans, index);
                inEditFrame.MiddleHurtSlotTrans.ResetEditted();
            }
            if (!inEditFrame.DownHurtSlotTrans.IsNotEditted() || forceWrite)
            {
                InsertTransIntoData(CurAnimData.DownHurtSlotTrans, inEditFrame.DownHurtSlotTrans, index);
                inEditFrame.DownHurtSlotTrans.ResetEditted();
            }
            if (!inEditFrame.HitEffectSlotTrans.IsNotEditted() || forceWrite)
            {
                InsertTransIntoData(CurAnimData.HitEffectSlotTrans, inEditFrame.HitEffectSlotTrans, index);
                inEditFrame.HitEffectSlotTrans.ResetEditted();
            }
            if (!inEditFrame.EnvEffectSlotTrans.IsNotEditted() || forceWrite)
            {
                InsertTransIntoData(CurAnimData.EnvEffectSlotTrans, inEditFrame.EnvEffectSlotTrans, index);
                inEditFrame.EnvEffectSlotTrans.ResetEditted();
            }
        }
        else if (CurFXData != null)
        {
            // Effect frames write only the sprite, the color and the sprite transform.
            InEditFXFrame inEditFrame = frame as InEditFXFrame;
            int index = inEditFrame.FrameIndex;

            if (inEditFrame.SpriteValue.Editted || forceWrite)
            {
                if (inEditFrame.SpriteValue.Changed)
                    InsertValueIntoData(CurFXData.SpriteCurve, inEditFrame.SpriteValue.Value, index);
                else
                {
                    RemoveValueFromData(CurFXData.SpriteCurve, index);
                    inEditFrame.SpriteValue.Value = null;
                }
                inEditFrame.SpriteValue.Editted = false;
            }
            if (inEditFrame.SpriteColor.Editted || forceWrite)
            {
                if (inEditFrame.SpriteColor.Changed)
                    InsertValueIntoData(CurFXData.ColorCurve, inEditFrame.SpriteColor.Value, index);
                else
                    RemoveValueFromData(CurFXData.ColorCurve, index);
                inEditFrame.SpriteColor.Editted = false;
            }

            if (!inEditFrame.SpriteTrans.IsNotEditted() || forceWrite)
            {
                InsertTransIntoData(CurFXData.SpriteTrans, inEditFrame.SpriteTrans, index);
                inEditFrame.SpriteTrans.ResetEditted();
            }
        }
    }

    /// <summary>
    /// Linear scan that removes the first key at this frame index. No match is a no-op, so removing
    /// an absent key does no harm.
    /// </summary>
    private void RemoveValueFromData<T>(FrameCurve<T> curve, int index)
    {
        int count = curve.FrameList.Count;
        for (int i = 0; i < count; i++)
        {
            //find the exact position
            if (curve.FrameList[i].FrameIndex == index)
            {
                // The method returns straight after RemoveAt, because the list has shifted and
                // count is stale.
                curve.FrameList.RemoveAt(i);
                return;
            }
        }
    }

    /// <summary>
    /// Keeps FrameList ordered by FrameIndex, provided it is already ordered. Example with keys at
    /// 2, 5 and 9: index 5 replaces that key's value, index 7 is inserted before 9 to give 2, 5, 7,
    /// 9, and index 12 passes every key and is appended.
    /// </summary>
    private void InsertValueIntoData<T>(FrameCurve<T> curve, T value, int index)
    {
        int count = curve.FrameList.Count;
        for (int i = 0; i < count; i++)
        {
            //find the exact position
            FrameData<T> compare = curve.FrameList[i];
            if (compare.FrameIndex == index)
            {
                compare.Value = value;
                return;
            }
            //didnt' encounter the index, so just insert this new frame
            if (compare.FrameIndex > index)
            {
                // The first key with a larger index marks the slot, so the new key goes in front
                // of it.
                curve.FrameList.Insert(i, new FrameData<T>()
                {
                    FrameIndex = index,
                    Value = value,
                });
                return;
            }
        }
        //didn't encounter anything, so add this one at the end
        curve.FrameList.Add(new FrameData<T>()
        {
            FrameIndex = index,
            Value = value,
        });
    }

    /// <summary>
    /// Applies one transform group at one index: each of position, rotation and scale is keyed or
    /// unkeyed from its own Changed flag, whatever its Editted flag says.
    /// </summary>
    private void InsertTransIntoData(TransformCurve curve, InEditTransFrameData value, int index)
    {
        if (value.Position.Changed)
        {
            InsertValueIntoData(curve.PositionCurve, value.Position.Value, index);
        }
        else
        {
            RemoveValueFromData(curve.PositionCurve, index);
        }

        if (value.Rotation.Changed)
        {
            InsertValueIntoData(curve.RotationCurve, value.Rotation.Value, index);
        }
        else
        {
            RemoveValueFromData(curve.RotationCurve, index);
        }

        if (value.Scale.Changed)
        {
            InsertValueIntoData(curve.ScaleCurve, value.Scale.Value, index);
        }
        else
        {
            RemoveValueFromData(curve.ScaleCurve, index);
        }
    }
}
