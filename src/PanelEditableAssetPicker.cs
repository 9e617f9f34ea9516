/*
 * Shows a picker panel that lists editable assets of one type, such as sprites, audio, animations
 * or effects, filters them by text, and returns the chosen one through a callback. Show reads the
 * type, the current selection and the callback from its args. It then picks a native and a mod
 * source and rebuilds SearchResult through UpdateList. The list then calls InitItem for each
 * visible row index into SearchResult. Rows are reused, so each row's click handler is bound once
 * and finds its current asset in UIDataMap by the row's instance ID. Show, InitItem and Hide
 * depend on the list and map that Init sets up.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using Custom;
using Custom.Distribution;

public class PanelEditableAssetPicker : PanelBase
{
    /// <summary>
    /// Child element names used as keys into mContainer.
    /// </summary>
    private static class UIElement
    {
        public const string BGPanel = "BGPanel";
        public const string ListRoot = "ListRoot";
        public const string ImportBtn = "ImportBtn";
        public const string AssetItemList = "AssetItemList";
        public const string OKBtn = "OKBtn";
        public const string CloseBtn = "CloseBtn";
        public const string ImageItem = "ImageItem";
        public const string OnSelected = "OnSelected";
        public const string SrcText = "SrcText";
        public const string NameText = "NameText";
    }
    [SerializeField]
    private RawImage m_PreviewImage;
    public TextMeshProUGUI TitleText;
    
    public TMP_InputField FilterInput;
    /// <summary>
    /// Null when nothing is chosen. It is compared with == against row data, and on an interface
    /// type that is reference equality.
    /// </summary>
    private IEditableAsset CurSelect = null;
    private Action<IEditableAsset> OnSelect;
    /// <summary>
    /// Maps a row transform's instance ID to the asset that row shows now, so one click handler per
    /// reused row stays correct. The dictionary is taken from a pool in Init and returned in
    /// UnInit.
    /// </summary>
    private Dictionary<int, IEditableAsset> UIDataMap;
    private ItemList mAssetItemList;
    /// <summary>
    /// Filtered rows: native matches first, then mod matches. A row index into the list is an index
    /// into this list.
    /// </summary>
    List<IEditableAsset> SearchResult = new List<IEditableAsset>();
    private IEnumerable<IEditableAsset> NativeAssetSrc;
    private IEnumerable<IEditableAsset> ModAssetSrc;
    private EditableAssetType assetType;

    public override void Init(params object[] args)
    {
        mContainer[UIElement.OKBtn].SetButtonOnClick(OnOKBtn);
        mContainer[UIElement.CloseBtn].SetButtonOnClick(OnCancel);

        FilterInput.onEndEdit.AddListener((string value) =>
        {
            if (FilterInput.wasCanceled)
            {
                GameTempValue.CanCancel = false;
            }
        });

        // Every edit of the filter rebuilds the rows and resets the scroll position.
        FilterInput.onValueChanged.AddListener(s => { UpdateList(true); });
        mContainer[UIElement.ImportBtn].SetButtonOnClick(OnImportBtn);


        mAssetItemList = mContainer[UIElement.AssetItemList].ItemList;
        mAssetItemList.Init(InitItem);
        UIDataMap = DictionaryPool<int, IEditableAsset>.Get();
    }

    public override void Show(params object[] args)
    {
        // Expects args as [0] asset type, [1] current asset or null, [2] selection callback, and
        // an optional [3] mod-edit flag. With fewer than three args this throws. A wrong type at
        // [1] gives a null selection through as.
        assetType = (EditableAssetType)args[0];
        CurSelect = args[1] as IEditableAsset;
        OnSelect = (Action<IEditableAsset>)args[2];
        bool editedMod = false;
        if (args.Length > 3)
        {
            editedMod = (bool)args[3];
        }
        // Importing is only possible while editing a mod.
        mContainer[UIElement.ImportBtn].Button.interactable = editedMod;

        // In mod-edit mode, sprites and audio show only the mod source. Anim and NativeFX always
        // use native sources, and FX uses only the mod source. A type with no case keeps the
        // sources from the previous Show.
        switch (assetType)
        {
            
            case EditableAssetType.Sprite:
                TitleText.text = "选择图片";
                if( !editedMod )
                     SetDataSrc(EditableAssetsManager.NativeSprites.Values, EditableAssetsManager.RuntimeSprites.Values);
                 else 
                    SetDataSrc(null, EditableAssetsManager.RuntimeSprites.Values);
                break;
            case EditableAssetType.Audio:
                TitleText.text = "选择音频";
                if( !editedMod )
                    SetDataSrc(EditableAssetsManager.LongNameAudios.Values, null);
                else
                    SetDataSrc(null, EditableAssetsManager.EditLongNameAudios.Values);
                break;
            case EditableAssetType.Anim:
                TitleText.text = "选择动画";
                SetDataSrc(EditableAssetsManager.LongNameAnims.Values, null);
                break;
            case EditableAssetType.FX:
                TitleText.text = "选择特效";
                SetDataSrc(null, EditableAssetsManager.EditLongNameFX.Values);
                break;
            case EditableAssetType.NativeFX:
                TitleText.text = "选择特效";
                SetDataSrc(EditableAssetsManager.NativeFX.Values, null);
                break;
            
        }
        // The preview area is visible only for effect types, but the preview reference is taken
        // for every type and released in Hide.
        mContainer["PreviewRoot"].Active = assetType == EditableAssetType.FX || assetType == EditableAssetType.NativeFX;
        BattleManager.Instance.FxPreviewRoot.AddReference(PanelID,m_PreviewImage);

        // The filter is cleared without firing onValueChanged, so the list is rebuilt exactly
        // once, on the next line.
        FilterInput.SetTextWithoutNotify(string.Empty);
        UpdateList(true);
        int index = 0;
        if (CurSelect != null)
        {
            // IndexOf gives -1 if the current selection is not in the rebuilt list.
            index = SearchResult.IndexOf(CurSelect);
            if (assetType == EditableAssetType.FX || assetType == EditableAssetType.NativeFX)
            {
                BattleManager.Instance.FxPreviewRoot.Play(CurSelect.LongName,assetType == EditableAssetType.NativeFX);
            }
        }
        else
        {
            BattleManager.Instance.FxPreviewRoot.Clear();
        }

        // The scroll is deferred to the end of the frame, after the list has been given its new
        // count.
        StartCoroutine(ScrollList(index));
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        OnSelect = null;
        CurSelect = null;
        // Emptying the list here and clearing the callback mean a later OK cannot report a stale
        // choice.
        mAssetItemList.SetDynamicTotalCount(0, false);
        BattleManager.Instance.FxPreviewRoot.Dereference(PanelID, m_PreviewImage);
        AudioManager.Instance.StopUniqueAudio();
    }

    public override void UnInit()
    {
        DictionaryPool<int, IEditableAsset>.Recycle(UIDataMap);
    }

    public void SetDataSrc(IEnumerable<IEditableAsset> native, IEnumerable<IEditableAsset> mod)
    {
        NativeAssetSrc = native;
        ModAssetSrc = mod;
    }

    private void InitItem(Transform trans, int index)
    {
        // Row setup is ignored while the panel is closed.
        if (!isOpen) return;
        var data = SearchResult[index];

        TransformContainer container = mContainer[trans];
        var instanceId = container.transform.GetInstanceID();

        container[UIElement.SrcText].TextMeshProUGUI.text = data._Native ? "系统" : "模组";
        container["Name"].TextMeshProUGUI.text = data.LongName;
        container["Selected"].Active = data == CurSelect;
        // The handler is attached only the first time a row transform is seen. Later calls only
        // update the map entry, so reused rows do not stack handlers.
        if (!UIDataMap.ContainsKey(instanceId))
        {
            container.SetButtonOnClick(() =>
            {
                // The asset is read at click time, so the handler uses whatever the row shows now.
                if (UIDataMap.TryGetValue(instanceId, out var asset))
                {
                    CurSelect = asset;
                    // All held rows lose their checkmark, then this row gets one. Rows set up
                    // later get their state from the CurSelect comparison in InitItem.
                    HideListCheckmark();
                    container["Selected"].Active = true;
                    if (assetType == EditableAssetType.FX || assetType == EditableAssetType.NativeFX)
                    {
                        BattleManager.Instance.FxPreviewRoot.Play(CurSelect.LongName,assetType == EditableAssetType.NativeFX);
                    }
                    else if (assetType == EditableAssetType.Audio)
                    {
                        // Clicking an audio row previews that sound. Hide stops it.
                        AnimAudio audio = EditableAssetsManager.GetAudio(CurSelect.LongName);
                        AudioManager.Instance.PlayUniqueAudio(audio.Audio);
                    }

                }
            });
        }
        UIDataMap[instanceId] = data;
    }

    void UpdateList(bool resetPos)
    { 
        // Matching is a case-insensitive substring test under the current culture, and an empty
        // filter matches everything. For example, "fire" matches "FX_Fireball".
        var keyWord = FilterInput.text;
        SearchResult.Clear();
        if (NativeAssetSrc != null)
        {
            // ToList replaces SearchResult with a new list. When the native source is null, the
            // cleared list is kept and only mod matches are appended.
            SearchResult = NativeAssetSrc.Where(a => a.LongName.IndexOf(keyWord, StringComparison.CurrentCultureIgnoreCase) >= 0).ToList();    
        }
        if (ModAssetSrc != null)
        {
            SearchResult.AddRange(ModAssetSrc.Where(a => a.LongName.IndexOf(keyWord, StringComparison.CurrentCultureIgnoreCase) >= 0));
        }
        // resetPos false, used after an import, keeps the scroll position.
        mAssetItemList.SetDynamicTotalCount(SearchResult.Count,resetPos);
    }

    void HideListCheckmark()
    {
        for (int i = 0; i < mAssetItemList.Count; i++)
        {
            TransformContainer container = mContainer[mAssetItemList.GetItemInList(i)];
            container["Selected"].Active = false;
        }
    }

    IEnumerator ScrollList(int index)
    {
        yield return new WaitForEndOfFrame();
        mAssetItemList.LookatByIdx(index);
    }

    private void OnOKBtn()
    {
        // The callback gets null if nothing was selected.
        OnSelect?.Invoke(CurSelect);
        UIManager.Instance.Close(this);
    }

    public override void OnConfirm()
    {
        OnOKBtn();
    }
    

    void OnImportBtn()
    {
        // Only audio and sprites can be imported, and only into the mod being edited.
        if( ModManager.CurInEditMod == null ) return;
        switch (assetType)
        {
            case EditableAssetType.Audio:
                var resultPath = new List<string>();
                // The picked .wav files are copied into the mod, then loaded. When loading
                // finishes, the list is refreshed without moving the scroll.
                if (WindowsUtil.OpenMultiFilePanel("Select Audio",
                        Application.persistentDataPath, "*.wav", "音乐文件", ref resultPath))
                {
                    if (resultPath.Count > 0)
                    {
                        var filePaths = ModManager.ImportAssetsIntoCurEditMod(resultPath, EditableAssetType.Audio);
                        EditableAssetsManager.LoadModFiles(ModManager.CurInEditMod, filePaths, EditableAssetType.Audio,
                            true, () => { UpdateList(false); });
                    }
                }
                break;
            case EditableAssetType.Sprite:
                var picPath = new List<string>();
                // Same flow for .png images as sprites.
                if (WindowsUtil.OpenMultiFilePanel("Select Pic",
                        Application.persistentDataPath, "*.png", "图片", ref picPath))
                {
                    if (picPath.Count > 0)
                    {
                        var filePaths = ModManager.ImportAssetsIntoCurEditMod(picPath, EditableAssetType.Sprite);
                        EditableAssetsManager.LoadModFiles(ModManager.CurInEditMod, filePaths, EditableAssetType.Sprite,
                            false, () => { UpdateList(false); });
                    }
                }
                break;
        }
    }


    

    
}
