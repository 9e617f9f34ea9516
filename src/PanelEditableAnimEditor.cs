/*
 * Edits keyframed sprite animations (AnimData) and effects (FXData) on a timeline of frames 0 to
 * 120, each frame 1/60 s. Show picks the lists, and the data slider calls SwitchDataType, which
 * selects an entry through SelectAnim or SelectFX; those rebuild FrameDict from the entry's curves
 * (ConvertIntoAnim or ConvertIntoFX) and then place one timeline item per keyframe. The cursor
 * CurFrameIndex, set by clicks, drags or playback, drives SamplePlayer, which poses the preview
 * player at index/60 seconds. Inspector fields and handle tools change value groups on the
 * selected frame CurFrame, and each change is written back into the data's sorted curves.
 * CurAnimData and CurFXData are the shared state that nearly every method branches on: SelectAnim
 * and SelectFX each null the other, and the anim case is always tested first. Init has to run
 * before Show, and InitAnimPlayerView before InitHandlePanel, because the handles need the preview
 * camera.
 */
using Custom;
using Custom.Distribution;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class PanelEditableAnimEditor : PanelBase
{
    #region Array
    /// <summary>
    /// Prefab file names for the two preview players. Neither constant is read anywhere in this
    /// class.
    /// </summary>
    public const string AnimPlayerGOName = "AnimPlayer.prefab";
    public const string FXPlayerGOName = "FXPlayer.prefab";
    #endregion
    
    #region Data
    /// <summary>
    /// Rebuilt as a new list on every Show from the asset manager's dictionaries. Adding to or
    /// removing from this list therefore leaves those dictionaries as they were, and only save and
    /// delete calls reach the files.
    /// </summary>
    public List<IEditableData> AllAnims;
    public List<IEditableData> AllFXs;

    /// <summary>
    /// At most one of these is set after a Select call, since SelectAnim nulls CurFXData and
    /// SelectFX nulls CurAnimData. Show clears both, so nothing is selected until SwitchDataType
    /// runs.
    /// </summary>
    public AnimData CurAnimData;
    public FXData CurFXData;
    /// <summary>
    /// Selected keyframe on the timeline, or null when the cursor sits on an empty frame index.
    /// Every inspector and handle edit writes into this object and then back into the current data.
    /// </summary>
    private IInEditFrame CurFrame;          //当前选中的关键帧

    /// <summary>
    /// Detached copy filled by CopyFrame. It holds only the value groups whose Changed flag was
    /// set, and SwitchDataType clears it so an anim frame is never pasted into an FX.
    /// </summary>
    private IInEditFrame  PasteFrameData;   //从剪贴板复制的关键帧

    /// <summary>
    /// Cursor position in frames, clamped to 0..120 by UpdateCurFramePos. One frame is 1/60 s, so
    /// index 60 is 1.0 s on the time bar.
    /// </summary>
    public int CurFrameIndex = 0;                                                                   //0 - 120   上半区间
    
    #endregion
    
    #region ListPanel
    /// <summary>
    /// Slider that chooses the list type. A value below 0.5 means anims and above 0.5 means FX;
    /// several methods compare against 0.5 in both directions.
    /// </summary>
    public Slider DataSwitcher;

    /// <summary>
    /// Keyframes of the loaded data keyed by frame index, holding at most one frame per index.
    /// ConvertIntoAnim and ConvertIntoFX rebuild it, and it is the source for the timeline items.
    /// </summary>
    private Dictionary<int, IInEditFrame> FrameDict;

    /// <summary>
    /// Searchable list view bound to AllAnims or AllFXs. SwitchDataType and the create, copy,
    /// convert, revert and delete commands rebind it by calling SetDataList again.
    /// </summary>
    private FilterSearchList<IEditableData> DataList;
    #endregion

    #region ToolPanel
    /// <summary>
    /// Root of the tool strip holding the name label, the part and tool dropdowns and the record,
    /// copy, paste and clear-all buttons. UpdateToolPanel hides it while playing or when nothing is
    /// loaded.
    /// </summary>
    public TransformContainer ToolPanel;
    public TransformContainer PartDropTrans;
    public TextMeshProUGUI NameText;
    public Dropdown PartDrop;
    public Dropdown ToolDrop;
    public List<string> AnimParts;
    /// <summary>
    /// Option labels for ToolDrop. Their order sets the indices that UpdateHandlePanel switches on.
    /// </summary>
    public List<string> Tools;
    #endregion

    #region EditPanel
    /// <summary>
    /// Together these four containers give the inspector's states: nothing loaded, playing with
    /// editing disabled, cursor on an empty index showing only the create button, and a frame
    /// selected showing the full view.
    /// </summary>
    public TransformContainer InspectorContent;
    public TransformContainer InspectorEditDisable;
    public TransformContainer EditFrameBtn;
    public TransformContainer InspectorView;

    /// <summary>
    /// One field object per inspector row, built in InitInspectorPanel. The rows only display
    /// values and raise callbacks; the frame data is changed by the lambdas assigned there.
    /// </summary>
    private ValueField SpriteField;
    private ValueField ColorField;
    private InputStringField EventField;
    private TransField SpriteTrans;
    private TransField UpPointTrans;
    private TransField MidPointTrans;
    private TransField DownPointTrans;
    private TransField HitPointTrans;
    private TransField EnvPointTrans;
    #endregion

    #region ViewPanel
    /// <summary>
    /// The player objects come from the shared pools in InitAnimPlayerView. These GameObject
    /// references are the players' own view objects, and they are toggled so that only the player
    /// for the selected type is visible.
    /// </summary>
    public GameObject AnimPlayerGO;
    public GameObject FXPlayerGO;
    public EditableAnimPlayer AnimPlayer;
    public EditableFXPlayer FXPlayer;

    /// <summary>
    /// Created in code in InitAnimPlayerView rather than taken from the panel prefab. Show enables
    /// it and Hide disables it.
    /// </summary>
    public GameObject ViewCameraGO; 
    public Camera ViewCamera;       
    #endregion

    #region TimelinePanel
    /// <summary>
    /// Vertical cursor line on the timeline. Only its x position changes, through
    /// UpdateCurFrameLinePos.
    /// </summary>
    public RectTransform CurLineItem;
    /// <summary>
    /// Item lists for the tick marks and the second labels, filled by DrawTimeline and
    /// DrawTimelineText.
    /// </summary>
    public ItemList LineList;
    public ItemList LineTextList;
    /// <summary>
    /// True while the play toggle is on. It blocks timeline clicks and drags, frame creation and
    /// item dragging, and it hides the tool strip, the handles and the inspector content.
    /// </summary>
    public bool IsPlaying;
    /// <summary>
    /// Playback position in seconds. SwitchPlayBtn starts it from the cursor and Update advances
    /// and wraps it.
    /// </summary>
    public float ElapsedPlayTime;
    /// <summary>
    /// Maps each keyframe object to its timeline item. Lookup is by object reference, so a frame
    /// that moves index keeps the same item.
    /// </summary>
    private FrameItemDictPool FrameItemDict;
    /// <summary>
    /// Play toggle, whose callback is SwitchPlayBtn.
    /// </summary>
    public FilterToggle PlayBtn;
    /// <summary>
    /// Text input for the FX sorting order offset. Its parent OrderOffsetRoot is shown only while
    /// the FX list is active.
    /// </summary>
    public TMP_InputField OrderOffsetInput;
    /// <summary>
    /// Text input for the playback speed of the selected anim or FX, clamped to 0.01..10 when
    /// editing ends.
    /// </summary>
    public TMP_InputField SpeedInput;
    /// <summary>
    /// The bar above the frames; clicks and drags on it only move the cursor.
    /// </summary>
    public TransformContainer TimeBar;
    /// <summary>
    /// Parent of the keyframe items. Its "Frame" child is the template that FrameItemDictPool
    /// clones.
    /// </summary>
    public TransformContainer FrameBar;
    /// <summary>
    /// Shows the cursor time in seconds with two decimals.
    /// </summary>
    public TextMeshProUGUI TimeText;
    #endregion

    #region HandlePanel
    /// <summary>
    /// Overlay that holds the move, rotate and scale handles. At most one handle is active at a
    /// time.
    /// </summary>
    public TransformContainer HandlePanel;
    /// <summary>
    /// Handle tools created in InitHandlePanel. Their drag callbacks are OnMoveTool, OnRotateTool
    /// and OnScaleTool.
    /// </summary>
    private EditableAnimMoveTool MoveTool;
    private EditableAnimRotateTool RotateTool;
    private EditableAnimScaleTool ScaleTool;
    #endregion

    /// <summary>
    /// Top button bar. Init registers its command buttons and passes OnCancel to it.
    /// </summary>
    public EditorPanel EditorPanel;

    #region UIElement
    /// <summary>
    /// Child object names for the panel layout. The lookups in this class use the same strings as
    /// literals, so renaming a child means changing both places.
    /// </summary>
    public static class UIElement
    {
        #region Panel
        //ListPanel
        public const string ListPanel = "ListPanel";
        public const string DataSwitcher = "DataSwitcher";
        public const string ListScroll = "ListScroll";
        public const string NameLabel = "NameLabel";
        public const string OnSelect = "OnSelect";

        //ToolPanel
        public const string ToolPanel = "ToolPanel";
        public const string NameText = "NameText";
        public const string PartDrop = "PartDrop";
        public const string ToolDrop = "ToolDrop";
        public const string RecordFrameBtn = "RecordFrameBtn";
        public const string CopyFrameBtn = "CopyFrameBtn";
        public const string PasteFrameBtn = "PasteFrameBtn";
        public const string ClearAllBtn = "ClearAllBtn";

        //InspectorPanel
        public const string InspectorPanel = "InspectorPanel";
        public const string InspectorContent = "InspectorContent";
        public const string InspectorView = "InspectorView";
        public const string EditFrameBtn = "EditFrameBtn";
        public const string ClearFrameBtn = "ClearFrameBtn";
        public const string InspectorEditDisable = "InspectorEditDisable";
        public const string SpriteValue = "SpriteValue";
        public const string SpriteColor = "SpriteColor";
        public const string ValueField = "ValueField";
        public const string EventField = "EventField";
        public const string SpriteTransField = "SpriteTransField";
        public const string UpTransField = "UpTransField";
        public const string MidTransField = "MidTransField";
        public const string DownTransField = "DownTransField";
        public const string HitTransField = "HitTransField";
        public const string EnvTransField = "EnvTransField";
        public const string DataField = "DataField";
        public const string Position = "Position";
        public const string Rotation = "Rotation";
        public const string Scale = "Scale";
        public const string ValueX = "ValueX";
        public const string ValueY = "ValueY";
        public const string ValueZ = "ValueZ";
        public const string ClearBtn = "ClearBtn";

        //TimelinePanel
        public const string TimelinePanel = "TimelinePanel";
        public const string Timeline = "Timeline";
        public const string TimeBar = "TimeBar";
        public const string FrameBar = "FrameBar";
        public const string Frame = "Frame";
        public const string PlayBtn = "PlayBtn";

        //HandlePanel
        public const string HandlePanel = "HandlePanel";
        public const string TransHandle = "TransHandle";
        public const string RotHandle = "RotHandle";
        public const string ScaleHandle = "ScaleHandle";
        public const string DotHandle = "DotHandle";
        #endregion
    }
    #endregion

    /// <summary>
    /// Refresh and UnInit do nothing here. All setup happens in Init, and per-opening state is
    /// reset in Show.
    /// </summary>
    public override void Refresh(params object[] args)
    {

    }

    /// <summary>
    /// The preview players are returned to their pools only here. Hide just deactivates them, so
    /// reopening the panel reuses the same two players.
    /// </summary>
    public override void UnInit()
    {
        EditableAssetsManager.AnimPool.Recycle(AnimPlayer);
        EditableAssetsManager.FXPool.Recycle(FXPlayer);
    }

    /// <summary>
    /// One-time wiring of the panel. The line sizes are read after the sub-panels exist, because
    /// 121 ticks (frames 0 to 120) have to share the bar's width.
    /// </summary>
    public override void Init(params object[] args)
    {
        // The button order below is the order in which the commands are added to the bar.
        EditorPanel.Init(OnCancel);
        EditorPanel.CreateButton("创建动画", NewAnim);
        EditorPanel.CreateButton("创建特效", NewFX);
        EditorPanel.CreateButton("复制", CopyCur);
        EditorPanel.CreateButton("还原", OnRevertBtn);
        EditorPanel.CreateButton("保存当前", OnSaveBtnClick);
        EditorPanel.CreateButton("全部保存", OnSaveAllBtnClick);
        EditorPanel.CreateButton("转换", OnConvertBtn);
        EditorPanel.CreateButton("删除", DelCur);
        // InitTimelinePanel creates FrameDict and FrameItemDict, which the later Show and select
        // calls rely on.
        InitAnimPlayerView();
        InitListPanel();
        InitToolPanel();
        InitInspectorPanel();
        InitTimelinePanel();
        InitHandlePanel();
        // Both lists start without data here. DrawTimeline and DrawTimelineText fill them on each
        // Show.
        LineList.Init(null);
        LineTextList.Init(null);
        // The two pixels below the full rect height keep the long tick lines inside the bar.
        LineHeight = (int)(LineList.transform as RectTransform).rect.height - 2;
        // The width covers 121 slots so that frame 120 still starts inside the bar. For example, a
        // 605-px bar gives 5 px per frame.
        UGUIWidthPerFrame = (LineList.transform as RectTransform).rect.width / 121;

        // Listeners are added with AddListener and never removed in this method, so they live for
        // as long as the panel does.
        OrderOffsetInput.onEndEdit.AddListener(s=>
        {
            // Sorting order offset exists only on FX data. For an anim the typed text is left as
            // it is and nothing is stored.
            if (CurFXData == null) return;
            int value;
            // When parsing fails, value stays 0 and the clamp then shows and stores 0.
            int.TryParse(s, out value);
            // The range is -100..100. For example, typing 250 stores and shows 100, and typing -7
            // is kept as -7.
            value = Mathf.Clamp(value, -100, 100);
            // The text is written back so that the field always shows the value that was stored.
            OrderOffsetInput.text = value.ToString();
            CurFXData.SortingOrderOffset = value;
        });
        // Only parse failure and the range are handled here. A failed parse leaves 0, which the
        // clamp below raises to 0.01.
        SpeedInput.onEndEdit.AddListener(s =>
        {
            float value;
            float.TryParse(s, out value);
            // The lower bound of 0.01 keeps the speed above zero. Playback multiplies deltaTime by
            // this speed, so a zero speed would freeze the cursor.
            value = Mathf.Clamp(value, 0.01f, 10);
            // The clamped text is shown even when nothing is selected, in which case no data
            // stores it.
            SpeedInput.text = value.ToString();
            if (CurAnimData != null)
            {
                CurAnimData.Speed = value;
            }
            else if (CurFXData != null)
            {
                CurFXData.Speed = value;
            }
        });
    }

    /// <summary>
    /// Called each time the panel opens. It picks the editable lists, or the native lists when no
    /// mod is being edited, and resets the selection, clipboard and playback state.
    /// </summary>
    public override void Show(params object[] args)
    {
        // The preview camera has to render while the panel is open, and Hide turns it off again.
        ViewCameraGO.SetActive(true);
        // With no mod in edit, the lists come from the native LongName dictionaries rather than
        // the edit dictionaries.
        if (ModManager.CurInEditMod == null)
        {
            Debug.LogWarning("No Mod Is In Editting, Showing List Of Native Anims In Read Only Mode");
            AllAnims = new List<IEditableData>(EditableAssetsManager.LongNameAnims.Values);
            AllFXs = new List<IEditableData>(EditableAssetsManager.LongNameFX.Values);
        }
        else
        {
            AllAnims = new List<IEditableData>(EditableAssetsManager.EditLongNameAnims.Values);
            AllFXs = new List<IEditableData>(EditableAssetsManager.EditLongNameFX.Values);
        }

        // Both selections are cleared before the slider update, so SwitchDataType selects the
        // first entry of the list.
        CurAnimData = null;
        CurFXData = null;
        CurFrame = null;
        PasteFrameData = null;
        // Setting the slider to 0 fires SwitchDataType through its listener. When it is already 0
        // no event fires, so the call has to be made directly; this way the list is loaded exactly
        // once.
        if (DataSwitcher.value > 0.5f)
        {
            DataSwitcher.value = 0;
        }
        else
        {
            SwitchDataType(0);
        }

        // Assigned on every Show. The helper's name suggests it replaces the earlier listener
        // rather than adding to it.
        mContainer["CircleToggle"].SetToggleOnValueChanged(isOn =>
        {
            if (CurAnimData != null)
            {
                CurAnimData.CirCle = isOn;
            }
            else if (CurFXData != null)
            {
                CurFXData.IsLoop = isOn;
            }
        });
        
        //Make Sure TimelinePanel is not in playing state
        IsPlaying = false;
        // Places the timeline items for the FrameDict that the selection just loaded.
        UpdateFrameItems();
        //Make Sure ToolPanel has been updated
        UpdateToolPanel();
        //Make Sure HandlePanel has been updated
        UpdateHandlePanel();            
        //Make Sure InspectorPanel has been updated
        UpdateInspectorPanel();
        // Ticks and labels are rebuilt on every Show, using the sizes measured in Init.
        DrawTimeline();
        DrawTimelineText();
    }

    /// <summary>
    /// Hides the preview players. They are taken from their shared pools only in Init, so they go
    /// back to the pools in UnInit, when the panel is destroyed, not here.
    /// </summary>
    public override void Hide()
    {
        // Clears the list view, the timeline items and the keyframes. Show rebuilds all three
        // through SwitchDataType.
        DataList.Clear();
        FrameItemDict.RecycleAll();
        FrameDict.Clear();

        AnimPlayerGO.SetActive(false);
        FXPlayerGO.SetActive(false);

        ViewCameraGO.SetActive(false);
    }

    /// <summary>
    /// The prompt offers three buttons. Only "yes" saves, while "no" and cancel both fall through
    /// and leave the panel.
    /// </summary>
    public override void OnCancel()
    {
        // The callback runs for every button of the prompt, with isOK true only for yes.
        Action<bool> OnCommand = (isOK) =>
        {
            if (isOK)
            {
                OnSaveAllBtnClick();
            }

            // A mod id of 0 is treated the same as having no mod, and the user returns to the main
            // editor instead of the mod editor.
            if (ModManager.CurInEditMod == null || ModManager.CurInEditMod.Id == 0)
            {
                // OpenUnique is used for the main editor, while the mod editor is fetched as an
                // existing unique panel and shown.
                UIManager.Instance.OpenUnique(PanelEnum.EditorMain);
            }
            else
            {
                PanelBase modEditPanel = UIManager.Instance.GetUniquePanel(PanelEnum.ModEditor);
                UIManager.Instance.ShowPanel(modEditPanel, true);
            }

            // This panel is closed after the target panel has been opened or shown.
            UIManager.Instance.Close(this);
        };

        string content = "关闭前是否保存？";
        PromptData data = new PromptData()
        {
            Content = content,
            Callback = OnCommand,
            Buttons = PromptButton.Cancel | PromptButton.No | PromptButton.Yes,
        };
        // The prompt only collects the choice; OnCommand does the saving and navigation.
        UIManager.Instance.OpenUnique(PanelEnum.Prompt, data);
    }

    private void OnSaveBtnClick()
    {
        // Saves only the selected entry. The true argument is passed on every save and delete call
        // in this panel.
        if (CurAnimData != null)
        {
            EditableAssetsManager.SaveModAnim(CurAnimData, true);
        }
        else if (CurFXData != null)
        {
            EditableAssetsManager.SaveModFX(CurFXData, true);
        }
        else
        {
            // When nothing is selected, the save button saves the mod's config instead, and only
            // if a mod is being edited.
            ModManager.CurInEditMod?.SaveConfig();
        }
    }

    /// <summary>
    /// Saves every entry in both lists, whether or not it was changed.
    /// </summary>
    private void OnSaveAllBtnClick()
    {
        // Walks the lists as the panel holds them now, so entries created, copied or converted in
        // this session are also saved.
        for (int i = 0; i < AllAnims.Count; i++)
        {
            AnimData data = AllAnims[i] as AnimData;
            EditableAssetsManager.SaveModAnim(data, true);
        }

        for (int i = 0; i < AllFXs.Count; i++)
        {
            FXData data = AllFXs[i] as FXData;
            EditableAssetsManager.SaveModFX(data, true);
        }
    }

    /// <summary>
    /// Converts the selected anim into an FX or the reverse. The old file is deleted and the new
    /// one saved. The selection stays on the list the slider currently shows.
    /// </summary>
    private void OnConvertBtn()
    {
        // Converting builds a new object from the current one, removes the old one from its list
        // and deletes its file, then saves the new one. The new object is added to the other list
        // first, so it is present whichever list ends up shown.
        if (CurAnimData != null)
        {
            //Create A New FX And Add To FX List
            FXData fx = new FXData(CurAnimData);
            // The new FX is appended, so it appears at the end of the FX list.
            AllFXs.Add(fx);
            //Remove Old Anim Data
            EditableAssetsManager.DeleteModAnim(CurAnimData, true);
            // The index is read before removal so that the neighbour at the same position can be
            // selected next. For example, removing index 3 from 4 entries clamps the index to 2.
            int i = AllAnims.IndexOf(CurAnimData);
            AllAnims.Remove(CurAnimData);

            //Select Next One In Anim List Or FX List
            if (DataSwitcher.value < 0.5f)
            {
                // Clamps to the last index when the removed entry was the last one. For example,
                // with entries [a, b, c] and c removed, i becomes 1 and b is selected.
                if (i > AllAnims.Count - 1)
                {
                    i = AllAnims.Count - 1;
                }
                // When the list becomes empty, i is -1 and nothing is selected.
                CurAnimData = null;
                if (i >= 0)
                {
                    CurAnimData = AllAnims[i] as AnimData;
                }

                // The list is rebound before SelectAnim so that SetCurSelect inside SelectAnim can
                // find the entry.
                DataList.SetDataList(AllAnims);
                SelectAnim(CurAnimData);
            }
            else
            {
                // The FX list is shown, so the newly made FX becomes the selection.
                DataList.SetDataList(AllFXs);
                SelectFX(fx);
            }

            //Save New FX File
            EditableAssetsManager.SaveModFX(fx, true);
        }
        else if (CurFXData != null)
        {
            //Create A New Anim And Add To Anim List
            AnimData anim = new AnimData(CurFXData);
            // The new anim is appended to the anim list, as with the FX in the branch above.
            AllAnims.Add(anim);
            //Remove Old FX
            EditableAssetsManager.DeleteModFX(CurFXData, true);
            // Same index capture as the anim branch. Here the neighbour is chosen only when the FX
            // list is the one being shown.
            int i = AllFXs.IndexOf(CurFXData);
            AllFXs.Remove(CurFXData);
            //Serlect
            if (DataSwitcher.value < 0.5f)
            {
                // The anim list is shown, so the newly made anim becomes the selection.
                DataList.SetDataList(AllAnims);
                SelectAnim(anim);
            }
            else
            {
                // Same clamp as in the anim branch, applied to the FX list.
                if (i > AllFXs.Count - 1)
                {
                    i = AllFXs.Count - 1;
                }
                CurFXData = null;
                if (i >= 0)
                {
                    CurFXData = AllFXs[i] as FXData;
                }

                DataList.SetDataList(AllFXs);
                SelectFX(CurFXData);
            }

            //Save New Anim File
            EditableAssetsManager.SaveModAnim(anim, true);
        }
    }

    //创建右方的显示Anim以及特效的场景
    private void InitAnimPlayerView()
    {
        // Both players are taken from shared pools once per panel lifetime and returned in UnInit.
        AnimPlayer = EditableAssetsManager.AnimPool.Get();
        AnimPlayer.Init();
        // The player starts paused, because the editor drives it by sampling fixed times instead.
        AnimPlayer.IsPlaying = false;
        AnimPlayer.EntityView.enabled = false;
        AnimPlayer.EntityView.transform.SetPositionAndRotation(new Vector3(0, 0, 0), Quaternion.identity);
        // The view object is the one toggled to show or hide this player.
        AnimPlayerGO = AnimPlayer.EntityView.gameObject;
        AnimPlayerGO.SetActive(false);

        // The FX player is set up the same way and placed at the same origin, so only one of the
        // two is shown at a time.
        FXPlayer = EditableAssetsManager.FXPool.Get();
        FXPlayer.Init();
        FXPlayer.IsPlaying = false;
        FXPlayer.PlayerTrans.SetPositionAndRotation(new Vector3(0, 0, 0), Quaternion.identity);
        FXPlayerGO = FXPlayer.PlayerTrans.gameObject;
        FXPlayerGO.SetActive(false);

        // The camera sits 5 units in front of the origin on -z, looking along +z at both players.
        ViewCameraGO = new GameObject("ViewCameraGO");
        // The handle tools project through this camera, so it must exist before InitHandlePanel
        // runs.
        ViewCameraGO.transform.SetPositionAndRotation(new Vector3(0, 0, -5), Quaternion.LookRotation(Vector3.forward, Vector3.up));
        ViewCamera = ViewCameraGO.AddComponent<Camera>();
        // A solid dark grey background, 0.1 in each channel.
        ViewCamera.clearFlags = CameraClearFlags.SolidColor;
        ViewCamera.backgroundColor = new Color(0.1f, 0.1f, 0.1f);
        // EditableAnimConsts.AnimRange around the origin is passed to the camera helper together
        // with the camera.
        CustomCameraUtil3D.AdjustForwardCameraToContainView(ViewCamera, new Vector3(0, 0, 0), EditableAnimConsts.AnimRange);
    }

    //初始化列表界面
    private void InitListPanel()
    {
        // The list panel holds the type slider and the scroll view of entries.
        TransformContainer listPanel = mContainer["ListPanel"];
        
        DataSwitcher = listPanel["DataSwitcher"].Slider;
        // Existing listeners are removed so that running Init again does not register
        // SwitchDataType twice.
        DataSwitcher.onValueChanged.RemoveAllListeners();
        DataSwitcher.onValueChanged.AddListener(SwitchDataType);

        // The scroll container is the root from which DataList builds its items.
        TransformContainer scroll = listPanel["ListScroll"];
        // OnInit fills each item, ChangeUIOnSelectChanged toggles the highlight and Check filters
        // by the search keyword.
        DataList = new FilterSearchList<IEditableData>();
        DataList.Init(scroll);
        DataList.OnInit = InitDataListItem;
        DataList.ChangeUIOnSelectChanged = OnSelectDataChanged;
        DataList.Check = CheckSearch;
    }

    //初始化动画帧工具面板
    private void InitToolPanel()
    {
        // The tool strip's controls are looked up once here, and UpdateToolPanel only toggles and
        // relabels them.
        ToolPanel = mContainer["ToolPanel"];
        NameText = ToolPanel["NameText"].TextMeshProUGUI;

        PartDropTrans = ToolPanel["PartDrop"];
        PartDrop = PartDropTrans.GetComponent<Dropdown>();
        PartDrop.onValueChanged.RemoveAllListeners();
        PartDrop.ClearOptions();
        // The dropdown index is the attachment point used by GetCurHandleTrans and
        // GetCurHandleTransCurve: 0 sprite, 1 up, 2 middle, 3 down, 4 hit, 5 env. AnimParts has to
        // list them in this order.
        PartDrop.AddOptions(AnimParts);
        // Starts on the sprite part, index 0.
        PartDrop.value = 0;
        // Changing the part only retargets the handle, because the inspector already shows every
        // part.
        PartDrop.onValueChanged.AddListener(SwitchPart);

        ToolDrop = ToolPanel["ToolDrop"].GetComponent<Dropdown>();
        ToolDrop.onValueChanged.RemoveAllListeners();
        ToolDrop.ClearOptions();
        // The dropdown index picks the handle in UpdateHandlePanel: 0 move, 1 rotate, 2 scale. Any
        // other index hides all three handles.
        ToolDrop.AddOptions(Tools);
        // Starts on the move tool, index 0.
        ToolDrop.value = 0;
        ToolDrop.onValueChanged.AddListener(SwitchTool);

        // Each button forwards to one command: RecordFrame, CopyFrame, PasteFrame or
        // ClearAllFrame.
        TransformContainer btn = ToolPanel["RecordFrameBtn"];
        btn.SetOnClick((o, e) =>
        {
            RecordFrame();
        });

        TransformContainer btn1 = ToolPanel["CopyFrameBtn"];
        btn1.SetOnClick((o, e) =>
        {
            CopyFrame();
        });

        TransformContainer btn2 = ToolPanel["PasteFrameBtn"];
        btn2.SetOnClick((o, e) =>
        {
            PasteFrame();
        });

        TransformContainer btn3 = ToolPanel["ClearAllBtn"];
        btn3.SetOnClick((o, e) =>
        {
            ClearAllFrame();
        });
    }

    //初始化帧属性编辑面板
    private void InitInspectorPanel()
    {
        TransformContainer inspector = mContainer["InspectorPanel"];
        // Shown when the cursor is on an index with no keyframe. Clicking it creates an empty
        // frame there through CreateFrame.
        EditFrameBtn = inspector["EditFrameBtn"];
        EditFrameBtn.SetButtonOnClick(CreateFrame);
        InspectorContent = inspector["InspectorContent"];
        InspectorView = inspector["InspectorView"];
        InspectorEditDisable = inspector["InspectorEditDisable"];

        // The clear button removes the selected keyframe through RemoveCurFrame.
        TransformContainer btn = InspectorContent["ClearFrameBtn"];
        btn.SetButtonOnClick(RemoveCurFrame);

        // Only anim frames have the up, middle, down, hit and env point fields and the event
        // field. For FX data their callbacks do nothing, and UpdateInspectorPanel hides them.
        SpriteField = new ValueField(InspectorContent["SpriteValue"]);
        ColorField = new ValueField(InspectorContent["SpriteColor"]);
        // The event row uses a text input instead of a picker, and editing ends in OnEditEvent.
        EventField = new InputStringField(InspectorContent["EventField"]);
        SpriteTrans = new TransField(InspectorContent["SpriteTransField"]);
        UpPointTrans = new TransField(InspectorContent["UpTransField"]);
        MidPointTrans = new TransField(InspectorContent["MidTransField"]);
        DownPointTrans = new TransField(InspectorContent["DownTransField"]);
        HitPointTrans = new TransField(InspectorContent["HitTransField"]);
        EnvPointTrans = new TransField(InspectorContent["EnvTransField"]);

        // Clicking the sprite row opens the image picker through OnClickSprite, and clicking the
        // colour row opens the colour picker through OnClickColor.
        SpriteField.OnClick = OnClickSprite;
        // The clear callbacks do not check CurFrame. They rely on the inspector being shown only
        // while a frame is selected.
        SpriteField.OnClear = ()=>
        {
            if (CurAnimData != null)
            {
                InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                OnClearCurFrameValue(frame.SpriteValue);
            }
            else if (CurFXData != null)
            {
                InEditFXFrame frame = CurFrame as InEditFXFrame;
                OnClearCurFrameValue(frame.SpriteValue);
            }
        };
        ColorField.OnClick = OnClickColor;
        ColorField.OnClear = ()=>
        {
            if (CurAnimData != null)
            {
                InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                OnClearCurFrameValue(frame.SpriteColor);
            }
            else if (CurFXData != null)
            {
                InEditFXFrame frame = CurFrame as InEditFXFrame;
                OnClearCurFrameValue(frame.SpriteColor);
            }
        };
        // Clearing sends an empty name, which OnEditEvent treats as removing the event key.
        EventField.OnEndEdit = OnEditEvent;
        EventField.OnClear = ()=>
        {
            OnEditEvent(string.Empty);
        };
        // Every change callback below has the same shape: pick the frame type from the loaded
        // data, check CurFrame, and hand the group and value to OnChangeCurFrameValue. That call
        // writes the frame into the curves, resamples and refreshes the inspector.
        SpriteTrans.OnChangePos = p =>
        {
            if (CurAnimData != null)
            {
                if (CurFrame != null)
                {
                    InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                    OnChangeCurFrameValue(frame.SpriteTrans.Position, p);
                }
            }
            else if (CurFXData != null)
            {
                if (CurFrame != null)
                {
                    InEditFXFrame frame = CurFrame as InEditFXFrame;
                    OnChangeCurFrameValue(frame.SpriteTrans.Position, p);
                }
            }
        };
        // The rotation and scale change and clear callbacks below follow the same pattern as
        // position.
        SpriteTrans.OnClearPos = () =>
        {
            if (CurAnimData != null)
            {
                InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                OnClearCurFrameValue(frame.SpriteTrans.Position);
            }
            else if (CurFXData != null)
            {
                InEditFXFrame frame = CurFrame as InEditFXFrame;
                OnClearCurFrameValue(frame.SpriteTrans.Position);
            }
        };
        SpriteTrans.OnChangeRot = q =>
        {
            if (CurAnimData != null)
            {
                if (CurFrame != null)
                {
                    InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                    OnChangeCurFrameValue(frame.SpriteTrans.Rotation, q);
                }
            }
            else if (CurFXData != null)
            {
                if (CurFrame != null)
                {
                    InEditFXFrame frame = CurFrame as InEditFXFrame;
                    OnChangeCurFrameValue(frame.SpriteTrans.Rotation, q);
                }
            }
        };
        SpriteTrans.OnClearRot = () =>
        {
            if (CurAnimData != null)
            {
                InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                OnClearCurFrameValue(frame.SpriteTrans.Rotation);
            }
            else if (CurFXData != null)
            {
                InEditFXFrame frame = CurFrame as InEditFXFrame;
                OnClearCurFrameValue(frame.SpriteTrans.Rotation);
            }
        };
        SpriteTrans.OnChangeScale = s =>
        {
            if (CurAnimData != null)
            {
                if (CurFrame != null)
                {
                    InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                    OnChangeCurFrameValue(frame.SpriteTrans.Scale, s);
                }
            }
            else if (CurFXData != null)
            {
                if (CurFrame != null)
                {
                    InEditFXFrame frame = CurFrame as InEditFXFrame;
                    OnChangeCurFrameValue(frame.SpriteTrans.Scale, s);
                }
            }
        };
        SpriteTrans.OnClearScale = () =>
        {
            if (CurAnimData != null)
            {
                InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                OnClearCurFrameValue(frame.SpriteTrans.Scale);
            }
            else if (CurFXData != null)
            {
                InEditFXFrame frame = CurFrame as InEditFXFrame;
                OnClearCurFrameValue(frame.SpriteTrans.Scale);
            }
        };
        // The attachment point rows act only for anim data. For FX they fall through without
        // changing anything.
        UpPointTrans.OnChangePos = p =>
        {
            if (CurAnimData != null)
            {
                if (CurFrame != null)
                {
                    InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                    OnChangeCurFrameValue(frame.UpHurtSlotTrans.Position, p);
                }
            }
        };
        UpPointTrans.OnClearPos = () =>
        {
            if (CurAnimData != null)
            {
                InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                OnClearCurFrameValue(frame.UpHurtSlotTrans.Position);
            }
        };
        UpPointTrans.OnChangeRot = r =>
        {
            if (CurAnimData != null)
            {
                if (CurFrame != null)
                {
                    InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                    OnChangeCurFrameValue(frame.UpHurtSlotTrans.Rotation, r);
                }
            }
        };
        UpPointTrans.OnClearRot = () =>
        {
            if (CurAnimData != null)
            {
                InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                OnClearCurFrameValue(frame.UpHurtSlotTrans.Rotation);
            }
        };
        UpPointTrans.OnChangeScale = s =>
        {
            if (CurAnimData != null)
            {
                if (CurFrame != null)
                {
                    InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                    OnChangeCurFrameValue(frame.UpHurtSlotTrans.Scale, s);
                }
            }
        };
        UpPointTrans.OnClearScale = () =>
        {
            if (CurAnimData != null)
            {
                InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                OnClearCurFrameValue(frame.UpHurtSlotTrans.Scale);
            }
        };
        // The middle, down, hit and env rows repeat the up row's callbacks on their own transform
        // groups.
        MidPointTrans.OnChangePos = p =>
        {
            if (CurAnimData != null)
            {
                if (CurFrame != null)
                {
                    InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                    OnChangeCurFrameValue(frame.MiddleHurtSlotTrans.Position, p);
                }
            }
        };
        MidPointTrans.OnClearPos = () =>
        {
            if (CurAnimData != null)
            {
                InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                OnClearCurFrameValue(frame.MiddleHurtSlotTrans.Position);
            }
        };
        MidPointTrans.OnChangeRot = r =>
        {
            if (CurAnimData != null)
            {
                if (CurFrame != null)
                {
                    InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                    OnChangeCurFrameValue(frame.MiddleHurtSlotTrans.Rotation, r);
                }
            }
        };
        MidPointTrans.OnClearRot = () =>
        {
            if (CurAnimData != null)
            {
                InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                OnClearCurFrameValue(frame.MiddleHurtSlotTrans.Rotation);
            }
        };
        MidPointTrans.OnChangeScale = s =>
        {
            if (CurAnimData != null)
            {
                if (CurFrame != null)
                {
                    InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                    OnChangeCurFrameValue(frame.MiddleHurtSlotTrans.Scale, s);
                }
            }
        };
        MidPointTrans.OnClearScale = () =>
        {
            if (CurAnimData != null)
            {
                InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                OnClearCurFrameValue(frame.MiddleHurtSlotTrans.Scale);
            }
        };
        DownPointTrans.OnChangePos = p =>
        {
            if (CurAnimData != null)
            {
                if (CurFrame != null)
                {
                    InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                    OnChangeCurFrameValue(frame.DownHurtSlotTrans.Position, p);
                }
            }
        };
        DownPointTrans.OnClearPos = () =>
        {
            if (CurAnimData != null)
            {
                InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                OnClearCurFrameValue(frame.DownHurtSlotTrans.Position);
            }
        };
        DownPointTrans.OnChangeRot = r =>
        {
            if (CurAnimData != null)
            {
                if (CurFrame != null)
                {
                    InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                    OnChangeCurFrameValue(frame.DownHurtSlotTrans.Rotation, r);
                }
            }
        };
        DownPointTrans.OnClearRot = () =>
        {
            if (CurAnimData != null)
            {
                InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                OnClearCurFrameValue(frame.DownHurtSlotTrans.Rotation);
            }
        };
        DownPointTrans.OnChangeScale = s =>
        {
            if (CurAnimData != null)
            {
                if (CurFrame != null)
                {
                    InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                    OnChangeCurFrameValue(frame.DownHurtSlotTrans.Scale, s);
                }
            }
        };
        DownPointTrans.OnClearScale = () =>
        {
            if (CurAnimData != null)
            {
                InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                OnClearCurFrameValue(frame.DownHurtSlotTrans.Scale);
            }
        };
        HitPointTrans.OnChangePos = p =>
        {
            if (CurAnimData != null)
            {
                if (CurFrame != null)
                {
                    InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                    OnChangeCurFrameValue(frame.HitEffectSlotTrans.Position, p);
                }
            }
        };
        HitPointTrans.OnClearPos = () =>
        {
            if (CurAnimData != null)
            {
                InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                OnClearCurFrameValue(frame.HitEffectSlotTrans.Position);
            }
        };
        HitPointTrans.OnChangeRot = r =>
        {
            if (CurAnimData != null)
            {
                if (CurFrame != null)
                {
                    InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                    OnChangeCurFrameValue(frame.HitEffectSlotTrans.Rotation, r);
                }
            }
        };
        HitPointTrans.OnClearRot = () =>
        {
            if (CurAnimData != null)
            {
                InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                OnClearCurFrameValue(frame.HitEffectSlotTrans.Rotation);
            }
        };
        HitPointTrans.OnChangeScale = s =>
        {
            if (CurAnimData != null)
            {
                if (CurFrame != null)
                {
                    InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                    OnChangeCurFrameValue(frame.HitEffectSlotTrans.Scale, s);
                }
            }
        };
        HitPointTrans.OnClearScale = () =>
        {
            if (CurAnimData != null)
            {
                InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                OnClearCurFrameValue(frame.HitEffectSlotTrans.Scale);
            }
        };
        EnvPointTrans.OnChangePos = p =>
        {
            if (CurAnimData != null)
            {
                if (CurFrame != null)
                {
                    InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                    OnChangeCurFrameValue(frame.EnvEffectSlotTrans.Position, p);
                }
            }
        };
        EnvPointTrans.OnClearPos = () =>
        {
            if (CurAnimData != null)
            {
                InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                OnClearCurFrameValue(frame.EnvEffectSlotTrans.Position);
            }
        };
        EnvPointTrans.OnChangeRot = r =>
        {
            if (CurAnimData != null)
            {
                if (CurFrame != null)
                {
                    InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                    OnChangeCurFrameValue(frame.EnvEffectSlotTrans.Rotation, r);
                }
            }
        };
        EnvPointTrans.OnClearRot = () =>
        {
            if (CurAnimData != null)
            {
                InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                OnClearCurFrameValue(frame.EnvEffectSlotTrans.Rotation);
            }
        };
        EnvPointTrans.OnChangeScale = s =>
        {
            if (CurAnimData != null)
            {
                if (CurFrame != null)
                {
                    InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                    OnChangeCurFrameValue(frame.EnvEffectSlotTrans.Scale, s);
                }
            }
        };
        EnvPointTrans.OnClearScale = () =>
        {
            if (CurAnimData != null)
            {
                InEditAnimFrame frame = CurFrame as InEditAnimFrame;
                OnClearCurFrameValue(frame.EnvEffectSlotTrans.Scale);
            }
        };
    }

    //初始化时间线面板
    private void InitTimelinePanel()
    {
        // Clicks and drags on either bar move the cursor with the left button only, and only while
        // paused. A right-button drag on a frame item moves the keyframe instead (see
        // GetFrameItem).
        TransformContainer timelinePanel = mContainer["TimelinePanel"];
        // The toggle object wraps the play button, and onSwitch fires on each user switch.
        PlayBtn = new FilterToggle(timelinePanel["PlayBtn"]);
        PlayBtn.onSwitch = SwitchPlayBtn;
        // Starts paused without running SwitchPlayBtn, since no data is loaded yet.
        PlayBtn.SetValueNoCallback(false);

        // Timeline, TimeBar and FrameBar are nested containers under the timeline panel.
        TransformContainer timeline = timelinePanel["Timeline"];
        TimeBar = timeline["TimeBar"];
        FrameBar = timeline["FrameBar"];
        // The keyframe item template lives under FrameBar, so pooled items are parented there and
        // positioned in its local space.
        TransformContainer t = FrameBar["Frame"];

        // Both collections are created here once and are only cleared or refilled afterwards.
        FrameItemDict = new FrameItemDictPool(FrameBar, t);
        FrameDict = new Dictionary<int, IInEditFrame>();

        // Click and drag on both bars all call OnLocateInFrameBar with the pointer's screen x.
        TimeBar.SetOnClick((g, e) =>
        {
            if (IsPlaying) { return; }
            if (e.button == PointerEventData.InputButton.Left)
            {
                OnLocateInFrameBar(e.position.x);
            }
        });

        TimeBar.SetOnDrag((g, e) =>
        {
            if (IsPlaying) { return; }
            if (e.button == PointerEventData.InputButton.Left)
            {
                OnLocateInFrameBar(e.position.x);
            }
        });

        FrameBar.SetOnClick((o, e) =>
        {
            if (IsPlaying) { return; }
            if (e.button == PointerEventData.InputButton.Left)
            {
                OnLocateInFrameBar(e.position.x);
            }
        });

        FrameBar.SetOnDrag((o, e)=>
        {
            if (IsPlaying) { return; }
            if (e.button == PointerEventData.InputButton.Left)
            {
                OnLocateInFrameBar(e.position.x);
            }
        });

        // The label starts at 0. UpdateCurFrameLinePos writes it afterwards with two decimals.
        TimeText.text = "0";
    }

    //初始化操作块的面板
    private void InitHandlePanel()
    {
        // The three handle containers are children of HandlePanel, and each tool receives the
        // panel and its own container.
        HandlePanel = mContainer["HandlePanel"];
        TransformContainer trans = HandlePanel["TransHandle"];
        TransformContainer rot = HandlePanel["RotHandle"];
        TransformContainer scale = HandlePanel["ScaleHandle"];

        // The camera is static, so every handle tool shares the one preview camera.
        EditableAnimTool.SceneCamera = ViewCamera;

        // Each handle starts hidden. UpdateHandlePanel shows one of them once a frame is selected.
        MoveTool = new EditableAnimMoveTool(HandlePanel, trans);
        MoveTool.OnDragTool = OnMoveTool;
        MoveTool.Container.SetActive(false);

        RotateTool = new EditableAnimRotateTool(HandlePanel, rot);
        RotateTool.OnDragTool = OnRotateTool;
        RotateTool.Container.SetActive(false);

        ScaleTool = new EditableAnimScaleTool(HandlePanel, scale);
        ScaleTool.OnDragTool = OnScaleTool;
        ScaleTool.Container.SetActive(false);
    }

    //更新关键帧属性面板
    private void UpdateInspectorPanel()
    {
        //Refresh EditorPanel
        //当前没有加载动画
        if (CurAnimData == null && CurFXData == null)
        {
            // Nothing is loaded, so every part of the inspector is hidden.
            InspectorEditDisable.SetActive(false);
            EditFrameBtn.SetActive(false);
            InspectorView.SetActive(false);
        }
        //当前动画正在播放
        else if (IsPlaying)
        {
            // During playback the overlay blocks editing, and neither the create button nor the
            // values are shown.
            InspectorEditDisable.SetActive(true);
            EditFrameBtn.SetActive(false);
            InspectorView.SetActive(false);
        }
        //当前标志未标注到任何帧上面
        else if (CurFrame == null)
        {
            // The cursor is on an empty index, so only the create button is offered.
            InspectorEditDisable.SetActive(false);
            EditFrameBtn.SetActive(true);
            InspectorView.SetActive(false);
        }
        //当前标志已选中某一帧
        else
        {
            // A frame is selected, and the full view is shown and filled below.
            InspectorEditDisable.SetActive(false);
            EditFrameBtn.SetActive(false);
            InspectorView.SetActive(true);
            if (CurAnimData != null)
            {
                InEditAnimFrame frame = CurFrame as InEditAnimFrame;

                // These rows exist only for anim frames. The FX branch hides them again.
                EventField.Container.SetActive(true);
                UpPointTrans.Container.SetActive(true);
                MidPointTrans.Container.SetActive(true);
                DownPointTrans.Container.SetActive(true);
                HitPointTrans.Container.SetActive(true);

                // Fields whose value group is unchanged fall back to showing the live player
                // transform or sprite at the sampled time.
                EventField.LoadFromFrameEvent(frame?.Events);
                // The player's renderer is passed as the fallback source for the sprite and colour
                // previews.
                SpriteField.LoadFromSprite(frame?.SpriteValue, AnimPlayer.Sprite);
                ColorField.LoadFromColor(frame?.SpriteColor, AnimPlayer.Sprite);
                SpriteTrans.LoadFromTransFrame(frame?.SpriteTrans, AnimPlayer.SpriteTrans);
                UpPointTrans.LoadFromTransFrame(frame?.UpHurtSlotTrans, AnimPlayer.UpHurtSlotTrans);
                MidPointTrans.LoadFromTransFrame(frame?.MiddleHurtSlotTrans, AnimPlayer.MiddleHurtSlotTrans);
                DownPointTrans.LoadFromTransFrame(frame?.DownHurtSlotTrans, AnimPlayer.DownHurtSlotTrans);
                HitPointTrans.LoadFromTransFrame(frame?.HitEffectSlotTrans, AnimPlayer.HitEffectSlotTrans);
                EnvPointTrans.LoadFromTransFrame(frame?.EnvEffectSlotTrans, AnimPlayer.EnvEffectSlotTrans);
            }
            else if (CurFXData != null)
            {
                // FX frames have only sprite, colour and sprite transform rows.
                InEditFXFrame frame = CurFrame as InEditFXFrame;

                EventField.Container.SetActive(false);
                UpPointTrans.Container.SetActive(false);
                MidPointTrans.Container.SetActive(false);
                DownPointTrans.Container.SetActive(false);
                HitPointTrans.Container.SetActive(false);

                SpriteField.LoadFromSprite(frame?.SpriteValue, FXPlayer.Sprite);
                ColorField.LoadFromColor(frame?.SpriteColor, FXPlayer.Sprite);
                SpriteTrans.LoadFromTransFrame(frame?.SpriteTrans, FXPlayer.SpriteTrans);
            }
        }
    }

    //更新工具切换面板
    private void UpdateToolPanel()
    {
        // The tool strip is hidden when nothing is loaded and during playback.
        if (CurAnimData == null && CurFXData == null)
        {
            ToolPanel.SetActive(false);
        }
        else if (IsPlaying)
        {
            ToolPanel.SetActive(false);
        }
        else
        {
            ToolPanel.SetActive(true);
            if (CurAnimData != null)
            {
                NameText.text = CurAnimData.Name;
                // The part dropdown is shown only for anims. FX has a single transform, so it is
                // hidden there.
                PartDropTrans.SetActive(true);
            }
            else if (CurFXData != null)
            {
                NameText.text = CurFXData.Name;
                PartDropTrans.SetActive(false);
            }
        }
    }

    //更新操作块面板
    private void UpdateHandlePanel()
    {
        // Handles are hidden when nothing is loaded, during playback or without a selected frame.
        if (CurAnimData == null && CurFXData == null)
        {
            MoveTool.SetActive(false);
            RotateTool.SetActive(false);
            ScaleTool.SetActive(false);
        }
        else if (IsPlaying)
        {
            MoveTool.SetActive(false);
            RotateTool.SetActive(false);
            ScaleTool.SetActive(false);
        }
        else if (CurFrame == null)
        {
            MoveTool.SetActive(false);
            RotateTool.SetActive(false);
            ScaleTool.SetActive(false);
        }
        else
        {
            EditableAnimTool tool;

            // The tool dropdown index chooses which handle is visible.
            switch (ToolDrop.value)
            {
                case 0:
                    {
                        MoveTool.SetActive(true);
                        RotateTool.SetActive(false);
                        ScaleTool.SetActive(false);
                        tool = MoveTool;
                    }
                    break;
                case 1:
                    {
                        MoveTool.SetActive(false);
                        RotateTool.SetActive(true);
                        ScaleTool.SetActive(false);
                        tool = RotateTool;
                    }
                    break;
                case 2:
                    {
                        MoveTool.SetActive(false);
                        RotateTool.SetActive(false);
                        ScaleTool.SetActive(true);
                        tool = ScaleTool;
                    }
                    break;
                default:
                    {
                        MoveTool.SetActive(false);
                        RotateTool.SetActive(false);
                        ScaleTool.SetActive(false);
                        return;
                    }
            }
            // The handle is placed on the player's transform as it was last sampled. SamplePlayer
            // calls this method after posing, so the handle follows the sampled pose.
            if (CurAnimData != null)
            {
                switch (PartDrop.value)
                {
                    case 0:
                        {
                            tool.LoadFromTrans(AnimPlayer.SpriteTrans);
                        }
                        break;
                    case 1:
                        {
                            tool.LoadFromTrans(AnimPlayer.UpHurtSlotTrans);
                        }
                        break;
                    case 2:
                        {
                            tool.LoadFromTrans(AnimPlayer.MiddleHurtSlotTrans);
                        }
                        break;
                    case 3:
                        {
                            tool.LoadFromTrans(AnimPlayer.DownHurtSlotTrans);
                        }
                        break;
                    case 4:
                        {
                            tool.LoadFromTrans(AnimPlayer.HitEffectSlotTrans);
                        }
                        break;
                    case 5:
                        {
                            tool.LoadFromTrans(AnimPlayer.EnvEffectSlotTrans);
                        }
                        break;
                }
            }
            else if (CurFXData != null)
            {
                // FX always uses the sprite transform, whatever the part dropdown shows.
                tool.LoadFromTrans(FXPlayer.SpriteTrans);
            }
        }
    }

    private void InitDataListItem(IEditableData data, TransformContainer container, bool selected)
    {
        // The click handler captures this data item. The pooled container gets a new handler each
        // time the list re-initialises it.
        if (data is AnimData)
        {
            // The label shows the entry's Name.
            AnimData anim = data as AnimData;
            container["NameLabel"].Text.text = anim.Name;
            container.SetOnClick((o, e) =>
            {
                // Clicking selects the item in the list view and then loads the entry.
                DataList.SelectItem(data, container);
                SelectAnim(anim);
            });
        }
        else if (data is FXData)
        {
            FXData fx = data as FXData;
            container["NameLabel"].Text.text = fx.Name;
            container.SetOnClick((o, e) =>
            {
                DataList.SelectItem(data, container);
                SelectFX(fx);
            });
        }

        // The selected flag comes from the list view, so the highlight survives rebuilding the
        // items.
        container["OnSelect"].SetActive(selected);
    }

    private void OnSelectDataChanged(IEditableData data, TransformContainer container, bool selected)
    {
        // A null container is ignored, so only items that currently have a container change their
        // highlight.
        if (container == null) { return; }
        container["OnSelect"].SetActive(selected);
    }

    /// <summary>
    /// The search is a case-sensitive substring match on Name.
    /// </summary>
    private bool CheckSearch(IEditableData data, string keyword)
    {
        // An empty keyword matches every entry, because string.Contains returns true for an empty
        // string.
        if (data is AnimData)
        {
            AnimData anim = data as AnimData;
            return anim.Name.Contains(keyword);
        }
        else if (data is FXData)
        {
            FXData fx = data as FXData;
            return fx.Name.Contains(keyword);
        }
        // Entries that are neither AnimData nor FXData never match.
        return false;
    }

    /// <summary>
    /// The entered text becomes both the id and the name. A new anim is selected only if the anim
    /// list is currently shown; otherwise it is just added.
    /// </summary>
    private void NewAnim()
    {
        Action<string> OnNewAnim = (newID) =>
        {
            // The id is passed to the AnimData constructor as it was typed.
            AnimData animData = new AnimData(newID);
            AllAnims.Add(animData);
            // When the FX list is shown, the new anim only joins AllAnims and appears when the
            // slider switches back.
            if (DataSwitcher.value < 0.5f)
            {
                DataList.SetDataList(AllAnims);
                DataList.SetCurSelect(animData);
                SelectAnim(animData);
            }
        };

        // Opens the shared single-line prompt titled for an anim id, with OnNewAnim as its result
        // callback.
        EditorStringArgs args = new EditorStringArgs("动画ID", string.Empty, TMP_InputField.LineType.MultiLineSubmit, OnNewAnim);
        UIManager.Instance.OpenUnique(PanelEnum.EditorString, args);
    }

    private void NewFX()
    {
        Action<string> OnNewFX = (newID) =>
        {
            FXData fxData = new FXData(newID);
            AllFXs.Add(fxData);
            // The FX version selects only while the FX list is shown.
            if (DataSwitcher.value > 0.5f)
            {
                DataList.SetDataList(AllFXs);
                DataList.SetCurSelect(fxData);
                SelectFX(fxData);
            }
        };

        EditorStringArgs args = new EditorStringArgs("特效ID", string.Empty, TMP_InputField.LineType.MultiLineSubmit, OnNewFX);
        UIManager.Instance.OpenUnique(PanelEnum.EditorString, args);
    }

    /// <summary>
    /// Copies the current entry under a new id. CopyTo overwrites the name, so the name is set
    /// again from newID afterwards.
    /// </summary>
    private void CopyCur()
    {
        // The new entry is added to the list before its contents are copied in, and it is selected
        // only after CopyTo and the name reset, so the loaded frames are those of the copy.
        Action<string> OnCopyCur = (newID) =>
        {
            if (CurAnimData != null)
            {
                AnimData animData = new AnimData(newID);
                AllAnims.Add(animData);
                // The list view is refreshed only when it shows this type, but SelectAnim below
                // runs in either case.
                if (DataSwitcher.value < 0.5f)
                {
                    DataList.SetDataList(AllAnims);
                    DataList.SetCurSelect(animData);
                }
                // CopyTo is called on the source with the new object as its target.
                CurAnimData.CopyTo(animData);
                animData.Name = newID;
                SelectAnim(animData);
            }
            else if (CurFXData != null)
            {
                FXData fxData = new FXData(newID);
                AllFXs.Add(fxData);
                if (DataSwitcher.value > 0.5f)
                {
                    DataList.SetDataList(AllFXs);
                    DataList.SetCurSelect(fxData);
                }
                CurFXData.CopyTo(fxData);
                fxData.Name = newID;
                SelectFX(fxData);
            }
        };

        EditorStringArgs args = new EditorStringArgs("新ID", string.Empty, TMP_InputField.LineType.MultiLineSubmit, OnCopyCur);
        UIManager.Instance.OpenUnique(PanelEnum.EditorString, args);
    }

    /// <summary>
    /// Reloads the selected entry from its .canim or .cfx file in its own mod and puts the result
    /// back at the same list position. Unsaved edits are lost.
    /// </summary>
    private void OnRevertBtn()
    {
        if (CurAnimData != null)
        {
            // The mod is looked up by the entry's own ModId, so the file is read from the mod that
            // owns the entry.
            ModInfo modInfo = ModManager.GetModInfo(CurAnimData.ModId);
            // The relative path is the Anim folder, the entry's Name and the .canim extension; for
            // example, Name "Run" gives Anim/Run.canim with the platform's path separator.
            string path = Path.Combine("Anim", CurAnimData.Name) + ".canim";
            FilePath filePath = new FilePath()
            {
                SimpleFileName = CurAnimData.Name,
                FileRelatePath = path,
            };
            //Find The Index Of CurAnimData In AnimList
            int i = 0;
            // Finds the entry by reference, so the reloaded object can take the same slot.
            for (int index = 0; index < AllAnims.Count; index++)
            {
                if (AllAnims[index] == CurAnimData)
                {
                    i = index;
                    break;
                }
            }
            if (CurAnimData != null)
            {
                //Revert
                CurAnimData = EditableAssetsManager.LoadAnim(filePath, modInfo, true);
                // The freshly loaded object replaces the old one in the list, so the list position
                // and the selection stay in place.
                AllAnims.RemoveAt(i);
                AllAnims.Insert(i, CurAnimData);
                DataList.SetDataList(AllAnims);
                SelectAnim(CurAnimData);
            }
        }
        else if (CurFXData != null)
        {
            // The FX branch uses the FX folder and the .cfx extension, in the same way.
            ModInfo modInfo = ModManager.GetModInfo(CurFXData.ModId);
            string path = Path.Combine("FX", CurFXData.Name) + ".cfx";
            FilePath filePath = new FilePath()
            {
                SimpleFileName = CurFXData.Name,
                FileRelatePath = path,
            };
            //Find The Index Of CurFXData In FXList
            int i = 0;
            for (int index = 0; index < AllFXs.Count; index++)
            {
                if (AllFXs[index] == CurFXData)
                {
                    i = index;
                    break;
                }
            }
            if (CurFXData != null)
            {
                //Revert
                CurFXData = EditableAssetsManager.LoadFX(filePath, modInfo, true);
                AllFXs.RemoveAt(i);
                AllFXs.Insert(i, CurFXData);
                DataList.SetDataList(AllFXs);
                SelectFX(CurFXData);
            }
        }
    }

    /// <summary>
    /// Deletes the file and the list entry after confirmation. The prompt text says "animation" for
    /// FX as well.
    /// </summary>
    private void DelCur()
    {
        // A no answer closes the prompt and changes nothing.
        Action<bool> onCommand = (confirm) =>
        {
            if (!confirm) { return; };
            if (CurAnimData != null)
            {
                // The file is deleted first, and then the entry leaves the list.
                EditableAssetsManager.DeleteModAnim(CurAnimData, true);
                AllAnims.Remove(CurAnimData);
                // The list view is rebuilt only if it shows anims, and the entry is removed from
                // AllAnims in either case.
                if (DataSwitcher.value < 0.5f)
                    DataList.SetDataList(AllAnims);
                // Both the data and the frame selection are cleared before the panels refresh.
                CurAnimData = null;
                CurFrame = null;

                // SamplePlayer runs with no data selected, so the preview is reset to an empty
                // player of the shown type.
                SamplePlayer();
                //Make Sure ToolPanel is correct
                UpdateToolPanel();
                //Make Sure InspectorPanel is correct
                UpdateInspectorPanel();
            }
            else if (CurFXData != null)
            {
                // The FX branch mirrors the anim branch.
                EditableAssetsManager.DeleteModFX(CurFXData, true);
                AllFXs.Remove(CurFXData);
                if (DataSwitcher.value > 0.5f)
                    DataList.SetDataList(AllFXs);
                CurFXData = null;
                CurFrame = null;

                SamplePlayer();
                //Make Sure ToolPanel is correct
                UpdateToolPanel();
                //Make Sure InspectorPanel is correct
                UpdateInspectorPanel();
            }
        };
        // Offers only yes and no, so closing without an answer does nothing.
        PromptData promptData = new PromptData()
        {
            Content = "确定要删除当前动画？",
            Callback = onCommand,
            Buttons = PromptButton.No | PromptButton.Yes,
        };
        UIManager.Instance.OpenUnique(PanelEnum.Prompt, promptData);
    }

    /// <summary>
    /// Turns the current pose into a keyframe. Value groups not set on this frame are filled from
    /// the live player state, so the frame captures everything visible at this index.
    /// </summary>
    private void RecordFrame()
    {
        //cur index is free, then create a frame here
        if (CurFrame == null)
        {
            // CreateNewFrame already makes the new frame CurFrame. This assignment stores the same
            // object.
            CurFrame = CreateNewFrameAtCurLocating();
        }

        //Mark Unedited Value Changed
        if (CurAnimData != null)
        {
            // The frame type always matches the loaded data, because the frames were built by
            // ConvertIntoAnim or CreateNewFrame for that type.
            InEditAnimFrame inEditFrame = CurFrame as InEditAnimFrame;
            if (!inEditFrame.SpriteValue.Changed)
            {
                // The sprite is not read from the player. It is taken from the curve key at or
                // before the cursor (see RecordSprite).
                RecordSprite(inEditFrame.SpriteValue, CurAnimData.SpriteCurve.FrameList);
            }
            if (!inEditFrame.SpriteColor.Changed)
            {
                inEditFrame.SpriteColor.Changed = true;
                inEditFrame.SpriteColor.Editted = true;
                // The colour is read from the player's renderer, which shows the colour sampled at
                // the cursor.
                inEditFrame.SpriteColor.Value = AnimPlayer.Sprite.color;
            }

            // Each attachment point is recorded the same way, and parts already set on the frame
            // keep their values.
            RecordTrans(inEditFrame.SpriteTrans, AnimPlayer.SpriteTrans);
            RecordTrans(inEditFrame.UpHurtSlotTrans, AnimPlayer.UpHurtSlotTrans);
            RecordTrans(inEditFrame.MiddleHurtSlotTrans, AnimPlayer.MiddleHurtSlotTrans);
            RecordTrans(inEditFrame.DownHurtSlotTrans, AnimPlayer.DownHurtSlotTrans);
            RecordTrans(inEditFrame.HitEffectSlotTrans, AnimPlayer.HitEffectSlotTrans);
            RecordTrans(inEditFrame.EnvEffectSlotTrans, AnimPlayer.EnvEffectSlotTrans);
        }
        else if (CurFXData != null)
        {
            // FX recording covers only the sprite, the colour and the sprite transform.
            InEditFXFrame inEditFrame = CurFrame as InEditFXFrame;
            if (!inEditFrame.SpriteValue.Changed)
            {
                RecordSprite(inEditFrame.SpriteValue, CurFXData.SpriteCurve.FrameList);
            }
            if (!inEditFrame.SpriteColor.Changed)
            {
                inEditFrame.SpriteColor.Changed = true;
                inEditFrame.SpriteColor.Editted = true;
                inEditFrame.SpriteColor.Value = FXPlayer.Sprite.color;
            }

            // Every group set here has Editted true, so the write that follows inserts all of them
            // into the curves.
            RecordTrans(inEditFrame.SpriteTrans, FXPlayer.SpriteTrans);
        }

        //Write Edited Frame Into AnimData
        WriteFrameIntoData(CurFrame);
        //Make Sure InspectorPanel is correct
        UpdateInspectorPanel();
        // Refreshes the tool strip and the handles after recording.
        UpdateToolPanel();
        UpdateHandlePanel();
    }

    /// <summary>
    /// Stores a detached copy. Overwrite copies only the value groups whose Changed flag is set, so
    /// unset groups in the clipboard stay empty.
    /// </summary>
    private void CopyFrame()
    {
        // Without a selected frame the clipboard is left as it was.
        if (CurFrame != null)
        {
            IInEditFrame temp = CurFrame;

            // A fresh frame of the same type is made, so the clipboard never shares value objects
            // with the timeline frame.
            if (CurFrame is InEditAnimFrame)
            {
                PasteFrameData = new InEditAnimFrame();
                // Overwrite copies Changed and the values but not Editted, which is why pasting
                // has to force the write.
                CurFrame.Overwrite(PasteFrameData);
            }
            else if (CurFrame is InEditFXFrame)
            {
                PasteFrameData = new InEditFXFrame();
                CurFrame.Overwrite(PasteFrameData);
            }
        }
    }

    /// <summary>
    /// Pasting onto an existing frame keeps its groups that are unset in the clipboard and
    /// overwrites only the set ones.
    /// </summary>
    private void PasteFrame()
    {
        // Pasting needs a copied frame first.
        if (PasteFrameData == null) { Debug.LogWarning("No Frame In Clipboard"); return; }

        //cur index is free, then create a frame here and assign PasteFrame to it
        if (CurFrame == null)
        {
            // The new frame is selected and has every group unset before the paste fills it.
            IInEditFrame newFrame = CreateNewFrameAtCurLocating();
            // Overwrite leaves Editted false, so the write below uses forceWrite. It writes every
            // group, inserting the set ones and removing keys for the unset ones.
            PasteFrameData.Overwrite(newFrame);
            //Write Edited Frame Into AnimData
            WriteFrameIntoData(newFrame, true);
            //Make Sure InspectorPanel is correct
            UpdateInspectorPanel();
            UpdateToolPanel();
            UpdateHandlePanel();
        }
        else
        {
            // Pasting onto an existing frame goes through the same Overwrite and forced write.
            PasteFrameData.Overwrite(CurFrame);
            //Write Edited Frame Into AnimData
            WriteFrameIntoData(CurFrame, true);
            //Make Sure InspectorPanel is correct
            UpdateInspectorPanel();
            UpdateToolPanel();
            UpdateHandlePanel();
        }
    }

    /// <summary>
    /// Sets the frame's sprite to the value the curve holds at CurFrameIndex: the last key whose
    /// index is at or below the cursor. When no such key exists or the list is empty, the result is
    /// null. For example, with keys at 0 and 30 and the cursor at 20, the key at 0 is used.
    /// </summary>
    private void RecordSprite(InEditFrameData<SpriteFrameData> curve, List<FrameData<SpriteFrameData>> list)
    {
        // The sprite group is marked set even when the curve holds no sprite at the cursor, in
        // which case the value is null.
        curve.Changed = true;
        curve.Editted = true;
        int count = list.Count;
        //Find the current sprite value from exsisted anim data
        if (count == 0)
            curve.Value = null;
        else
        {
            // The starting placeholder holds a null value, so a cursor before the first key gives
            // null. For example, with keys at 10 and 30 and the cursor at 5, the result is null.
            FrameData<SpriteFrameData> last = new FrameData<SpriteFrameData>();
            last.Value = null;
            for (int i = 0; i < count; i++)
            {
                // The list is assumed sorted by FrameIndex, which InsertValueIntoData maintains.
                FrameData<SpriteFrameData> cur = list[i];                            //if Encountered a frame equals or larger than current, then just use the last frame
                // The first key past the cursor ends the search. Keys at the cursor index count as
                // at or before it, so a key at exactly 20 with the cursor at 20 is used.
                if (cur.FrameIndex > CurFrameIndex)
                {
                    curve.Value = last.Value;
                    return;
                }
                else { last = cur; }
            }
            //if didn't encounter anything out of anim range, use the last one as current
            curve.Value = last.Value;
        }
    }

    /// <summary>
    /// Only groups not already set are captured. Position and scale are local, but rotation is read
    /// in world space.
    /// </summary>
    private void RecordTrans(InEditTransFrameData curve, Transform trans)
    {
        // Each of the three parts is captured only when it is not already set, so values edited
        // earlier are kept.
        if (!curve.Position.Changed)
        {
            curve.Position.Changed = true;
            curve.Position.Editted = true;
            // Position and scale come from the local values, while rotation below comes from the
            // world rotation.
            curve.Position.Value = trans.localPosition;
        }                                                                                           
                                                                                                    
        if (!curve.Rotation.Changed)                                                                
        {                                                                                           
            curve.Rotation.Changed = true;
            curve.Rotation.Editted = true;
            curve.Rotation.Value = trans.rotation;
        }                                                                                           
                                                                                                    
        if (!curve.Scale.Changed)                                                                   
        {                                                                                           
            curve.Scale.Changed = true;
            curve.Scale.Editted = true;
            curve.Scale.Value = trans.localScale;
        }
    }

    /// <summary>
    /// Clears all curves of the selected entry without asking, then reselects it, so FrameDict and
    /// the timeline are rebuilt empty and the cursor returns to 0.
    /// </summary>
    private void ClearAllFrame()
    {
        if(CurAnimData != null)
        {
            // Clear is called on the data itself. The frames are rebuilt from it by the SelectAnim
            // call that follows.
            CurAnimData.Clear();
            SelectAnim(CurAnimData);
        }
        else if(CurFXData != null)
        {
            CurFXData.Clear();
            SelectFX(CurFXData);
        }
    }

    /// <summary>
    /// The index argument is not used. UpdateHandlePanel reads PartDrop.value itself.
    /// </summary>
    private void SwitchPart(int index)
    {
        UpdateHandlePanel();
    }

    /// <summary>
    /// As with SwitchPart, the handle panel reads the dropdown value directly.
    /// </summary>
    private void SwitchTool(int index)
    {
        UpdateHandlePanel();
    }

    /// <summary>
    /// f is the slider value. Values below 0.5 mean anims, and everything else means FX.
    /// </summary>
    private void SwitchDataType(float f)
    {
        // A copied frame is of one type only, anim or FX, so the clipboard is dropped whenever the
        // type switches.
        PasteFrameData = null;

        // Both branches rebind the list, choose an entry and show or hide the sorting offset row.
        if (f < 0.5f)
        {
            DataList.SetDataList(AllAnims);
            // The previous selection of this type is kept only while the other type is shown. Each
            // Select call clears the other type's current entry, so switching back normally lands
            // on the first item.
            if (CurAnimData == null && AllAnims.Count > 0)
            {
                CurAnimData = AllAnims[0] as AnimData;
            }
            SelectAnim(CurAnimData);
            // The sorting order offset exists only for FX, so its row is hidden for anims.
            mContainer["OrderOffsetRoot"].Active = false;
        }
        else
        {
            // The FX branch mirrors the anim branch.
            DataList.SetDataList(AllFXs);
            if (CurFXData == null && AllFXs.Count > 0)
            {
                CurFXData = AllFXs[0] as FXData;
            }
            SelectFX(CurFXData);
            mContainer["OrderOffsetRoot"].Active = true;
        }
    }

    //播放或暂停当前动画
    private void SwitchPlayBtn()
    {
        // Without data the toggle is forced back off. IsPlaying then reads the reset value just
        // below.
        if (CurAnimData == null && CurFXData == null)
        {
            //没有加载动画时，不予锁定
            PlayBtn.SetValueNoCallback(false);
        }

        // The playing state always follows the toggle, after the reset above when nothing is
        // loaded.
        IsPlaying = PlayBtn.value;
        // Starting or stopping playback changes which panels are visible, so both update at the
        // end.
        if (IsPlaying)
        {
            // Playback resumes from the cursor. The factor is 1/60 s per frame, so frame 30 gives
            // 0.5 s.
            ElapsedPlayTime = CurFrameIndex * 0.016666668f;
        }
        else
        {
            // On pause the line snaps to the integer index that Update last computed.
            UpdateCurFrameLinePos();
        }
        // The tool strip and the inspector hide their editing controls while playing.
        UpdateToolPanel();
        UpdateInspectorPanel();
    }

    //标记帧
    private void CreateFrame()
    {
        //正在动画中时不可标记
        if (IsPlaying || (CurAnimData == null && CurFXData == null))
        {
            // Creating a keyframe is not possible during playback or with nothing loaded.
            return;
        }

        // The returned frame is not needed here, because CreateNewFrame selects it and refreshes
        // the panels.
        CreateNewFrameAtCurLocating();
    }

    //选择动画数据
    private void SelectAnim(AnimData Data)
    {
        // The list highlight moves first, even when Data is null.
        DataList.SetCurSelect(Data);
        // Clearing the FX selection makes every branch in the panel take the anim path.
        CurFXData = null;
        CurAnimData = Data;
        // The frame selection always resets. ResetCurLocating below picks the frame at index 0, if
        // there is one.
        CurFrame = null;
        // Data may be null, for example when the list is empty. The panels then refresh with
        // nothing loaded, and the preview is left as it was.
        if (CurAnimData != null)
        {
            LoadAnimData(CurAnimData);
            // Starts the player on this anim. LoadAnimData has already done the same before
            // rebuilding the frames.
            AnimPlayer.PlayAnim(CurAnimData);
            // Set without notify, so the toggle's listener does not write the value back into the
            // data.
            mContainer["CircleToggle"].Toggle.SetIsOnWithoutNotify(CurAnimData.CirCle);
            SpeedInput.text = CurAnimData.Speed.ToString();
        }
        // Moves the cursor to 0, selects the frame there if any, and samples the player.
        ResetCurLocating();
        UpdateToolPanel();
        // Places the cursor line at the reset index.
        UpdateCurFrameLinePos();
    }

    //选择特效数据
    private void SelectFX(FXData Data)
    {
        // SelectFX mirrors SelectAnim but also shows the sorting order offset.
        DataList.SetCurSelect(Data);
        CurFXData = Data;
        CurAnimData = null;
        CurFrame = null;
        if (CurFXData != null)
        {
            LoadFXData(CurFXData);
            // Starts the FX player on this data, as LoadFXData did before rebuilding the frames.
            FXPlayer.PlayAnim(CurFXData);
            mContainer["CircleToggle"].Toggle.SetIsOnWithoutNotify(CurFXData.IsLoop);
            // Shows the stored offset. The input's end-edit listener writes changes back.
            OrderOffsetInput.text = CurFXData.SortingOrderOffset.ToString();
            SpeedInput.text = CurFXData.Speed.ToString();
        }
        ResetCurLocating();
        UpdateToolPanel();
        UpdateCurFrameLinePos();
    }

    /// <summary>
    /// 加载动画数据
    /// </summary>
    /// <param name="Data"></param>
    private void LoadAnimData(AnimData Data)
    {
        // Only the anim player is shown while an anim is loaded.
        AnimPlayerGO.SetActive(true);
        FXPlayerGO.SetActive(false);
        // The player gets the data before the frames are rebuilt.
        AnimPlayer.PlayAnim(Data);
        // The frames must exist in FrameDict before CollectFrameItems, because the items are
        // created from FrameDict.
        ConvertIntoAnim(Data);
        // Resets the cursor to 0 and recreates the timeline items.
        CollectFrameItems();
    }

    /// <summary>
    /// 加载特效数据
    /// </summary>
    /// <param name="Data"></param>
    private void LoadFXData(FXData Data)
    {
        // Only the FX player is shown while an FX is loaded.
        FXPlayerGO.SetActive(true);
        AnimPlayerGO.SetActive(false);
        FXPlayer.PlayAnim(Data);
        // The same order as in LoadAnimData: frames first, then items.
        ConvertIntoFX(Data);
        CollectFrameItems();
    }

    /// <summary>
    /// Merges all curves into one frame per index. Each group found at an index gets Changed set,
    /// and Editted stays false because the values already match the data.
    /// </summary>
    private void ConvertIntoAnim(AnimData data)
    {
        // Old frames are dropped, so no frame from the previous data remains.
        FrameDict.Clear();

        // Each loop walks one curve and marks one group on the frame at each key's index, creating
        // the frame when the index is new. The loops touch different groups, so their order does
        // not change the result.
        foreach(var sprite in data.SpriteCurve.FrameList)
        {
            int frameIndex = sprite.FrameIndex;
            IInEditFrame inEditFrame;

            // Curves that share an index end up in one frame; for example, a sprite key and a
            // colour key at 12 both go to frame 12.
            if (!FrameDict.TryGetValue(frameIndex, out inEditFrame))
            {
                // The index is set through the initializer, and the frame is stored in the
                // dictionary in the same statement.
                inEditFrame = FrameDict[frameIndex] = new InEditAnimFrame() { FrameIndex = frameIndex };
            }
            // Every frame in FrameDict is an InEditAnimFrame while anim data is loaded, so this
            // cast always succeeds here.
            InEditAnimFrame newFrame = inEditFrame as InEditAnimFrame;
            //正数第一个帧，如果不是第0帧，那么用正数第一帧切换时，会有一帧明明没有动画切换，但是会闪
            //而且不影响其他功能，不大优雅，因此先不修改
            newFrame.SpriteValue.Changed = true;
            newFrame.SpriteValue.Value = sprite.Value;
        }

        // Colour keys fill SpriteColor in the same way.
        foreach(var color in data.ColorCurve.FrameList)
        {
            int frameIndex = color.FrameIndex;
            IInEditFrame inEditFrame;

            if (!FrameDict.TryGetValue(frameIndex, out inEditFrame))
            {
                inEditFrame = FrameDict[frameIndex] = new InEditAnimFrame() { FrameIndex = frameIndex };
            }
            InEditAnimFrame newFrame = inEditFrame as InEditAnimFrame;
            newFrame.SpriteColor.Changed = true;
            newFrame.SpriteColor.Value = color.Value;
        }

        // Event keys fill Events, which exist only on anim frames.
        foreach (var e in data.EventCurve.FrameList)
        {
            int frameIndex = e.FrameIndex;
            IInEditFrame inEditFrame;

            if (!FrameDict.TryGetValue(frameIndex, out inEditFrame))
            {
                inEditFrame = FrameDict[frameIndex] = new InEditAnimFrame() { FrameIndex = frameIndex };
            }
            InEditAnimFrame newFrame = inEditFrame as InEditAnimFrame;
            newFrame.Events.Changed = true;
            newFrame.Events.Value = e.Value;
        }

        // The six transform curves per attachment point follow the same pattern for position,
        // rotation and scale.
        foreach(var pos in data.SpriteTrans.PositionCurve.FrameList)
        {
            int frameIndex = pos.FrameIndex;
            IInEditFrame inEditFrame;

            if (!FrameDict.TryGetValue(frameIndex, out inEditFrame))
            {
                inEditFrame = FrameDict[frameIndex] = new InEditAnimFrame() { FrameIndex = frameIndex };
            }
            InEditAnimFrame newFrame = inEditFrame as InEditAnimFrame;
            newFrame.SpriteTrans.Position.Changed = true;
            newFrame.SpriteTrans.Position.Value = pos.Value;
        }

        foreach(var rot in data.SpriteTrans.RotationCurve.FrameList)
        {
            int frameIndex = rot.FrameIndex;
            IInEditFrame inEditFrame;

            if (!FrameDict.TryGetValue(frameIndex, out inEditFrame))
            {
                inEditFrame = FrameDict[frameIndex] = new InEditAnimFrame() { FrameIndex = frameIndex };
            }
            InEditAnimFrame newFrame = inEditFrame as InEditAnimFrame;
            newFrame.SpriteTrans.Rotation.Changed = true;
            newFrame.SpriteTrans.Rotation.Value = rot.Value;
        }

        foreach (var scale in data.SpriteTrans.ScaleCurve.FrameList)
        {
            int frameIndex = scale.FrameIndex;
            IInEditFrame inEditFrame;

            if (!FrameDict.TryGetValue(frameIndex, out inEditFrame))
            {
                inEditFrame = FrameDict[frameIndex] = new InEditAnimFrame() { FrameIndex = frameIndex };
            }
            InEditAnimFrame newFrame = inEditFrame as InEditAnimFrame;
            newFrame.SpriteTrans.Scale.Changed = true;
            newFrame.SpriteTrans.Scale.Value = scale.Value;
        }

        // The up, middle, down, hit and env attachment points repeat the sprite transform loops on
        // their own curves.
        foreach (var pos in data.UpHurtSlotTrans.PositionCurve.FrameList)
        {
            int frameIndex = pos.FrameIndex;
            IInEditFrame inEditFrame;

            if (!FrameDict.TryGetValue(frameIndex, out inEditFrame))
            {
                inEditFrame = FrameDict[frameIndex] = new InEditAnimFrame() { FrameIndex = frameIndex };
            }
            InEditAnimFrame newFrame = inEditFrame as InEditAnimFrame;
            newFrame.UpHurtSlotTrans.Position.Changed = true;
            newFrame.UpHurtSlotTrans.Position.Value = pos.Value;
        }

        foreach (var rot in data.UpHurtSlotTrans.RotationCurve.FrameList)
        {
            int frameIndex = rot.FrameIndex;
            IInEditFrame inEditFrame;

            if (!FrameDict.TryGetValue(frameIndex, out inEditFrame))
            {
                inEditFrame = FrameDict[frameIndex] = new InEditAnimFrame() { FrameIndex = frameIndex };
            }
            InEditAnimFrame newFrame = inEditFrame as InEditAnimFrame;
            newFrame.UpHurtSlotTrans.Rotation.Changed = true;
            newFrame.UpHurtSlotTrans.Rotation.Value = rot.Value;
        }

        foreach (var scale in data.UpHurtSlotTrans.ScaleCurve.FrameList)
        {
            int frameIndex = scale.FrameIndex;
            IInEditFrame inEditFrame;

            if (!FrameDict.TryGetValue(frameIndex, out inEditFrame))
            {
                inEditFrame = FrameDict[frameIndex] = new InEditAnimFrame() { FrameIndex = frameIndex };
            }
            InEditAnimFrame newFrame = inEditFrame as InEditAnimFrame;
            newFrame.UpHurtSlotTrans.Scale.Changed = true;
            newFrame.UpHurtSlotTrans.Scale.Value = scale.Value;
        }

        foreach (var pos in data.MiddleHurtSlotTrans.PositionCurve.FrameList)
        {
            int frameIndex = pos.FrameIndex;
            IInEditFrame inEditFrame;

            if (!FrameDict.TryGetValue(frameIndex, out inEditFrame))
            {
                inEditFrame = FrameDict[frameIndex] = new InEditAnimFrame() { FrameIndex = frameIndex };
            }
            InEditAnimFrame newFrame = inEditFrame as InEditAnimFrame;
            newFrame.MiddleHurtSlotTrans.Position.Changed = true;
            newFrame.MiddleHurtSlotTrans.Position.Value = pos.Value;
        }

        foreach (var rot in data.MiddleHurtSlotTrans.RotationCurve.FrameList)
        {
            int frameIndex = rot.FrameIndex;
            IInEditFrame inEditFrame;

            if (!FrameDict.TryGetValue(frameIndex, out inEditFrame))
            {
                inEditFrame = FrameDict[frameIndex] = new InEditAnimFrame() { FrameIndex = frameIndex };
            }
            InEditAnimFrame newFrame = inEditFrame as InEditAnimFrame;
            newFrame.MiddleHurtSlotTrans.Rotation.Changed = true;
            newFrame.MiddleHurtSlotTrans.Rotation.Value = rot.Value;
        }

        foreach (var scale in data.MiddleHurtSlotTrans.ScaleCurve.FrameList)
        {
            int frameIndex = scale.FrameIndex;
            IInEditFrame inEditFrame;

            if (!FrameDict.TryGetValue(frameIndex, out inEditFrame))
            {
                inEditFrame = FrameDict[frameIndex] = new InEditAnimFrame() { FrameIndex = frameIndex };
            }
            InEditAnimFrame newFrame = inEditFrame as InEditAnimFrame;
            newFrame.MiddleHurtSlotTrans.Scale.Changed = true;
            newFrame.MiddleHurtSlotTrans.Scale.Value = scale.Value;
        }

        foreach (var pos in data.DownHurtSlotTrans.PositionCurve.FrameList)
        {
            int frameIndex = pos.FrameIndex;
            IInEditFrame inEditFrame;

            if (!FrameDict.TryGetValue(frameIndex, out inEditFrame))
            {
                inEditFrame = FrameDict[frameIndex] = new InEditAnimFrame() { FrameIndex = frameIndex };
            }
            InEditAnimFrame newFrame = inEditFrame as InEditAnimFrame;
            newFrame.DownHurtSlotTrans.Position.Changed = true;
            newFrame.DownHurtSlotTrans.Position.Value = pos.Value;
        }

        foreach (var rot in data.DownHurtSlotTrans.RotationCurve.FrameList)
        {
            int frameIndex = rot.FrameIndex;
            IInEditFrame inEditFrame;

            if (!FrameDict.TryGetValue(frameIndex, out inEditFrame))
            {
                inEditFrame = FrameDict[frameIndex] = new InEditAnimFrame() { FrameIndex = frameIndex };
            }
            InEditAnimFrame newFrame = inEditFrame as InEditAnimFrame;
            newFrame.DownHurtSlotTrans.Rotation.Changed = true;
            newFrame.DownHurtSlotTrans.Rotation.Value = rot.Value;
        }

        foreach (var scale in data.DownHurtSlotTrans.ScaleCurve.FrameList)
        {
            int frameIndex = scale.FrameIndex;
            IInEditFrame inEditFrame;

            if (!FrameDict.TryGetValue(frameIndex, out inEditFrame))
            {
                inEditFrame = FrameDict[frameIndex] = new InEditAnimFrame() { FrameIndex = frameIndex };
            }
            InEditAnimFrame newFrame = inEditFrame as InEditAnimFrame;
            newFrame.DownHurtSlotTrans.Scale.Changed = true;
            newFrame.DownHurtSlotTrans.Scale.Value = scale.Value;
        }

        foreach (var pos in data.HitEffectSlotTrans.PositionCurve.FrameList)
        {
            int frameIndex = pos.FrameIndex;
            IInEditFrame inEditFrame;

            if (!FrameDict.TryGetValue(frameIndex, out inEditFrame))
            {
                inEditFrame = FrameDict[frameIndex] = new InEditAnimFrame() { FrameIndex = frameIndex };
            }
            InEditAnimFrame newFrame = inEditFrame as InEditAnimFrame;
            newFrame.HitEffectSlotTrans.Position.Changed = true;
            newFrame.HitEffectSlotTrans.Position.Value = pos.Value;
        }

        foreach (var rot in data.HitEffectSlotTrans.RotationCurve.FrameList)
        {
            int frameIndex = rot.FrameIndex;
            IInEditFrame inEditFrame;

            if (!FrameDict.TryGetValue(frameIndex, out inEditFrame))
            {
                inEditFrame = FrameDict[frameIndex] = new InEditAnimFrame() { FrameIndex = frameIndex };
            }
            InEditAnimFrame newFrame = inEditFrame as InEditAnimFrame;
            newFrame.HitEffectSlotTrans.Rotation.Changed = true;
            newFrame.HitEffectSlotTrans.Rotation.Value = rot.Value;
        }

        foreach (var scale in data.HitEffectSlotTrans.ScaleCurve.FrameList)
        {
            int frameIndex = scale.FrameIndex;
            IInEditFrame inEditFrame;

            if (!FrameDict.TryGetValue(frameIndex, out inEditFrame))
            {
                inEditFrame = FrameDict[frameIndex] = new InEditAnimFrame() { FrameIndex = frameIndex };
            }
            InEditAnimFrame newFrame = inEditFrame as InEditAnimFrame;
            newFrame.HitEffectSlotTrans.Scale.Changed = true;
            newFrame.HitEffectSlotTrans.Scale.Value = scale.Value;
        }

        foreach (var pos in data.EnvEffectSlotTrans.PositionCurve.FrameList)
        {
            int frameIndex = pos.FrameIndex;
            IInEditFrame inEditFrame;

            if (!FrameDict.TryGetValue(frameIndex, out inEditFrame))
            {
                inEditFrame = FrameDict[frameIndex] = new InEditAnimFrame() { FrameIndex = frameIndex };
            }
            InEditAnimFrame newFrame = inEditFrame as InEditAnimFrame;
            newFrame.EnvEffectSlotTrans.Position.Changed = true;
            newFrame.EnvEffectSlotTrans.Position.Value = pos.Value;
        }

        foreach (var rot in data.EnvEffectSlotTrans.RotationCurve.FrameList)
        {
            int frameIndex = rot.FrameIndex;
            IInEditFrame inEditFrame;

            if (!FrameDict.TryGetValue(frameIndex, out inEditFrame))
            {
                inEditFrame = FrameDict[frameIndex] = new InEditAnimFrame() { FrameIndex = frameIndex };
            }
            InEditAnimFrame newFrame = inEditFrame as InEditAnimFrame;
            newFrame.EnvEffectSlotTrans.Rotation.Changed = true;
            newFrame.EnvEffectSlotTrans.Rotation.Value = rot.Value;
        }

        foreach (var scale in data.EnvEffectSlotTrans.ScaleCurve.FrameList)
        {
            int frameIndex = scale.FrameIndex;
            IInEditFrame inEditFrame;

            if (!FrameDict.TryGetValue(frameIndex, out inEditFrame))
            {
                inEditFrame = FrameDict[frameIndex] = new InEditAnimFrame() { FrameIndex = frameIndex };
            }
            InEditAnimFrame newFrame = inEditFrame as InEditAnimFrame;
            newFrame.EnvEffectSlotTrans.Scale.Changed = true;
            newFrame.EnvEffectSlotTrans.Scale.Value = scale.Value;
        }
    }

    /// <summary>
    /// FX version of ConvertIntoAnim. It covers only the sprite, colour and sprite transform
    /// curves.
    /// </summary>
    private void ConvertIntoFX(FXData data)
    {
        // Starts from an empty dictionary, as ConvertIntoAnim does.
        FrameDict.Clear();

        foreach (var sprite in data.SpriteCurve.FrameList)
        {
            int frameIndex = sprite.FrameIndex;
            IInEditFrame inEditFrame;

            if (!FrameDict.TryGetValue(frameIndex, out inEditFrame))
            {
                inEditFrame = FrameDict[frameIndex] = new InEditFXFrame() { FrameIndex = frameIndex };
            }
            InEditFXFrame newFrame = inEditFrame as InEditFXFrame;
            //正数第一个帧，如果不是第0帧，那么用正数第一帧切换时，会有一帧明明没有动画切换，但是会闪
            //而且不影响其他功能，不大优雅，因此先不修改
            newFrame.SpriteValue.Changed = true;
            newFrame.SpriteValue.Value = sprite.Value;
        }

        foreach (var color in data.ColorCurve.FrameList)
        {
            int frameIndex = color.FrameIndex;
            IInEditFrame inEditFrame;

            if (!FrameDict.TryGetValue(frameIndex, out inEditFrame))
            {
                inEditFrame = FrameDict[frameIndex] = new InEditFXFrame() { FrameIndex = frameIndex };
            }
            InEditFXFrame newFrame = inEditFrame as InEditFXFrame;
            newFrame.SpriteColor.Changed = true;
            newFrame.SpriteColor.Value = color.Value;
        }

        // The sprite transform loops here match those in ConvertIntoAnim, with FX frames.
        foreach (var pos in data.SpriteTrans.PositionCurve.FrameList)
        {
            int frameIndex = pos.FrameIndex;
            IInEditFrame inEditFrame;

            if (!FrameDict.TryGetValue(frameIndex, out inEditFrame))
            {
                inEditFrame = FrameDict[frameIndex] = new InEditFXFrame() { FrameIndex = frameIndex };
            }
            InEditFXFrame newFrame = inEditFrame as InEditFXFrame;
            newFrame.SpriteTrans.Position.Changed = true;
            newFrame.SpriteTrans.Position.Value = pos.Value;
        }

        foreach (var rot in data.SpriteTrans.RotationCurve.FrameList)
        {
            int frameIndex = rot.FrameIndex;
            IInEditFrame inEditFrame;

            if (!FrameDict.TryGetValue(frameIndex, out inEditFrame))
            {
                inEditFrame = FrameDict[frameIndex] = new InEditFXFrame() { FrameIndex = frameIndex };
            }
            InEditFXFrame newFrame = inEditFrame as InEditFXFrame;
            newFrame.SpriteTrans.Rotation.Changed = true;
            newFrame.SpriteTrans.Rotation.Value = rot.Value;
        }

        foreach (var scale in data.SpriteTrans.ScaleCurve.FrameList)
        {
            int frameIndex = scale.FrameIndex;
            IInEditFrame inEditFrame;

            if (!FrameDict.TryGetValue(frameIndex, out inEditFrame))
            {
                inEditFrame = FrameDict[frameIndex] = new InEditFXFrame() { FrameIndex = frameIndex };
            }
            InEditFXFrame newFrame = inEditFrame as InEditFXFrame;
            newFrame.SpriteTrans.Scale.Changed = true;
            newFrame.SpriteTrans.Scale.Value = scale.Value;
        }
    }

    //将信息数据转化成当前界面可用的UI数据
    private void CollectFrameItems()
    {
        // The cursor returns to 0 for the newly loaded data.
        CurFrameIndex = 0;
        // All existing items are recycled, because they are keyed by the frame objects from the
        // previous data, which FrameDict no longer holds.
        FrameItemDict.RecycleAll();
        // Creates and places the items for the current FrameDict.
        UpdateFrameItems();
    }

    //更新item位置
    private void UpdateFrameItems()
    {
        // Keys outside 0..121 stay in FrameDict but get hidden items.
        float start = 0;
        float last = 121;

        RectTransform rectTransform = FrameBar.rectTransform;
        Rect curRect = rectTransform.rect;          //可以使用的区域大小，该区域左下角为本地原点

        // Goes through every keyframe, so every frame gets an item, visible or hidden.
        foreach (var pair in FrameDict)
        {
            int frame = pair.Key;
            IInEditFrame data = pair.Value;

            // GetFrameItem also attaches the right-drag handler to the item.
            FrameItem item = GetFrameItem(data);
            TransformContainer container = item.Container;

            // Inside the range, the item is placed at its index and coloured by whether it is the
            // selected frame.
            if (frame >= start && frame <= last)
            {
                //显示Item
                container.SetActive(true);
                SetFrameItemPos(item);

                // Compared by reference with the selected frame.
                if(item.Frame == CurFrame)
                {
                    item.Img.color = EditableAnimConsts.SelectFrameColor;
                }
                else
                {
                    item.Img.color = EditableAnimConsts.NormalFrameColor;
                }
            }
            else
            {
                //隐藏Item
                container.SetActive(false);
            }
        }
    }

    //Refactored
    private FrameItem GetFrameItem(IInEditFrame frame)
    {
        // The pool is keyed by the frame object, and it builds a new item through
        // OnObjectInstantiate.
        FrameItem item = FrameItemDict.Get(frame);
        TransformContainer container = item.Container;

        // The handler captures this item, so a drag always moves the frame that the item showed
        // when the handler was set.
        container.SetOnDrag((o, e) =>
        {
            // Dragging keyframes is blocked during playback.
            if (IsPlaying) { return; }
            //Right Click To Drag Frame
            if (e.button == PointerEventData.InputButton.Right)
            {
                // Only the right button moves a keyframe. The left button on the bars moves the
                // cursor.
                OnDragItem(e.position.x, item);
                SamplePlayer();
            }
        });

        // The caller positions and shows or hides the item.
        return item;
    }

    /// <summary>
    /// Moves the highlight to item, or clears the selection when item is null. It then resamples
    /// the player at the cursor.
    /// </summary>
    private void OnSelectFrame(FrameItem item)
    {
        // Only the highlight of the frame being deselected is reset here. The new one is coloured
        // below.
        if(CurFrame != null)
        {
            if(FrameItemDict.TryGetValue(CurFrame, out FrameItem lastItem))
            {
                lastItem.Img.color = EditableAnimConsts.NormalFrameColor;
            }
        }

        // A null item means the cursor is on an empty index, and the selection is cleared.
        if (item != null)
        {
            CurFrame = item.Frame;
            item.Img.color = EditableAnimConsts.SelectFrameColor;
        }
        else
        {
            CurFrame = null;
        }
        // The player is resampled at CurFrameIndex, which the caller has already set.
        SamplePlayer();
        UpdateInspectorPanel();
    }

    /// <summary>
    /// Moves a keyframe to the index under the pointer. The old curve keys are removed first. The
    /// frame is then force-written at its new index, so every set group is inserted again.
    /// </summary>
    private void OnDragItem(float x, FrameItem item)
    {
        // The cursor moves to the pointer, and that index is the drop target.
        UpdateCurFramePos(x);
        IInEditFrame frame = item.Frame;
        // Dropping on the frame's own index changes nothing.
        if(CurFrameIndex == frame.Index)
        {
            //Pos Not Changed
            return;
        }
        else
        {
            RemoveFrameInData(frame);
            // When the target index already has a frame, the dragged values are merged into it and
            // the dragged frame is dropped; the merged frame is the one written below.
            if (FrameDict.TryGetValue(CurFrameIndex, out IInEditFrame tempFrame))
            {
                frame.Overwrite(tempFrame);
                // The dragged frame leaves the dictionary and its item returns to the pool, so
                // only the merged target remains.
                FrameDict.Remove(frame.Index);
                FrameItemDict.Recycle(frame);
                // When the dragged frame was selected, the selection moves to the merged frame.
                if (CurFrame == frame) { CurFrame = tempFrame; }
                frame = tempFrame;
            }
            else
            {
                //Dictionary Record 
                FrameDict.Remove(frame.Index);
                // The frame keeps its object and item, so FrameItemDict still maps it. Only its
                // index and position change.
                frame.Index = CurFrameIndex;
                FrameDict[CurFrameIndex] = frame;
                // The same item is moved to the new x position.
                SetFrameItemPos(item);
            }
            // The forced write inserts every set group at the new index and removes unset groups
            // there.
            WriteFrameIntoData(frame, true);
        }
        SamplePlayer();
        UpdateInspectorPanel();
        // The last frame may have moved, so the length is recomputed from FrameDict.
        UpdateAnimLength();
    }

    //根据最后一帧的位置，自动设置动画长度
    private void UpdateAnimLength()
    {
        // Length is the largest key index in seconds; for example, a last key at 90 gives 1.5 s.
        // Keys only at 0 give length 0, and Update then holds playback at 0.
        int LastFrameIndex = 0;
        IInEditFrame LastFrame = null;
        //找到最大Index的Frame
        foreach (var frame in FrameDict)
        {
            // Only indices above 0 raise the maximum, so an empty dictionary also gives 0.
            if (frame.Value.Index > LastFrameIndex)
            {
                LastFrameIndex = frame.Value.Index;
                LastFrame = frame.Value;
            }
        }
        //设置动画长度
        if (CurAnimData != null)
        {
            // The same 1/60 s factor is used for sampling and for the timeline labels.
            CurAnimData.Length = LastFrameIndex * 0.016666668f;
        }
        else if (CurFXData != null)
        {
            CurFXData.Length = LastFrameIndex * 0.016666668f;
        }
    }

    //设置帧的位置
    private void SetFrameItemPos(FrameItem item)
    {
        // x equals index times the per-frame width. For example, index 12 at 5 px per frame sits
        // at 60 px, and y stays 0.
        item.Container.rectTransform.anchoredPosition = new Vector2(item.Frame.Index * UGUIWidthPerFrame, 0);
    }

    //点击时间块，将当前帧定位到此帧。
    private void OnLocateInFrameBar(float x)
    {
        // Converts the screen x into CurFrameIndex before looking up a keyframe.
        UpdateCurFramePos(x);

        // When a keyframe exists at the new index, it is selected; otherwise the selection is
        // cleared.
        if (FrameDict.TryGetValue(CurFrameIndex, out IInEditFrame frame))
        {
            // The item is found by the frame object, since FrameItemDict is keyed by reference.
            if (FrameItemDict.TryGetValue(frame, out FrameItem item))
            {
                OnSelectFrame(item);
            }
        }
        else
        {
            // Clearing still resamples the player, so the preview shows the pose at the new index.
            OnSelectFrame(null);
        }

        // The line follows the cursor even when the index did not change.
        UpdateCurFrameLinePos();
    }

    //将CurFrame定位到帧条的鼠标位置上
    private void UpdateCurFramePos(float x)
    {
        // Maps the pointer's screen x to an index. For example, a bar from x 100 to 705 gives 5 px
        // per frame, so a pointer at 163 gives 63 / 5 = 12.6, rounded to 13.
        RectTransform rectTransform = FrameBar.rectTransform;
        // The frame bar's world rect is converted to screen points with a null camera, and the
        // clamp keeps the index in 0..120 for pointers outside the bar.
        Rect rect = PanelUtil.GetWorldRect(rectTransform);

        //左边屏幕坐标
        Vector2 right = RectTransformUtility.WorldToScreenPoint(null, rect.min);
        //右边屏幕坐标
        Vector2 left = RectTransformUtility.WorldToScreenPoint(null, rect.max);
        //鼠标位于时间帧条的屏幕坐标。
        float mouseToLeft = x - right.x;
        //单位帧长度
        float perFrame = (left.x - right.x) / 121f;
        //CurFrame Index。
        CurFrameIndex = Mathf.RoundToInt(Mathf.Clamp(mouseToLeft / perFrame, 0, 120f));
    }

    //当前时间为0，那么要显示idle动画
    private void ResetCurLocating()
    {
        // After loading, the cursor starts at the first index.
        CurFrameIndex = 0;
        // A keyframe at 0 is selected when present. Otherwise the selection is cleared.
        if (FrameDict.TryGetValue(0, out IInEditFrame frame))
        {
            if (FrameItemDict.TryGetValue(frame, out FrameItem item))
            {
                OnSelectFrame(item);
            }
        }
        else
        {
            // The preview is still sampled at time 0 in this case.
            OnSelectFrame(null);
        }
    }

    //将CurFrame定位到某Item上面
    private void LocateToFrame(FrameItem item)
    {
        // Moves the cursor to the item's index and selects it in one step.
        CurFrameIndex = item.Frame.Index;
        OnSelectFrame(item);   //这会自动更新帧设置面板
    }

    /// <summary>
    /// Handle drags write into whichever transform group the part dropdown picks on the selected
    /// frame.
    /// </summary>
    private void OnMoveTool(Vector2 pos)
    {
        InEditTransFrameData data = GetCurHandleTransCurve();
        // Without a selected frame there is nothing to write, so the drag is ignored.
        if (data == null) { return; }
        // The Vector2 becomes a Vector3 with z 0 through Unity's implicit conversion.
        OnChangeCurFrameValue(data.Position, pos);
    }

    private void OnRotateTool(float rot)
    {
        InEditTransFrameData data = GetCurHandleTransCurve();
        if (data == null) { return; }
        // The handle gives an angle in degrees around z, turned into a quaternion here.
        OnChangeCurFrameValue(data.Rotation, Quaternion.Euler(0, 0, rot));
    }
    
    /// <summary>
    /// The handle reports a change in scale. It is added to the frame's set scale, or, when the
    /// frame has no scale set, to the transform's current local scale.
    /// </summary>
    private void OnScaleTool(Vector2 deltaScale)
    {
        InEditTransFrameData data = GetCurHandleTransCurve();
        if (data == null) { return; }

        // For example, a set scale of (1, 1, 1) with a delta of (0.1, -0.2) becomes (1.1, 0.8, 1).
        if (data.Scale.Changed)
            OnChangeCurFrameValue(data.Scale, data.Scale.Value + new Vector3(deltaScale.x, deltaScale.y, 0));
        else
        {
            // Without a set scale, the base is the live transform's local scale at the sampled
            // time.
            Transform trans = GetCurHandleTrans();
            OnChangeCurFrameValue(data.Scale, trans.localScale + new Vector3(deltaScale.x, deltaScale.y, 0));
        }
    }

    private Transform GetCurHandleTrans()
    {
        // Without a selected frame there is no target.
        if (CurFrame == null) { return null; }
        if (CurAnimData != null)
        {
            // The cases follow the part dropdown order. Values outside 0..5 reach the null at the
            // end.
            switch (PartDrop.value)
            {
                case 0:
                    {
                        return AnimPlayer.SpriteTrans;
                    }
                case 1:
                    {
                        return AnimPlayer.UpHurtSlotTrans;
                    }
                case 2:
                    {
                        return AnimPlayer.MiddleHurtSlotTrans;
                    }
                case 3:
                    {
                        return AnimPlayer.DownHurtSlotTrans;
                    }
                case 4:
                    {
                        return AnimPlayer.HitEffectSlotTrans;
                    }
                case 5:
                    {
                        return AnimPlayer.EnvEffectSlotTrans;
                    }
            }
        }
        else if(CurFXData != null)
        {
                // FX has a single transform, so the dropdown is not consulted.
                return FXPlayer.SpriteTrans;
        }
        return null;
    }

    private InEditTransFrameData GetCurHandleTransCurve()
    {
        // Returns the frame's group for the chosen part, not the player transform, so handle edits
        // mark groups on the frame.
        if (CurFrame == null) { return null; }
        if (CurAnimData != null)
        {
            InEditAnimFrame _tempFrame = CurFrame as InEditAnimFrame;
            // The same index mapping as in GetCurHandleTrans.
            switch (PartDrop.value)
            {
                case 0:
                    {
                        return _tempFrame.SpriteTrans;
                    }
                case 1:
                    {
                        return _tempFrame.UpHurtSlotTrans;
                    }
                case 2:
                    {
                        return _tempFrame.MiddleHurtSlotTrans;
                    }
                case 3:
                    {
                        return _tempFrame.DownHurtSlotTrans;
                    }
                case 4:
                    {
                        return _tempFrame.HitEffectSlotTrans;
                    }
                case 5:
                    {
                        return _tempFrame.EnvEffectSlotTrans;
                    }
            }
        }
        else if (CurFXData != null)
        {
            // FX frames have only the sprite transform.
            InEditFXFrame _tempFrame = CurFrame as InEditFXFrame;
            return _tempFrame.SpriteTrans;
        }
        // A null result makes every handle callback return early.
        return null;
    }

    //将播放器采样到当前定位的位置
    private void SamplePlayer()
    {
        // For example, index 45 gives 0.75 s.
        float time = CurFrameIndex * 0.016666668f;

        if (CurAnimData != null)
        {
            // SampleTime is stored on the player and also passed to Sample.
            AnimPlayer.SampleTime = time;
            AnimPlayer.Sample(time);
        }
        else if (CurFXData != null)
        {
            FXPlayer.SampleTime = time;
            FXPlayer.Sample(time);
        }
        else if (DataSwitcher.value < 0.5f)
        {
            // With nothing selected, the player of the shown type is reset to empty data at time
            // 0. A slider value of exactly 0.5 takes neither branch.
            AnimPlayer.PlayAnim((AnimData)null);
            AnimPlayer.Sample(0);
        }
        else if (DataSwitcher.value > 0.5f)
        {
            FXPlayer.PlayAnim(null);
            FXPlayer.Sample(0);
        }

        // Handles are refreshed after every sample, so they sit on the sampled pose.
        UpdateHandlePanel();
    }

    /// <summary>
    /// While playing, time advances by speed and wraps at length plus one frame, so the last
    /// keyframe is shown before the loop. For example, with length 1.0 s the time wraps at about
    /// 1.0167 s.
    /// </summary>
    private void Update()
    {
        //回归
        if (!isOpen) { return; }
        //动画播放状态
        if (IsPlaying)
        {
            // Defaults are length 0 and speed 1, used when nothing is selected.
            float animLength = 0;
            float animSpeed = 1;
            if(CurAnimData != null)
            {
                animLength = CurAnimData.Length;
                animSpeed = CurAnimData.Speed;
            }else if(CurFXData != null)
            {
                animLength = CurFXData.Length;
                animSpeed = CurFXData.Speed;
            }
            // A length of 0 keeps playback at time 0.
            if(animLength > 0)
            {
                ElapsedPlayTime = (ElapsedPlayTime + Time.deltaTime * animSpeed) % (animLength + 0.016666668f);
            }
            else
            {
                ElapsedPlayTime = 0;
            }
            // Rounding the time to the nearest 1/60 s gives the index used for sampling and for
            // the cursor line.
            CurFrameIndex = Mathf.RoundToInt(ElapsedPlayTime / 0.016666668f);
            // Sampling at the rounded index shows the keyframe pose nearest the current time.
            SamplePlayer();
            // The line uses the unrounded time while playing, as handled in UpdateCurFrameLinePos.
            UpdateCurFrameLinePos();
        }
    }

    #region TimelinePanel
    /// <summary>
    /// Measured once in Init from the tick list's rect, and used by the timeline drawing and item
    /// placement.
    /// </summary>
    private int LineHeight;
    private float UGUIWidthPerFrame;

    /// <summary>
    /// Draws 121 ticks, one per frame from 0 to 120.
    /// </summary>
    private void DrawTimeline()
    {
        // Old ticks are cleared first, so calling this on every Show does not stack them.
        LineList.Clear(true);
        int start = 0;
        int end = start + 121;
        for (int i = start; i < end; i++)
        {
            // Tick x equals index times width; for example, tick 10 at 5 px per frame sits at 50
            // px.
            float pos = i * UGUIWidthPerFrame;
            TransformContainer c = mContainer[LineList.InstantiateItem()];
            c.rectTransform.anchoredPosition = new Vector2(pos, 0);
            // Every fifth tick is drawn full height, and the others half height.
            if (i % 5 == 0)
            {
                // The LineHeight / 2 of the other ticks is integer division, so an odd height
                // rounds down.
                c.rectTransform.sizeDelta = new Vector2(c.rectTransform.sizeDelta.x, LineHeight);
            }
            else
            {
                c.rectTransform.sizeDelta = new Vector2(c.rectTransform.sizeDelta.x, LineHeight / 2);
            }
        }
    }

    /// <summary>
    /// Labels mark every tenth frame with its time in seconds.
    /// </summary>
    private void DrawTimelineText()
    {
        // Old labels are cleared first, as with the ticks.
        LineTextList.Clear(true);
        int start = 0;
        int end = 121;
        // A label is placed every 10 frames, showing seconds. For example, frame 60 shows 1.00.
        // The loop stops at 119, so labels cover frames 0 to 110.
        for(int i = start; i < end - 1; i++)
        {
            if (i % 10 == 0)
            {
                float pos = i * UGUIWidthPerFrame;
                TransformContainer c = mContainer[LineTextList.InstantiateItem()];
                // The label sits 2 px right of its tick.
                c.rectTransform.anchoredPosition = new Vector2(pos + 2, c.rectTransform.anchoredPosition.y);
                // The time uses the 1/60 s factor, so frame 30 shows 0.50.
                c.TextMeshProUGUI.SetText("{0.00}", i * 0.016666668f);
            }
        }
    }

    //通过CurFrame来设置，当前时间线的位置
    private void UpdateCurFrameLinePos()
    {
        // The line position is a frame count times the per-frame width.
        if (IsPlaying)
        {
            // While playing, the line follows the unrounded time, so it moves smoothly between
            // ticks.
            float pos = ElapsedPlayTime / 0.016666668f * UGUIWidthPerFrame;
            CurLineItem.anchoredPosition = new Vector2(pos, CurLineItem.anchoredPosition.y);
            TimeText.SetText("{0.00}", ElapsedPlayTime);
        }
        else
        {
            // When paused, the line sits on the integer cursor index.
            float pos = CurFrameIndex * UGUIWidthPerFrame;
            CurLineItem.anchoredPosition = new Vector2(pos, CurLineItem.anchoredPosition.y);
            // The label shows the cursor index in seconds.
            TimeText.SetText("{0.00}", CurFrameIndex * 0.016666668f);
        }
    }
    #endregion

    #region InEditFrame
    //仅作为一个帧数据，因此不能实现任何逻辑，即任何 IsEmpty, GetHasValueCount 之类的方法都不应当实现。
    //修改一个帧数据时，唯一应当更改的信息，就是这组属性是否改过，因此调用 Corrensponding.Changed 。以此判定是否需要插入数据。
    private class InEditFrameData<T>
    {
        /// <summary>
        /// Set when this group has a key on the frame. WriteFrameIntoData inserts the value when it
        /// is set and removes the key when it is not.
        /// </summary>
        public bool Changed;
        /// <summary>
        /// Set when the group is waiting to be written. WriteFrameIntoData resets it after writing,
        /// unless forceWrite is used to write regardless.
        /// </summary>
        public bool Editted;
        /// <summary>
        /// Holds the group's value. For sprites it is nulled on clear, while for events it keeps
        /// the last edited text.
        /// </summary>
        public T Value;                 

        /// <summary>
        /// Copies the value and Changed only. The target's Editted flag is left as it is.
        /// </summary>
        public void Overwrite(InEditFrameData<T> dst)
        {
            // Copies the value itself; for reference types both objects then refer to the same
            // value.
            dst.Value = Value;
            dst.Changed = Changed;
        }
    }

    /// <summary>
    /// Position, rotation and scale of one attachment point on one keyframe. Each part can be set
    /// or left unset on its own.
    /// </summary>
    private class InEditTransFrameData
    {
        /// <summary>
        /// One settable group each for position, rotation and scale.
        /// </summary>
        public InEditFrameData<Vector3> Position;    
        public InEditFrameData<Quaternion> Rotation; 
        public InEditFrameData<Vector3> Scale;

        public InEditTransFrameData()
        {
            Position = new InEditFrameData<Vector3>();
            Rotation = new InEditFrameData<Quaternion>();
            Scale = new InEditFrameData<Vector3>();
        }

        /// <summary>
        /// Returns true when none of the three parts is set on this frame.
        /// </summary>
        public bool IsEmpty()
        {
            // Used by InEditAnimFrame.Overwrite and InEditFXFrame.Overwrite to decide whether to
            // copy this transform.
            return !Position.Changed && !Rotation.Changed && !Scale.Changed;
        }

        public bool IsNotEditted()
        {
            // WriteFrameIntoData writes the transform when this returns false, meaning at least
            // one part is pending.
            return !Position.Editted && !Rotation.Editted && !Scale.Editted;
        }

        public void ResetEditted()
        {
            // Called after the transform has been written, so it is not written again until the
            // next edit.
            Position.Editted = false;
            Rotation.Editted = false;
            Scale.Editted = false;
        }

        /// <summary>
        /// All three parts are copied, including unset ones, so a part set on the target becomes
        /// unset when it is unset here.
        /// </summary>
        public void Overwrite(InEditTransFrameData dst)
        {
            Position.Overwrite(dst.Position);
            Rotation.Overwrite(dst.Rotation);
            Scale.Overwrite(dst.Scale);
        }
    }

    /// <summary>
    /// One keyframe of anim data: sprite, colour, events and six transform groups.
    /// </summary>
    private class InEditAnimFrame : IInEditFrame
    {
        /// <summary>
        /// The frame's timeline index, which is also its key in FrameDict.
        /// </summary>
        public int FrameIndex;

        public InEditFrameData<SpriteFrameData> SpriteValue;       
        public InEditFrameData<Color> SpriteColor;           

        public InEditTransFrameData SpriteTrans;              
        public InEditTransFrameData UpHurtSlotTrans;          
        public InEditTransFrameData MiddleHurtSlotTrans;      
        public InEditTransFrameData DownHurtSlotTrans;        
        public InEditTransFrameData HitEffectSlotTrans;
        public InEditTransFrameData EnvEffectSlotTrans;

        public InEditFrameData<string> Events;

        #region Interface
        /// <summary>
        /// The interface index reads and writes FrameIndex directly.
        /// </summary>
        public int Index { get => FrameIndex; set => FrameIndex = value; }
        #endregion

        /// <summary>
        /// Every group starts unset and not pending.
        /// </summary>
        public InEditAnimFrame()
        {
            SpriteValue = new InEditFrameData<SpriteFrameData>();
            SpriteColor = new InEditFrameData<Color>();

            SpriteTrans = new InEditTransFrameData();
            UpHurtSlotTrans = new InEditTransFrameData();
            MiddleHurtSlotTrans = new InEditTransFrameData();
            DownHurtSlotTrans = new InEditTransFrameData();
            HitEffectSlotTrans = new InEditTransFrameData();
            EnvEffectSlotTrans = new InEditTransFrameData();

            Events = new InEditFrameData<string>();
        }

        /// <summary>
        /// True when no group is set, as for a frame just created by CreateNewFrame.
        /// </summary>
        public bool IsEmpty()
        {
            return !SpriteValue.Changed && !SpriteColor.Changed && 
                !Events.Changed && SpriteTrans.IsEmpty() && 
                UpHurtSlotTrans.IsEmpty() && MiddleHurtSlotTrans.IsEmpty() && 
                DownHurtSlotTrans.IsEmpty() && HitEffectSlotTrans.IsEmpty() && EnvEffectSlotTrans.IsEmpty();
        }

        /// <summary>
        /// True when no group is waiting to be written.
        /// </summary>
        public bool IsNotEditted()
        {
            return !SpriteValue.Editted && !SpriteColor.Editted && 
                !Events.Editted && SpriteTrans.IsNotEditted() &&
                UpHurtSlotTrans.IsNotEditted() && MiddleHurtSlotTrans.IsNotEditted() && 
                DownHurtSlotTrans.IsNotEditted() && HitEffectSlotTrans.IsNotEditted() && EnvEffectSlotTrans.IsNotEditted();
        }

        /// <summary>
        /// Values are copied but Editted is not, and FrameIndex is left at 0.
        /// </summary>
        public IInEditFrame Clone()
        {
            // The copy starts at index 0, with values and Changed taken from this frame.
            InEditAnimFrame newFrame = new InEditAnimFrame();
            this.SpriteValue.Overwrite(newFrame.SpriteValue);
            this.SpriteColor.Overwrite(newFrame.SpriteColor);
            this.SpriteTrans.Overwrite(newFrame.SpriteTrans);
            this.UpHurtSlotTrans.Overwrite(newFrame.UpHurtSlotTrans);
            this.MiddleHurtSlotTrans.Overwrite(newFrame.MiddleHurtSlotTrans);
            this.DownHurtSlotTrans.Overwrite(newFrame.DownHurtSlotTrans);
            this.HitEffectSlotTrans.Overwrite(newFrame.HitEffectSlotTrans);
            this.EnvEffectSlotTrans.Overwrite(newFrame.EnvEffectSlotTrans);
            this.Events.Overwrite(newFrame.Events);
            return newFrame;
        }

        /// <summary>
        /// All groups are copied by value, so the target stays independent of this frame.
        /// </summary>
        public void Overwrite(IInEditFrame other)
        {
            // A target of the other frame type is ignored.
            InEditAnimFrame otherAnimFrame = other as InEditAnimFrame;
            if (otherAnimFrame == null) { return; }

            // Sprite, colour and events are copied only when set here. A transform is copied as a
            // whole when any of its parts is set.
            if (SpriteValue.Changed)
            {
                this.SpriteValue.Overwrite(otherAnimFrame.SpriteValue);
                otherAnimFrame.SpriteValue.Changed = true;
            }
            if (SpriteColor.Changed)
            {
                this.SpriteColor.Overwrite(otherAnimFrame.SpriteColor);
                otherAnimFrame.SpriteColor.Changed = true;
            }
            // Whole transform copy; see InEditTransFrameData.Overwrite for how unset parts behave.
            if (!SpriteTrans.IsEmpty())
            {
                this.SpriteTrans.Overwrite(otherAnimFrame.SpriteTrans);
            }
            if (!UpHurtSlotTrans.IsEmpty())
            {
                this.UpHurtSlotTrans.Overwrite(otherAnimFrame.UpHurtSlotTrans);
            }
            if (!MiddleHurtSlotTrans.IsEmpty())
            {
                this.MiddleHurtSlotTrans.Overwrite(otherAnimFrame.MiddleHurtSlotTrans);
            }
            if (!DownHurtSlotTrans.IsEmpty())
            {
                this.DownHurtSlotTrans.Overwrite(otherAnimFrame.DownHurtSlotTrans);
            }
            if (!HitEffectSlotTrans.IsEmpty())
            {
                this.HitEffectSlotTrans.Overwrite(otherAnimFrame.HitEffectSlotTrans);
            }
            if (!EnvEffectSlotTrans.IsEmpty())
            {
                this.EnvEffectSlotTrans.Overwrite(otherAnimFrame.EnvEffectSlotTrans);
            }
            // Events are copied last, under the same rule as sprite and colour.
            if (this.Events.Changed)
            {
                this.Events.Overwrite(otherAnimFrame.Events);
                otherAnimFrame.Events.Changed = true;
            }
        }
    }

    /// <summary>
    /// One keyframe of FX data, with no attachment points and no events.
    /// </summary>
    private class InEditFXFrame : IInEditFrame
    {
        public int FrameIndex;

        /// <summary>
        /// The same group types as in InEditAnimFrame.
        /// </summary>
        public InEditFrameData<SpriteFrameData> SpriteValue;
        public InEditFrameData<Color> SpriteColor;

        public InEditTransFrameData SpriteTrans;

        #region Interface
        public int Index { get => FrameIndex; set => FrameIndex = value; }
        #endregion

        public InEditFXFrame()
        {
            SpriteValue = new InEditFrameData<SpriteFrameData>();
            SpriteColor = new InEditFrameData<Color>();

            SpriteTrans = new InEditTransFrameData();
        }

        /// <summary>
        /// True when none of the three groups is set.
        /// </summary>
        public bool IsEmpty()
        {
            return !SpriteValue.Changed && !SpriteColor.Changed && SpriteTrans.IsEmpty();
        }

        //Never use
        public IInEditFrame Clone()
        {
            // Copies values and Changed, as the anim version does. The index stays 0.
            InEditFXFrame newFrame = new InEditFXFrame();
            this.SpriteValue.Overwrite(newFrame.SpriteValue);
            this.SpriteColor.Overwrite(newFrame.SpriteColor);
            this.SpriteTrans.Overwrite(newFrame.SpriteTrans);
            return newFrame;
        }

        /// <summary>
        /// All groups are copied by value here, as in InEditAnimFrame.Overwrite, so the target
        /// stays independent of this frame.
        /// </summary>
        public void Overwrite(IInEditFrame other)
        {
            // A target of the anim type is ignored.
            InEditFXFrame otherAnimFrame = other as InEditFXFrame;
            if (otherAnimFrame == null) { return; }

            // Sprite and colour are copied only when set here.
            if (SpriteValue.Changed)
            {
                this.SpriteValue.Overwrite(otherAnimFrame.SpriteValue);
            }
            if (SpriteColor.Changed)
            {
                this.SpriteColor.Overwrite(otherAnimFrame.SpriteColor);
            }
            // The transform is copied whole when any part is set.
            if (!SpriteTrans.IsEmpty())
            {
                this.SpriteTrans.Overwrite(otherAnimFrame.SpriteTrans);
            }
        }
    }

    /// <summary>
    /// Common view of both frame types for FrameDict and the timeline.
    /// </summary>
    private interface IInEditFrame
    {
        /// <summary>
        /// Index is the timeline position, shared by FrameDict and SetFrameItemPos.
        /// </summary>
        int Index { get; set; }

        /// <summary>
        /// Reports whether any group is set.
        /// </summary>
        bool IsEmpty();

        /// <summary>
        /// Returns a new frame of the same type.
        /// </summary>
        IInEditFrame Clone();

        /// <summary>
        /// Copies the set groups of this frame into the other frame.
        /// </summary>
        void Overwrite(IInEditFrame other);
    }

    //仅用于展示的帧数据
    private class FrameItem
    {
        /// <summary>
        /// The keyframe shown by this item. Drags and selection go through it.
        /// </summary>
        public IInEditFrame Frame;

        /// <summary>
        /// The pooled UI element, placed by SetFrameItemPos.
        /// </summary>
        public TransformContainer Container;

        /// <summary>
        /// Image tinted with the normal or selected frame colour.
        /// </summary>
        public Image Img;
    }

    /// <summary>
    /// Pooled timeline items keyed by keyframe. Each item's UI element comes from a template under
    /// the frame bar.
    /// </summary>
    private class FrameItemDictPool : GenericObjectDictPool<IInEditFrame, FrameItem>
    {
        /// <summary>
        /// Creates and reuses the item UI elements under the frame bar.
        /// </summary>
        public UIElementPool Pool;
        public TransformContainer Root;
        /// <summary>
        /// root is the frame bar, and item is the template child.
        /// </summary>
        public FrameItemDictPool(TransformContainer root, TransformContainer item)
        {
            Root = root;
            Pool = new UIElementPool(root.transform);
            // Every pooled element is cloned from the template.
            Pool.SetTemplate(item.transform);
        }

        /// <summary>
        /// Returns an empty item object; OnObjectInstantiate fills it.
        /// </summary>
        protected override FrameItem InstantiateObject()
        {
            return new FrameItem();
        }

        protected override void OnObjectInstantiate(IInEditFrame key, FrameItem obj)
        {
            // Takes an element from the pool and wraps it.
            TransformContainer c = obj.Container = new TransformContainer(Pool.Get());
            // The item's Image is used for the selection highlight.
            obj.Img = c.GetComponent<Image>();
            obj.Frame = key;
        }

        protected override void OnObjectRecycle(IInEditFrame key, FrameItem obj)
        {
            // Only the UI element returns to its pool.
            Pool.Recycle(obj.Container.transform);
        }
    }

    //一个值域，包含一个按纽用于点击和更改，包含一个额外的重置按钮。
    private class ValueField
    {
        /// <summary>
        /// The row container; its Image is tinted to show whether the group is set.
        /// </summary>
        public TransformContainer Container;
        /// <summary>
        /// Shown only while the group is set on the frame.
        /// </summary>
        public TransformContainer ClearBtn;
        /// <summary>
        /// Border image tinted by LoadFromSprite and LoadFromColor.
        /// </summary>
        public Image Img;
        /// <summary>
        /// Preview image inside the row, showing a sprite or colour.
        /// </summary>
        public Image Sprite;
        /// <summary>
        /// Raised when the preview is clicked.
        /// </summary>
        public Action OnClick;
        public Action OnClear;

        /// <summary>
        /// The set AnimSprite, or null when the group is unset. OnClickSprite passes it to the
        /// picker as the current choice.
        /// </summary>
        public AnimSprite Sp;

        /// <summary>
        /// Looks up the ValueField and ClearBtn children and hooks their clicks to the two
        /// callbacks.
        /// </summary>
        public ValueField(TransformContainer c)
        {
            Container = c;
            Img = Container.GetComponent<Image>();
            // The clickable value child holds the preview Image.
            TransformContainer value = Container["ValueField"];
            value.SetOnClick((o, e) =>
            {
                OnClick?.Invoke();
            });
            Sprite = value.GetComponent<Image>();
            ClearBtn = Container["ClearBtn"];
            ClearBtn.SetOnClick((o, e) =>
            {
                OnClear?.Invoke();
            });
        }

        /// <summary>
        /// A frame whose sprite group is set is shown with a red border and its own sprite.
        /// Otherwise the field shows the renderer's current sprite. The preview is fitted into 90
        /// px keeping aspect: for example, 180x60 becomes 90x30.
        /// </summary>
        public void LoadFromSprite(InEditFrameData<SpriteFrameData> SpriteFrame, SpriteRenderer Target)
        {
            // Null when unset, so any sprite picked then counts as a change.
            Sp = (SpriteFrame != null && SpriteFrame.Changed) ?  SpriteFrame.Value?.Sprite : null;
            // Red border when the group is set, and white otherwise.
            Img.color = (SpriteFrame != null && SpriteFrame.Changed) ? Color.red : Color.white;
            // A set group shows its own sprite, and an unset one shows the renderer's current
            // sprite.
            Sprite.sprite = (SpriteFrame != null && SpriteFrame.Changed) ? SpriteFrame.Value?.Sprite?.Sprite : Target.sprite;
            // Clearing is offered only for a set group.
            ClearBtn.SetActive(SpriteFrame != null && SpriteFrame.Changed);

            // Without a sprite the preview keeps its last size.
            if (Sprite.sprite != null)
            {
                //缩小图片
                if(Sprite.sprite.rect.width > 90 || Sprite.sprite.rect.height > 90)
                {
                    // The longer side is fitted to 90 px, and the other side is scaled by the same
                    // factor.
                    if(Sprite.sprite.rect.width > Sprite.sprite.rect.height)
                    {
                        float scale = Sprite.sprite.rect.width / 90;
                        Sprite.rectTransform.sizeDelta = new Vector2(90, Sprite.sprite.rect.height / scale);
                    }
                    else
                    {
                        float scale = Sprite.sprite.rect.height / 90;
                        Sprite.rectTransform.sizeDelta = new Vector2(Sprite.sprite.rect.width / scale, 90);
                    }
                }
                else
                {
                    // Sprites up to 90 px keep their native size; for example, 64x48 stays 64x48.
                    Sprite.rectTransform.sizeDelta = new Vector2(Sprite.sprite.rect.width, Sprite.sprite.rect.height);
                }
            }
        }

        /// <summary>
        /// Fills the colour row from the frame or, when unset, from the renderer.
        /// </summary>
        public void LoadFromColor(InEditFrameData<Color> ColorFrame, SpriteRenderer Target)
        {
            // A set colour gets the ChangedColor border.
            Img.color = (ColorFrame != null && ColorFrame.Changed) ? EditableAnimConsts.ChangedColor : Color.white;
            // The preview image shows the frame colour when set, and the renderer's colour
            // otherwise.
            Sprite.color = (ColorFrame != null && ColorFrame.Changed) ? ColorFrame.Value : Target.color;
            ClearBtn.SetActive(ColorFrame != null && ColorFrame.Changed);
        }
    }

    //一个events域，包含一个input用于更改，包含一个额外的重置按钮。
    private class InputStringField
    {
        /// <summary>
        /// The row container and its border image.
        /// </summary>
        public TransformContainer Container;
        public TransformContainer ClearBtn;
        /// <summary>
        /// The input whose end of edit calls OnEndEdit.
        /// </summary>
        public TMP_InputField Inp;
        public Image Img;
        public Image Sprite;
        /// <summary>
        /// Raised with the text when editing ends.
        /// </summary>
        public Action<string> OnEndEdit;
        public Action OnClear;

        /// <summary>
        /// Looks up the input and the clear button and connects them to the callbacks.
        /// </summary>
        public InputStringField(TransformContainer c)
        {
            Container = c;
            Img = Container.GetComponent<Image>() ;
            // The input is the ValueField child of the row.
            Inp = Container["ValueField"].GetComponent<TMP_InputField>();
            // Existing listeners are removed first, so OnEndEdit is the only one.
            Inp.onEndEdit.RemoveAllListeners();
            Inp.onEndEdit.AddListener(s =>
            {
                OnEndEdit?.Invoke(s);
            });
            // The clear button raises OnClear.
            ClearBtn = Container["ClearBtn"];
            ClearBtn.SetOnClick((o, e) =>
            {
                OnClear?.Invoke();
            });
        }

        /// <summary>
        /// Fills the event row from the frame.
        /// </summary>
        public void LoadFromFrameEvent(InEditFrameData<string> EventFrame)
        {
            // The ChangedColor border shows a set event.
            Img.color = (EventFrame != null && EventFrame.Changed) ? EditableAnimConsts.ChangedColor : Color.white;
            ClearBtn.SetActive(EventFrame != null && EventFrame.Changed);
            // The event text is shown even when the group is not set, because Events.Value is
            // filled in whenever it is edited.
            Inp.text = (EventFrame != null) ? EventFrame.Value : null;
        }
    }

    //一个Trans域，包含3个重置按钮，包含5个Input用于更改数值。
    private class TransField
    {
        /// <summary>
        /// One inspector row for a transform group: position XY, rotation Z and scale XY, each with
        /// its own clear button.
        /// </summary>
        public TransformContainer Container;
        public TransformContainer PosClear;
        public TransformContainer RotClear;
        public TransformContainer ScaleClear;
        public Image PosImg;
        public Image RotImg;
        public Image ScaleImg;
        /// <summary>
        /// Text inputs for each shown axis, read by the Submit methods.
        /// </summary>
        public InputField PosX;
        public InputField PosY;
        public InputField RotZ;
        public InputField ScaleX;
        public InputField ScaleY;
        /// <summary>
        /// Raised with the new value when a part is edited, or with nothing when it is cleared.
        /// </summary>
        public Action<Vector3> OnChangePos;
        public Action<Quaternion> OnChangeRot;
        public Action<Vector3> OnChangeScale;
        public Action OnClearPos;
        public Action OnClearRot;
        public Action OnClearScale;

        /// <summary>
        /// Looks up the three part fields and registers the dirty-flag listeners.
        /// </summary>
        public TransField(TransformContainer c)
        {
            Container = c;
            // The parts are Position, Rotation and Scale under the DataField child.
            TransformContainer data = Container["DataField"];
            
            TransformContainer posField = data["Position"];
            PosImg = posField.GetComponent<Image>();
            PosX = posField["ValueX"].GetComponent<InputField>();
            PosY = posField["ValueY"].GetComponent<InputField>();
            PosClear = posField["ClearBtn"];

            TransformContainer rotField = data["Rotation"];
            RotImg = rotField.GetComponent<Image>();
            RotZ = rotField["ValueZ"].GetComponent<InputField>();
            RotClear = rotField["ClearBtn"];

            TransformContainer sclField = data["Scale"];
            ScaleImg = sclField.GetComponent<Image>();
            ScaleX = sclField["ValueX"].GetComponent<InputField>();
            ScaleY = sclField["ValueY"].GetComponent<InputField>();
            ScaleClear = sclField["ClearBtn"];

            // The constructor uses RegisterNew, not RegisterOld.
            RegisterNew();
        }

        /// <summary>
        /// Submits on every end of edit, with no dirty check, through OnEditPos, OnEditRot and
        /// OnEditScale.
        /// </summary>
        private void RegisterOld()
        {
            //Register
            PosX.onEndEdit.RemoveAllListeners();
            PosX.onEndEdit.AddListener(s =>
            {
                // Parses both boxes, because ending the edit of one box submits the whole
                // position.
                float x = float.Parse(s);
                float y = float.Parse(PosY.text);
                OnEditPos(x, y);
            });
            PosY.onEndEdit.RemoveAllListeners();
            PosY.onEndEdit.AddListener(s =>
            {
                float x = float.Parse(PosX.text);
                float y = float.Parse(s);
                OnEditPos(x, y);
            });
            PosClear.SetOnClick((o, e) =>
            {
                OnClearPos?.Invoke();
            });
            RotZ.onEndEdit.RemoveAllListeners();
            RotZ.onEndEdit.AddListener(s =>
            {
                float z = float.Parse(s);
                OnEditRot(z);
            });
            RotClear.SetOnClick((o, e) =>
            {
                OnClearRot?.Invoke();
            });
            ScaleX.onEndEdit.RemoveAllListeners();
            ScaleX.onEndEdit.AddListener(s =>
            {
                float x = float.Parse(s);
                float y = float.Parse(ScaleY.text);
                OnEditScale(x, y);
            });
            ScaleY.onEndEdit.RemoveAllListeners();
            ScaleY.onEndEdit.AddListener(s =>
            {
                float x = float.Parse(ScaleX.text);
                float y = float.Parse(s);
                OnEditScale(x, y);
            });
            ScaleClear.SetOnClick((o, e) =>
            {
                OnClearScale?.Invoke();
            });
        }

        /// <summary>
        /// Dirty flags, one per input. They make sure that ending an edit submits only after the
        /// text actually changed, so simply focusing and leaving a field does not set a key.
        /// </summary>
        private bool PosX_, PosY_, RotZ_, ScaleX_, ScaleY_;

        private void RegisterNew()
        {
            // All flags start clear, so no submit happens until some text changes.
            PosY_ = ScaleY_ = ScaleX_ = RotZ_ = PosY_ = PosX_ = false;
            //Register
            PosX.onValueChanged.RemoveAllListeners();
            // Any text change, typed or set in code, marks the box dirty.
            PosX.onValueChanged.AddListener(s =>
            {
                PosX_ = true;
            });

            PosX.onEndEdit.RemoveAllListeners();
            // Submits only when the box is dirty, then clears the flag.
            PosX.onEndEdit.AddListener(s =>
            {
                if(PosX_) SubmitPos();
                PosX_ = false;
            });

            PosY.onValueChanged.RemoveAllListeners();
            PosY.onValueChanged.AddListener(s =>
            {
                PosY_ = true;
            });

            PosY.onEndEdit.RemoveAllListeners();
            PosY.onEndEdit.AddListener(s =>
            {
                if(PosY_) SubmitPos();
                PosY_ = false;
            });

            // The clear buttons invoke their callbacks directly, with no dirty check.
            PosClear.SetOnClick((o, e) =>
            {
                OnClearPos?.Invoke();
            });

            RotZ.onValueChanged.RemoveAllListeners();
            RotZ.onValueChanged.AddListener(s =>
            {
                RotZ_ = true;
            });

            RotZ.onEndEdit.RemoveAllListeners();
            RotZ.onEndEdit.AddListener(s =>
            {
                if(RotZ_) SubmitRot();
                RotZ_ = false;
            });

            RotClear.SetOnClick((o, e) =>
            {
                OnClearRot?.Invoke();
            });

            ScaleX.onValueChanged.RemoveAllListeners();
            ScaleX.onValueChanged.AddListener(s =>
            {
                ScaleX_ = true;
            });

            ScaleX.onEndEdit.RemoveAllListeners();
            ScaleX.onEndEdit.AddListener(s =>
            {
                if(ScaleX_) SubmitScale();
                ScaleX_ = false;
            });

            ScaleY.onValueChanged.RemoveAllListeners();
            ScaleY.onValueChanged.AddListener(s =>
            {
                ScaleY_ = true;
            });

            ScaleY.onEndEdit.RemoveAllListeners();
            ScaleY.onEndEdit.AddListener(s =>
            {
                if(ScaleY_) SubmitScale();
                ScaleY_ = false;
            });

            ScaleClear.SetOnClick((o, e) =>
            {
                OnClearScale?.Invoke();
            });
        }

        /// <summary>
        /// Parts that are not set show the transform's current local values and the normal colour.
        /// Only rotation Z, position XY and scale XY appear in the field.
        /// </summary>
        public void LoadFromTransFrame(InEditTransFrameData frame, Transform trans)
        {
            // Fills each part from the frame when set, and from the live transform otherwise.
            PosImg.color = (frame != null && frame.Position.Changed) ? EditableAnimConsts.ChangedColor : EditableAnimConsts.NormalColor;
            PosClear.SetActive(frame != null && frame.Position.Changed);
            // Only x and y are shown, so z is not visible or editable here.
            Vector3 pos = (frame != null && frame.Position.Changed) ? frame.Position.Value : trans.localPosition;
            PosX.text = pos.x.ToString();
            PosY.text = pos.y.ToString();

            RotImg.color = (frame != null && frame.Rotation.Changed) ? EditableAnimConsts.ChangedColor : EditableAnimConsts.NormalColor;
            RotClear.SetActive(frame != null && frame.Rotation.Changed);
            // The fallback uses the local rotation.
            Quaternion rot = (frame != null && frame.Rotation.Changed) ? frame.Rotation.Value : trans.localRotation;
            Vector3 eularAngle = rot.eulerAngles;
            // eulerAngles gives z in 0..360, so a rotation of -90 degrees shows as 270.
            RotZ.text = eularAngle.z.ToString();

            ScaleImg.color = (frame != null && frame.Scale.Changed) ? EditableAnimConsts.ChangedColor : EditableAnimConsts.NormalColor;
            ScaleClear.SetActive(frame != null && frame.Scale.Changed);
            // Scale shows x and y only, and OnEditScale and SubmitScale fix z at 1.
            Vector3 scale = (frame != null && frame.Scale.Changed) ? frame.Scale.Value : trans.localScale;
            ScaleX.text = scale.x.ToString();
            ScaleY.text = scale.y.ToString();
            // Setting text fires onValueChanged and marks every box dirty, so the flags are
            // cleared after loading. A later focus and unfocus then submits nothing.
            PosX_ = PosY_ = RotZ_ = ScaleX_ = ScaleY_ = false;
        }

        /// <summary>
        /// Used only by RegisterOld; z is fixed at 0.
        /// </summary>
        private void OnEditPos(float x, float y)
        {
            Vector3 localPos = new Vector3(x, y, 0);
            OnChangePos?.Invoke(localPos);
        }

        /// <summary>
        /// Used only by RegisterOld; the angle is in degrees around z.
        /// </summary>
        private void OnEditRot(float z)
        {
            // Euler angles are in degrees.
            Quaternion localRot = Quaternion.Euler(0, 0, z);
            OnChangeRot?.Invoke(localRot);
        }

        /// <summary>
        /// Z is fixed at 1, so scale edits never flatten the depth axis.
        /// </summary>
        private void OnEditScale(float x, float y)
        {
            Vector3 localScale = new Vector3(x, y, 1);
            OnChangeScale?.Invoke(localScale);
        }

        /// <summary>
        /// Both axes are read from the text boxes because either box can trigger the submit.
        /// float.Parse throws on text that is not a number.
        /// </summary>
        private void SubmitPos()
        {
            // Reads both boxes, so a change in either submits the full XY pair with z 0.
            float x = float.Parse(PosX.text);
            float y = float.Parse(PosY.text);
            // Position z is fixed at 0.
            Vector3 localPos = new Vector3(x, y, 0);

            OnChangePos?.Invoke(localPos);
        }

        private void SubmitRot()
        {
            // The typed angle is in degrees, as Quaternion.Euler expects.
            float z = float.Parse(RotZ.text);
            Quaternion localRot = Quaternion.Euler(0, 0, z);

            OnChangeRot?.Invoke(localRot);
        }

        private void SubmitScale()
        {
            // Scale uses both boxes and fixes z at 1, as in OnEditScale.
            float x = float.Parse(ScaleX.text);
            float y = float.Parse(ScaleY.text);
            Vector3 localScale = new Vector3(x, y, 1);

            OnChangeScale?.Invoke(localScale);
        }
    }

    #endregion
}
