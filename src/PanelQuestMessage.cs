/*
 * Queues dialogue batches that arrive as EventDispatcher events and shows them one line per click
 * or confirm. When a batch runs out of lines, it shows that batch's options or finishes the batch,
 * runs its callbacks and an end trigger, and then moves to the next batch. The panel closes itself
 * once the queue is empty. Static pools reuse QuestMessageData and MessageText objects across
 * panels. The ShowingOption, Fading and PendingToFade flags gate ProcessMessages, so input is
 * ignored while a choice or a fade is pending. Lines shown outside battle are collected as
 * RecordData and handed to RecordModel in Hide. Show must run before any message event arrives,
 * because it registers the listeners and acquires TextList.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PanelQuestMessage : PanelBase
{
    /// <summary>
    /// Static pools shared by every instance of the panel; getters pop or allocate, and recyclers
    /// call Reset before pushing.
    /// </summary>
    private static Stack<QuestMessageData> DataPool = new();
    private static Stack<MessageText> TextPool = new();

    public TextMeshProUGUI EntityName;
    public TextMeshProUGUI Content;
    public GameObject EntityNameGO;
    public ItemList OptionItemList;

    /// <summary>
    /// The head of the queue is always the batch on screen, and later batches wait behind it.
    /// </summary>
    private Queue<QuestMessageData> Messages = new Queue<QuestMessageData>();
    /// <summary>
    /// Taken from ListPool in Show and returned in Hide; both ShowContent and CacheMessage append
    /// to it.
    /// </summary>
    private List<RecordData> TextList;

    /// <summary>
    /// Stays false until the fade-in started in Show completes, so early clicks cannot advance
    /// text.
    /// </summary>
    private bool CanClick = false;

    private CharacterImageItem mCharacterImageItem;

    /// <summary>
    /// True while an option list waits for a choice; ProcessMessages returns early until an option
    /// is clicked.
    /// </summary>
    private bool ShowingOption;
    /// <summary>
    /// True while a FadeBlocker panel is open for this panel; it is cleared in the fade callback.
    /// </summary>
    private bool Fading;
    /// <summary>
    /// Copied from the DoFade flag of the last shown line, so the next advance fades first instead
    /// of showing text.
    /// </summary>
    private bool PendingToFade;

    /// <summary>
    /// A pooled instance only gets Type overwritten and relies on the Reset done at recycle time; a
    /// new instance starts with empty MessageList and Options.
    /// </summary>
    public static QuestMessageData GetQuestMessageData(QuestMessageType type = QuestMessageType.Common)
    {
        if (DataPool.Count > 0)
        {
            QuestMessageData data = DataPool.Pop();
            data.Type = type;
            return data;
        }
        else
        {
            return new QuestMessageData()
            {
                Type = type,
                MessageList = new(),
                Options = new(),
            };
        }
    }

    /// <summary>
    /// Null input is ignored.
    /// </summary>
    public static void RecycleQuestMessageData(QuestMessageData data)
    {
        if (data != null)
        {
            data.Reset();
            DataPool.Push(data);
        }
    }

    /// <summary>
    /// A pooled text is returned as it is, since it was already Reset when it was recycled.
    /// </summary>
    public static MessageText GetMessageText()
    {
        if (TextPool.Count > 0)
        {
            return TextPool.Pop();
        }
        else
        {
            return new MessageText();
        }
    }

    public static void RecycleMessageText(MessageText text)
    {
        if (text != null)
        {
            text.Reset();
            TextPool.Push(text);
        }
    }

    #region Panel Method
    public override void Init(params object[] args)
    {
        // The container's own click, which covers the whole panel, advances the text; the menu
        // button opens the options panel instead.
        OptionItemList.Init(null);

        mContainer.SetButtonOnClick(OnClickBtn);
        mContainer["MenuBtn"].SetButtonOnClick(OnMenuBtn);
    }

    public override void Show(params object[] args)
    {
        // A portrait item is acquired on each Show and disposed in Hide.
        mCharacterImageItem = CharacterImageItem.Get(transform.Find("ChrRoot/ImageItem"), 1);

        CanClick = false;

        OptionItemList.Clear(true);

        TextList = ListPool<RecordData>.Get();

        EventDispatcher.AddListener<ulong, string, string, string>("AddCommonMessage", AddCommonMessage);
        EventDispatcher.AddListener<ulong, string, string, string, bool>("AddCommonMessageWithName", AddCommonMessageWithName);
        EventDispatcher.AddListener<QuestMessageData>("AddMessageData", AddMessageData);
        EventDispatcher.AddListener<RecordData>("CacheMessage", CacheMessage);

        UIManager.Instance.CloseAllPopUpExceptFor((int)PanelEnum.QuestMessage);
        mContainer.CanvasGroup.alpha = 0;
        // The panel starts at alpha 0 and fades to 1 over 0.5 seconds on independent update, so
        // the fade still runs when time scale is 0; SetClick enables input at the end.
        mContainer.CanvasGroup.DOFade(1f, 0.5f).SetUpdate(isIndependentUpdate: true).SetAutoKill(true).OnComplete(SetClick);

        // Hides the battle bottom UI while dialogue is up; Hide turns it back on under the same
        // check.
        if (UIManager.Instance.IsUniquePanelOpened(PanelEnum.Battle))
        {
            EventDispatcher.Broadcast("Battle.ActiveBottomUI", false);
        }
    }

    private void SetClick()
    {
        CanClick = true;
    }

    public override void Refresh(params object[] args)
    {

    }

    /// <summary>
    /// Listeners are removed before the cached records are flushed in display order to RecordModel,
    /// and then the list goes back to its pool.
    /// </summary>
    public override void Hide()
    {
        mCharacterImageItem.Dispose();
        CanClick = false;
        Messages.Clear();

        EventDispatcher.RemoveListener<ulong, string, string, string>("AddCommonMessage", AddCommonMessage);
        EventDispatcher.RemoveListener<ulong, string, string, string, bool>("AddCommonMessageWithName", AddCommonMessageWithName);
        EventDispatcher.RemoveListener<QuestMessageData>("AddMessageData", AddMessageData);
        EventDispatcher.RemoveListener<RecordData>("CacheMessage", CacheMessage);

        foreach (var data in TextList)
        {
            RecordModel.Instance.AddRecord(data);
        }
        ListPool<RecordData>.Recycle(TextList);

        if (UIManager.Instance.IsUniquePanelOpened(PanelEnum.Battle))
        {
            EventDispatcher.Broadcast("Battle.ActiveBottomUI", true);
        }
    }

    public override void UnInit()
    {
    }

    #endregion

    /// <summary>
    /// Display starts only when this batch is the only one queued; otherwise it waits for earlier
    /// batches to finish.
    /// </summary>
    private void AddMessageData(QuestMessageData messageData)
    {
        Messages.Enqueue(messageData);

        if (Messages.Count == 1)
        {
            ShowContent();
        }
    }

    /// <summary>
    /// Appends a line to the queued Common batch that has the same ModId and EventId, so
    /// consecutive lines from one event form a single batch; a new batch is created only when none
    /// matches.
    /// </summary>
    private void AddCommonMessage(ulong modId, string id, string entityID, string msg)
    {
        bool needStartProcess = false;
        QuestMessageData data = null;
        foreach (var messageData in Messages)
        {
            if (messageData.Type == QuestMessageType.Common && messageData.ModId == modId && messageData.EventId == id)
            {
                data = messageData;
                break;
            }
        }
        if (data == null)
        {
            needStartProcess = true;
            data = GetQuestMessageData(QuestMessageType.Common);
            data.ModId = modId; data.EventId = id;
            Messages.Enqueue(data);
        }

        var text = GetMessageText();
        text.Text = msg; text.EntityId = entityID;
        data.MessageList.Add(text);

        // needStartProcess stops a re-show when the line joined the head batch that is already on
        // screen. For example, if batch A is showing and the count is 1, appending to A keeps the
        // current line, and the new one appears on the next click.
        if (Messages.Count == 1 && needStartProcess)
        {
            ShowContent();
        }
    }

    /// <summary>
    /// Uses the same merging as AddCommonMessage, but the line carries an explicit speaker name and
    /// shadow flag instead of an entity id.
    /// </summary>
    private void AddCommonMessageWithName(ulong modId, string id, string name, string msg, bool showShadow)
    {
        bool needStartProcess = false;
        QuestMessageData data = null;
        foreach (var messageData in Messages)
        {
            if (messageData.Type == QuestMessageType.Common && messageData.ModId == modId && messageData.EventId == id)
            {
                data = messageData;
                break;
            }
        }
        if (data == null)
        {
            needStartProcess = true;
            data = GetQuestMessageData(QuestMessageType.Common);
            data.ModId = modId; data.EventId = id;
            Messages.Enqueue(data);
        }

        var text = GetMessageText();
        text.Text = msg; text.Name = name; text.ShowShadow = showShadow;
        data.MessageList.Add(text);

        if (Messages.Count == 1 && needStartProcess)
        {
            ShowContent();
        }
    }

    /// <summary>
    /// Each advance does exactly one thing: nothing, start a pending fade, show the head batch's
    /// next line, or end the batch.
    /// </summary>
    private void ProcessMessages()
    {
        if (Messages.Count == 0) return;

        if (ShowingOption || Fading)
        {
            return;
        }

        if (PendingToFade)
        {
            PendingToFade = false;
            // The fade consumes this advance; its callback calls ProcessMessages again, and
            // because PendingToFade is now cleared, the next line is shown.
            FadeOnDisplayMessage();
            return;
        }

        QuestMessageData data = Messages.Peek();
        if (data.CurrentMessageIdx < data.MessageList.Count)
        {
            ShowContent();
        }
        else
        {
            // ShowOptions leaves ShowingOption false when there are no options, so a batch without
            // options completes immediately.
            ShowOptions(data);
            if (!ShowingOption)
            {
                OnMessageDataProcessingComplete(data);
            }
        }
    }

    /// <summary>
    /// OnFinish runs first. Then a Common batch with an EventId fires the QueueMessageEnd trigger
    /// with the batch in a pooled context. Only after that is the batch recycled, either directly
    /// or after the fade.
    /// </summary>
    private void OnMessageDataProcessingComplete(QuestMessageData messageData)
    {
        if (messageData.OnFinish != null)
        {
            messageData.OnFinish();
        }

        if (messageData.Type == QuestMessageType.Common)
        {
            if (!string.IsNullOrEmpty(messageData.EventId))
            {
                var context = ContextModel.Instance.GetContext();
                context.SetObjectArg(ContextArgType.QuestMessageData, messageData);
                TriggerModel.Instance.TriggerEvent(CustomFunctionType.QueueMessageEnd, context);
                ContextModel.Instance.Recycle(context);
            }
        }
        if (messageData.IsFadeOnFinish)
        {
            FadeOnFinish(messageData);
        }
        else
        {
            RecycleQuestMessageData(messageData);
            NextMessageData();
        }
    }

    private void NextMessageData()
    {
        // Must run after the finished batch is done, since Peek elsewhere always assumes the head
        // is the current batch. A batch whose end closed the panel (a battle's preparation closes the
        // popups) finds the queue emptied by Hide.
        Messages.TryDequeue(out _);

        // The next batch starts at once; an empty queue closes the panel, which triggers Hide.
        if (Messages.Count > 0)
        {
            ProcessMessages();
        }
        else
        {
            UIManager.Instance.Close(this);
        }
    }

    /// <summary>
    /// Shows the next line of the head batch and does nothing if TryGetNextMessage yields none.
    /// </summary>
    private void ShowContent()
    {
        QuestMessageData data = Messages.Peek();

        if (!data.TryGetNextMessage(out MessageText text)) return;

        MapEntityData entity = MapEntityModel.Instance.GetEntityData(text.EntityId);

        // For Quest batches, "player" speaks as the leader with no leader argument. A character
        // entity supplies its Character along with the leader. Any other entity has its name
        // substituted for ENTITY.
        if (data.Type == QuestMessageType.Quest)
        {
            Character chr = null;
            Character leader;
            if (text.EntityId == "player")
            {
                chr = CharacterModel.Instance.GetLeader();
                leader = null;
            }
            else
            {
                if (entity is CharacterEntity characterEntity)
                {
                    chr = characterEntity.GetTarget<Character>();
                }
                else if (entity != null)
                {
                    text.Text = text.Text.ReplaceParam("ENTITY", entity.GetName());
                }

                leader = CharacterModel.Instance.GetLeader();
            }

            text.Text = TextFormater.FormatDialogueText(text.Text, chr, leader, -1);
        }

        Content.text = text.Text;

        // A Quest batch records on channel 6 and any other batch on -1.
        int channel = data.Type == QuestMessageType.Quest ? 6 : -1;
        RecordData record;
        // The name row appears when there is an entity, an explicit name or "player"; the name
        // comes from Name, then the entity, then the leader.
        if (entity != null || !string.IsNullOrEmpty(text.Name) || text.EntityId == "player")
        {
            EntityNameGO.SetActive(true);

            string name;
            if (!string.IsNullOrEmpty(text.Name))
            {
                name = text.Name;
            }
            else if (entity != null)
            {
                name = entity.GetName();
            }
            else
            {
                name = CharacterModel.Instance.GetLeader().GetName();
            }

            // Portrait choice: an explicit sprite goes on the Cloth part of the quest image set;
            // otherwise the entity's Character or its gender shadow, then the leader for "player",
            // then a gender-0 shadow or no image.
            if (!string.IsNullOrEmpty(text.Sprite))
            {
                CharacterImageSet set = CharacterImageManager.GetQuestMessageSet();
                set.PartDict[(int)CharacterImagePartType.Cloth].SPName = text.Sprite;
                mCharacterImageItem.SetCharacterImageSet(set);
            }
            else if (entity != null)
            {
                var character = entity.GetTarget<Character>();
                if (character != null)
                {
                    if (text.ShowShadow)
                    {
                        mCharacterImageItem.SetCharacterImageSet(CharacterImageManager.GetShadowSet(character.Gender));
                    }
                    else
                    {
                        mCharacterImageItem.SetCharacterImageSet(character);
                    }
                }
                else
                {
                    if (text.ShowShadow)
                    {
                        mCharacterImageItem.SetCharacterImageSet(CharacterImageManager.GetShadowSet(0));
                    }
                    else
                    {
                        mCharacterImageItem.SetCharacterImageSet((CharacterImageSet)null);
                    }
                }
            }
            else if (text.EntityId == "player")
            {
                Character leader = CharacterModel.Instance.GetLeader();
                if (text.ShowShadow)
                {
                    mCharacterImageItem.SetCharacterImageSet(CharacterImageManager.GetShadowSet(leader.Gender));
                }
                else
                {
                    mCharacterImageItem.SetCharacterImageSet(leader);
                }
            }
            else
            {
                if (text.ShowShadow)
                {
                    mCharacterImageItem.SetCharacterImageSet(CharacterImageManager.GetShadowSet(0));
                }
                else
                {
                    mCharacterImageItem.SetCharacterImageSet((CharacterImageSet)null);
                }
            }

            EntityName.text = name;

            // Named lines are recorded teal as "name：text", and unnamed ones in normal colour.
            string fullText = Singleton<LocalizationManager>.Instance.Format("{0}：{1}", name, text.Text);
            record = RecordModel.Instance.GetRecordData(channel, CustomColor.Teal, fullText);
        }
        else
        {
            EntityNameGO.SetActive(false);

            record = RecordModel.Instance.GetRecordData(channel, CustomColor.Normal, text.Text);

            if (text.ShowShadow)
            {
                mCharacterImageItem.SetCharacterImageSet(CharacterImageManager.GetShadowSet(0));
            }
            else
            {
                mCharacterImageItem.SetCharacterImageSet((CharacterImageSet)null);
            }
        }

        // Records are kept only while the battle state is Exited.
        if (BattleManager.Instance.BattleState == BattleState.Exited)
        {
            TextList.Add(record);
        }

        if (data.OnDisplayMessage != null)
        {
            data.OnDisplayMessage(text.ID);
        }

        PendingToFade = text.DoFade;
    }

    /// <summary>
    /// Rebuilds one button per option. Each button click clears ShowingOption, records the choice
    /// outside battle, runs the option's OnClick, clears the list and completes the batch.
    /// </summary>
    private void ShowOptions(QuestMessageData messageData)
    {
        if (messageData.Options.Count == 0) return;

        ShowingOption = true;

        OptionItemList.Clear(true);
        foreach (var optionData in messageData.Options)
        {
            var uid = OptionItemList.InstantiateItem();
            var container = mContainer[uid];
            container["Text"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("·<indent=1em>{0}</indent>", optionData.Text);

            container.SetButtonOnClick(() =>
            {
                ShowingOption = false;

                if (BattleManager.Instance.BattleState == BattleState.Exited)
                {
                    RecordData record = RecordModel.Instance.GetRecordData(
                        6,
                        CustomColor.Normal,
                        Singleton<LocalizationManager>.Instance.FormatTextID("2041", optionData.Text)
                        );

                    TextList.Add(record);
                }

                // OnClick runs before completion, so its effects happen before OnFinish and the
                // recycling.
                optionData.OnClick.Invoke();
                OptionItemList.Clear(true);
                OnMessageDataProcessingComplete(messageData);
            });

            // A conditioned option is greyed out when its trigger condition fails; the check runs
            // once, when the list is built.
            if (!string.IsNullOrEmpty(optionData.ConditionTriggerId))
            {
                var context = ContextModel.Instance.GetContext();
                container.Button.interactable = TriggerModel.Instance.CheckCondition(optionData.ConditionTriggerId, false, context);
                ContextModel.Instance.Recycle(context);
            }
            else
            {
                container.Button.interactable = true;
            }
        }
    }

    /// <summary>
    /// Hides this panel and opens FadeBlocker; the callback restores alpha and resumes processing.
    /// The Fading guard ignores a second request while a fade is running.
    /// </summary>
    private void FadeOnDisplayMessage()
    {
        if (!Fading)
        {
            Fading = true;

            Action onFadeIn = () =>
            {
                Fading = false;
                Container.CanvasGroup.alpha = 1;
                ProcessMessages();
            };

            UIManager.Instance.OpenUnique(PanelEnum.FadeBlocker, onFadeIn);
            Container.CanvasGroup.alpha = 0;
        }
    }

    /// <summary>
    /// Works like FadeOnDisplayMessage, but the callback runs OnFadeComplete, recycles the batch
    /// and moves to the next one.
    /// </summary>
    private void FadeOnFinish(QuestMessageData messageData)
    {
        if (!Fading)
        {
            Fading = true;

            Action onFadeComplete = () =>
            {
                Fading = false;
                Container.CanvasGroup.alpha = 1;
                if (messageData.OnFadeComplete != null)
                {
                    messageData.OnFadeComplete();
                }
                RecycleQuestMessageData(messageData);
                NextMessageData();
            };

            UIManager.Instance.OpenUnique(PanelEnum.FadeBlocker, onFadeComplete);
            Container.CanvasGroup.alpha = 0;
        }
    }

    /// <summary>
    /// Confirm and click share the same CanClick gate.
    /// </summary>
    public override void OnConfirm()
    {
        if (CanClick)
        {
            ProcessMessages();
        }
    }

    public override void OnCancel()
    {
    }

    private void OnClickBtn()
    {
        if (CanClick)
        {
            ProcessMessages();
        }
    }

    private void OnMenuBtn()
    {
        UIManager.Instance.OpenUnique(PanelEnum.Option);
    }

    /// <summary>
    /// Adds an externally built record without checking battle state.
    /// </summary>
    private void CacheMessage(RecordData record)
    {
        TextList.Add(record);
    }
}
