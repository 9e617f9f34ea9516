/*
 * Shows queued floating text messages, at most MaxCount at once. AddFloatText queues each text and
 * starts as many as there are free slots. Each started text gets a cell that fades in, holds and
 * fades out. When its sequence completes, the cell is removed and more queued text is started.
 * PlayingSequenceMap counts the running messages, and UnLoadUserData kills them and empties
 * everything.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
//浮动信息界面
public class PanelFloatingMsg : PanelBase {

    public ItemList mItemList;

    /// <summary>
    /// Texts waiting for a free slot, shown in arrival order.
    /// </summary>
    private Queue<string> TextQueue;
    /// <summary>
    /// Running sequence per cell instance ID; its count is the number of occupied slots.
    /// </summary>
    private Dictionary<int, Sequence> PlayingSequenceMap;
    private Dictionary<int, TweenCallback> CallbackMap;

    private const int MaxCount = 8;

    public override void Init(params object[] args)
    {
        TextQueue = new Queue<string>();
        PlayingSequenceMap = new Dictionary<int, Sequence>();
        CallbackMap = new Dictionary<int, TweenCallback>();
        mItemList.Init(null);
    }

    public override void Show(params object[] args)
    {
        EventDispatcher.AddListener<string>("Record.AddFloatText", AddFloatText);
        EventDispatcher.AddListener("UnloadUserData", UnLoadUserData);
    }
    public override void Refresh(params object[] args)
    {
        
    }
    public override void Hide()
    {
        EventDispatcher.RemoveListener<string>("Record.AddFloatText", AddFloatText);
        EventDispatcher.RemoveListener("UnloadUserData", UnLoadUserData);
    }
    public override void UnInit()
    {
    }

    private void UnLoadUserData()
    {
        foreach (var item in PlayingSequenceMap)
        {
            // Kill(false) stops a sequence without running OnComplete, so no queued text starts
            // during the clear.
            item.Value.Kill(false);
        }

        PlayingSequenceMap.Clear();
        CallbackMap.Clear();
        TextQueue.Clear();
        mItemList.Clear(true);
    }

    private void AddFloatText(string text)
    {
        TextQueue.Enqueue(text);
        if (PlayingSequenceMap.Count < MaxCount)
        {
            // Starts one text per free slot, limited by what is queued; for example, 6 playing and
            // 5 queued starts 2.
            int showCount = Mathf.Min(MaxCount - PlayingSequenceMap.Count, TextQueue.Count);
            for (int i = 0; i < showCount; i++)
            {
                ShowFloatText();
            }
        }
    }

    private void ShowFloatText()
    {
        string text = TextQueue.Dequeue();
        Sequence sequence = DOTween.Sequence();
        var item = mContainer[mItemList.InstantiateItem(-1, false)];
        var floatText = item["FloatText"];
        floatText.TextMeshProUGUI.text = text;
        item.CanvasGroup.alpha = 0;
        item.Active = true;
        // Fades in over 0.3 seconds, then from the 2-second mark fades out over 0.3 seconds, for
        // about 2.3 seconds in all.
        sequence.Insert(0, item.CanvasGroup.DOFade(1, 0.3f));
        sequence.Insert(2, item.CanvasGroup.DOFade(0, 0.3f));
        sequence.SetAutoKill();
        int instanceID = item.transform.GetInstanceID();
        TweenCallback callback;
        // One completion callback is kept per cell instance ID and reused when that ID comes back.
        // It removes the cell, frees the slot and starts more queued text.
        if (!CallbackMap.TryGetValue(instanceID, out callback))
        {
            callback = () =>
            {
                mItemList.RemoveItem(item.transform, true);
                PlayingSequenceMap.Remove(instanceID);
                if (PlayingSequenceMap.Count < MaxCount)
                {
                    int showCount = Mathf.Min(MaxCount - PlayingSequenceMap.Count, TextQueue.Count);
                    for (int i = 0; i < showCount; i++)
                    {
                        ShowFloatText();
                    }
                }
            };
            CallbackMap[instanceID] = callback;
        }
        sequence.OnComplete(callback);
        // Registering the sequence takes the slot that the completion callback later frees.
        PlayingSequenceMap[instanceID] = sequence;
    }
}
