/*
 * Lets the user browse the sprites held in EditableAssetsManager's native and runtime collections,
 * filter them by name, pick one and pass it to OnSelect. OnSearch rebuilds SearchResult from the
 * filter text, sorts it by name and hands the count to ImageList. The list then calls
 * InitImageItem for each row; that method binds the row through ItemDict, scales the thumbnail and
 * wires its click to SelectImage. CurSelect holds the chosen sprite and CurSelectItem holds the
 * row showing its highlight. Hide clears OnSelect and the selection, so callers set OnSelect again
 * for each showing.
 */
using System.Collections.Generic;
using System.Linq;
using Custom;
using Custom.Distribution;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PanelImagePicker : PanelBase
{
    /// <summary>
    /// Called with the chosen sprite when OK or confirm is used while a sprite is selected. Hide
    /// sets it to null.
    /// </summary>
    public System.Action<AnimSprite> OnSelect;

    public TMPro.TMP_InputField FilterInput;

    /// <summary>
    /// The chosen sprite. It is compared by reference with each row's sprite to decide which row
    /// shows the highlight.
    /// </summary>
    private AnimSprite CurSelect = null;
    /// <summary>
    /// Indexed by the row index that ImageList passes to InitImageItem, so its count must match the
    /// count last given to the list.
    /// </summary>
    private List<AnimSprite> SearchResult;
    /// <summary>
    /// Keyed by row Transform, so the child lookups run once per Transform and later bindings reuse
    /// the cached references.
    /// </summary>
    private ImageItemPool ItemDict;

    /// <summary>
    /// Child object names looked up through TransformContainer. They must match the names in the
    /// panel's hierarchy.
    /// </summary>
    private static class UIElement
    {
        public const string ListRoot = "ListRoot";
        public const string ListView = "ListView";
        public const string ImportBtn = "ImportBtn";
        public const string ConfigBtn = "ConfigBtn";
        public const string OKBtn = "OKBtn";
        public const string CloseBtn = "CloseBtn";
        public const string FilterInput = "FilterInput";
        public const string ImageItem = "ImageItem";
        public const string OnSelected = "OnSelected";
        public const string NameText = "NameText";
        public const string Image = "Image";
    }

    private class ImageItem
    {
        public TransformContainer Container;
        public TransformContainer OnSelected;
        public TMPro.TextMeshProUGUI NameText;
        public Image Image;
    }

    /// <summary>
    /// Fills a new ImageItem from the key Transform's children and hides its highlight until
    /// InitImageItem decides which row is selected.
    /// </summary>
    private class ImageItemPool : GenericObjectDictPool<Transform, ImageItem>
    {
        protected override ImageItem InstantiateObject()
        {
            return new ImageItem();
        }

        protected override void OnObjectInstantiate(
            Transform key,
            ImageItem obj)
        {
            var container = new TransformContainer(key);
            obj.Container = container;
            obj.OnSelected = container[UIElement.OnSelected];
            obj.OnSelected.SetActive(false);
            obj.NameText = container[UIElement.NameText].GetComponent<TMPro.TextMeshProUGUI>();
            obj.Image = container[UIElement.Image].GetComponent<Image>();
        }
    }

    private ItemList ImageList;
    /// <summary>
    /// The row currently showing the highlight, kept so SelectImage can turn it off. It is reset
    /// whenever rows are rebound from scratch.
    /// </summary>
    private ImageItem CurSelectItem;

    public override void Init(params object[] args)
    {
        TransformContainer importBtn = mContainer[UIElement.ImportBtn];
        importBtn.SetButtonOnClick(OnImportBtn);

        TransformContainer configBtn = mContainer[UIElement.ConfigBtn];
        configBtn.SetButtonOnClick(OnConfigBtn);

        TransformContainer okBtn = mContainer[UIElement.OKBtn];
        okBtn.SetButtonOnClick(OnOKBtnClick);

        TransformContainer closeBtn = mContainer[UIElement.CloseBtn];
        closeBtn.SetButtonOnClick(OnCloseBtnClick);

        TransformContainer list = mContainer[UIElement.ListView];
        ImageList = list.GetComponent<ItemList>();
        // The list reports each row it fills through InitImageItem, passing the row Transform and
        // its index into SearchResult.
        ImageList.Init(InitImageItem);

        TransformContainer imageItemRoot = list[UIElement.ImageItem];
        ItemDict = new ImageItemPool();

        // Every edit of the filter text re-runs the search, so the list follows each keystroke.
        FilterInput.onValueChanged.AddListener((s)=>
        {
            OnSearch();
        });
        
        FilterInput.onEndEdit.AddListener((value)=>
        {
            if (FilterInput.wasCanceled)
            {
                GameTempValue.CanCancel = false;
            }
        });
    }

    public override void Show(params object[] args)
    {
        CurSelectItem = null;
        // The filter is cleared without firing onValueChanged, then a single explicit search shows
        // the unfiltered set.
        FilterInput.SetTextWithoutNotify(string.Empty);
        OnSearch();
    }

    public override void Refresh(params object[] args)
    {
        
    }

    public override void Hide()
    {
        // The row count is emptied before the pooled rows are recycled, and OnSelect is dropped so
        // a later showing cannot report to an earlier caller.
        ImageList.SetDynamicTotalCount(0);
        CurSelectItem = null;
        ItemDict.RecycleAll();
        OnSelect = null;
        CurSelect = null;
    }

    public override void UnInit()
    {
        
    }

    /// <summary>
    /// Preselects a sprite. Re-setting the count rebinds the rows, so the matching row gets its
    /// highlight and is recorded in CurSelectItem. SearchResult must already exist, so Show has to
    /// run first.
    /// </summary>
    public void SetCurSelect(AnimSprite select)
    {
        CurSelect = select;
        CurSelectItem = null;
        ImageList.SetDynamicTotalCount(SearchResult.Count);
    }
    
    private void InitImageItem(Transform trans, int index)
    {
        // Rows requested while the panel is closed are skipped.
        if (!isOpen)
        {
            return;
        }
        var sprite = SearchResult[index];
        ImageItem item = this.ItemDict.Get(trans);
        item.Image.sprite = sprite.Sprite;
        // Sprites larger than 140x113 are shrunk to fit while keeping their aspect ratio. For
        // 280x113, the ratio 2.48 is at least 140/113 (about 1.24), so the width divisor 2 gives
        // 140x56.5. For 100x226, the ratio 0.44 is below it, so the height divisor 2 gives 50x113.
        // Smaller sprites keep their native size.
        if (sprite.Sprite.rect.width > 140f || sprite.Sprite.rect.height > 113f)
        {
            float num = sprite.Sprite.rect.width / sprite.Sprite.rect.height;
            if (num < 140f / 113f)
            {
                float num2 = sprite.Sprite.rect.height / 113f;
                item.Image.rectTransform.sizeDelta = new Vector2(sprite.Sprite.rect.width / num2, 113f);
            }
            else
            {
                float num3 = sprite.Sprite.rect.width / 140f;
                item.Image.rectTransform.sizeDelta = new Vector2(140f, sprite.Sprite.rect.height / num3);
            }
        }
        else
        {
            item.Image.rectTransform.sizeDelta = new Vector2(sprite.Sprite.rect.width, sprite.Sprite.rect.height);
        }

        item.NameText.text = sprite.Name;
        // This is a reference comparison with the chosen sprite, so only the same AnimSprite
        // instance is highlighted.
        item.OnSelected.SetActive(sprite == CurSelect);
        if (sprite == CurSelect)
            CurSelectItem = item;
        // The closure captures this binding's sprite and item, so a click selects whatever the row
        // showed when it was last bound.
        item.Container.SetOnClick(
            (o, e) =>
            {
                this.SelectImage(sprite, item);
            }
        );
    }

    private void OnImportBtn()
    {
        // Imported files go into the mod being edited, so nothing happens when no mod is in edit.
        if (ModManager.CurInEditMod == null)
        {
            Debug.LogWarning("No Mod Is In Editting");
            return;
        }
        List<string> filePaths = new List<string>();

        bool res = WindowsUtil.OpenMultiFilePanel("选择图片", Application.persistentDataPath, "*.png", "图片", ref filePaths);
        if (res)
        {
            // Files are imported only when the dialog returns true with at least one path. Once
            // the imported sprites finish loading, the search runs again so they appear in the
            // list.
            if (filePaths.Count > 0)
            {
                var assetDic = ModManager.ImportAssetsIntoCurEditMod(filePaths, EditableAssetType.Sprite);
                EditableAssetsManager.LoadModFiles(ModManager.CurInEditMod, assetDic, EditableAssetType.Sprite, false, (() =>
                {
                    OnSearch();
                }));
            }
        }
    }
    
    
    private void OnConfigBtn()
    {
        if (ModManager.CurInEditMod != null)
        {
            // The image configuration panel opens only while a mod is being edited, and this
            // picker closes behind it.
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ImageConfig);
            SingletonMonoBehaviour<UIManager>.Instance.Close(this);
        }
    }

    private void OnSearch()
    {
        var keyWord = this.FilterInput.text;

        // Both collections are filtered by a case-sensitive substring match on the name, so an
        // empty filter matches every entry. Entries whose Sprite is missing or destroyed are
        // skipped through Unity's object bool test.
        SearchResult = EditableAssetsManager.NativeSprites.Values
            .Where((sp => sp.Sprite && sp.Name.Contains(keyWord))).ToList();
        SearchResult.AddRange(EditableAssetsManager.RuntimeSprites.Values
            .Where((sp => (bool)sp.Sprite && sp.Name.Contains(keyWord))));
        // Sorting by name with numericComparer makes the order independent of dictionary order.
        // Re-setting the count then makes the list rebind its rows from the new results.
        SearchResult.Sort(CompareSprite);
        this.ImageList.SetDynamicTotalCount(SearchResult.Count);
    }

    private int CompareSprite(
        AnimSprite a,
        AnimSprite b)
    {
        return Util.numericComparer.Compare(a.Name, b.Name);
    }

    private void SelectImage(AnimSprite sp, ImageItem item)
    {
        // The previous highlight is turned off only when that row's Transform is still in the
        // pool. CurSelectItem is then replaced by the clicked row.
        if (CurSelect != null && CurSelectItem != null)
        {
            if (ItemDict.TryGetValue(CurSelectItem.Container.transform,out var curItem))
            {
                curItem.OnSelected.SetActive(false);
            }
        }
        CurSelect = sp;
        CurSelectItem = item;
        item.OnSelected.SetActive(true);
    }

    private void OnOKBtnClick()
    {
        // Without a selection, OK does nothing and the panel stays open.
        if (CurSelect != null)
        {
            OnSelect?.Invoke(CurSelect);
            SingletonMonoBehaviour<UIManager>.Instance.Close(this);
        }
    }

    private void OnCloseBtnClick()
    {
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    /// <summary>
    /// Confirm behaves exactly like the OK button.
    /// </summary>
    public override void OnConfirm()
    {
        OnOKBtnClick();
    }
}
