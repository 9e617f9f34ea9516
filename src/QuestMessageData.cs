/*
 * Holds the data for a quest message dialog: a list of MessageText entries read in order by
 * TryGetNextMessage, plus options and callbacks. MessageText objects come from PanelQuestMessage's
 * pool and go back to it, so Reset recycles each entry before clearing the list. Options and
 * MessageList are never created here and must be assigned before Reset or AddMessage is used. The
 * three AddMessage overloads build an entry from a quest message, from a bare entity and text, or
 * as a copy of another entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class QuestMessageOption
{
    public string Text;
    public string ConditionTriggerId;
    public Action OnClick;
}

public class MessageText
{
    public int ID;
    public bool ShowShadow;
    public bool DoFade;
    public string Sprite;
    public string EntityId;
    public string Name;
    public string Text; // 对话内容

    /// <summary>
    /// Clears every field except ID, which each AddMessage overwrites.
    /// </summary>
    public void Reset()
    {
        ShowShadow = false;
        DoFade = false;
        EntityId = null;
        Name = null;
        Text = null;
        Sprite = null;
    }
};

/// <summary>
/// 任务显示弹框
/// </summary>
public class QuestMessageData
{
    public QuestMessageType Type;
    public ulong ModId;
    public string EventId;
    public int CurrentMessageIdx;
    // 消息选项列表
    public List<QuestMessageOption> Options;
    public List<MessageText> MessageList;
    public Action<int> OnDisplayMessage;
    public Action OnFinish;
    public bool IsFadeOnFinish;
    public Action OnFadeComplete;

    public void Reset()
    {
        ModId = 0;
        EventId = null;
        CurrentMessageIdx = 0;
        Options.Clear();
        OnDisplayMessage = null;
        OnFinish = null;
        IsFadeOnFinish = false;
        OnFadeComplete = null;
        foreach (var e in MessageList)
        {
            PanelQuestMessage.RecycleMessageText(e);
        }
        MessageList.Clear();
    }

    /// <summary>
    /// Each entry is returned once, in insertion order; the cursor goes back to 0 only in Reset.
    /// </summary>
    public bool TryGetNextMessage(out MessageText message)
    {
        if (CurrentMessageIdx < MessageList.Count)
        {
            message = MessageList[CurrentMessageIdx++];
            return true;
        }
        else
        {
            message = null;
            return false;
        }
    }

    public void AddMessage(QuestMessage questMessage, string text)
    {
        var data = PanelQuestMessage.GetMessageText();
        data.ID = questMessage.GetIndex();
        data.EntityId = questMessage.EntityID;
        data.Sprite = questMessage.Sprite;
        data.Name = questMessage.Name;
        data.ShowShadow = questMessage.ShowShadow;
        data.DoFade = questMessage.FadeTransition;
        data.Text = text;
        MessageList.Add(data);
    }

    public void AddMessage(string entityId, string text)
    {
        var data = PanelQuestMessage.GetMessageText();
        // The ID is the entry's position when added, so the third entry gets 2. Name, Sprite and
        // the flags keep whatever values the pooled object holds.
        data.ID = MessageList.Count;
        data.EntityId = entityId;
        data.Text = text;
        MessageList.Add(data);
    }

    public void AddMessage(MessageText messageText, bool formatText)
    {
        // Copies into a fresh pooled entry rather than storing the given object, so the two can be
        // recycled separately. It optionally formats the text with the leader character's ID.
        var data = PanelQuestMessage.GetMessageText();
        data.ID = MessageList.Count;
        data.EntityId = messageText.EntityId;
        data.Name = messageText.Name;
        data.Text = messageText.Text;
        if (formatText)
        {
            data.Text = TextFormater.FormatDialogueText(data.Text, null, null, CharacterModel.Instance.mUserData.LeaderChrID);
        }
        data.Sprite = messageText.Sprite;
        data.ShowShadow = messageText.ShowShadow;
        data.DoFade = messageText.DoFade;
        MessageList.Add(data);
    }
}
