/*
 * Lets the player change a character's look in one of two ways: edit the standard image set
 * through ConfigUI, or pick a custom imported picture from a paged grid of six per page. Show
 * reads the original set, a result callback and an age from its args, takes pooled lists, builds
 * the starting edit set, loads page one and picks an initial custom texture. FetchImages and the
 * page buttons set CurrentPage and MaxPage, and ShowImageList then destroys and reloads that
 * page's textures. After a Yes prompt, OnConfirm passes either the edited set or a new set naming
 * the chosen custom image to the callback. Hide destroys textures and returns the pooled lists, so
 * the lists are valid only between Show and Hide.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using Custom;

public class PanelPlasticSurgery : PanelBase
{
    public CharacterImageConfigUI ConfigUI;
    public ItemList ImageList;
    public CustomToggle NormalToggle;
    public CustomToggle CustomToggle;
    public RawImage CustomPreview;
    public TMP_InputField PageInput;

    /// <summary>
    /// FileList holds every custom sprite path. TextureList holds only the current page's loaded
    /// textures, in the same order as the ImageList items created for them.
    /// </summary>
    private List<string> FileList;
    private List<Texture2D> TextureList;
    private CharacterImageSet OriginSet;
    private CharacterImageSet EditingSet;
    private System.Action<CharacterImageSet> mCallback;
    private int CurrentPage = 0;
    private int MaxPage = 0;
    /// <summary>
    /// SelectedTex is its own copy made in SetSelectedTex, so it stays valid after page textures
    /// are destroyed; CustomPreview displays it.
    /// </summary>
    private Texture2D SelectedTex;
    /// <summary>
    /// Set when the placeholder picture was chosen because no custom image existed; OnConfirm then
    /// stores the gender's shadow image instead of a file name.
    /// </summary>
    private bool IsEmptyTex;
    private int Age;

    public override void Init(params object[] args)
    {
        ConfigUI.Init(mContainer[ConfigUI.transform]);
        mContainer["OKBtn"].SetButtonOnClick(() => OnConfirm());
        mContainer["CloseBtn"].SetButtonOnClick(() => OnCancel());
        mContainer["ResetBtn"].SetButtonOnClick(() => OnResetBtn());
        mContainer["ReloadBtn"].SetButtonOnClick(() => FetchImages());
        mContainer["LastPageBtn"].SetButtonOnClick(() => PreviousPage());
        mContainer["NextPageBtn"].SetButtonOnClick(() => NextPage());
        ImageList.Init();
        // Each toggle only shows or hides its own root, so the pair must be kept in opposite
        // states by the caller, as Show does.
        NormalToggle.onValueChanged.AddListener((bool isOn) => 
        {
            mContainer["NormalRoot"].Active = isOn;
        });
        CustomToggle.onValueChanged.AddListener((bool isOn) =>
        {
            mContainer["CustomRoot"].Active = isOn;
        });
        PageInput.onEndEdit.AddListener(OnPageInputEndEdit);
    }

    public override void Show(params object[] args)
    {
        FileList = ListPool<string>.Get();
        TextureList = ListPool<Texture2D>.Get();
        // Expected args: 0 the original CharacterImageSet, 1 the result callback, 2 the age as a
        // boxed int; the cast on arg 2 throws if it is missing or of another type.
        OriginSet = args[0] as CharacterImageSet;
        mCallback = args[1] as System.Action<CharacterImageSet>;
        Age = (int)args[2];
        // OnResetBtn reads OriginSet and Age, so both must be assigned first.
        OnResetBtn();
        ConfigUI.EnableCharmText(false);
        // FetchImages must run before InitCustomTex, so TextureList already holds page one when
        // the default custom image is chosen.
        FetchImages();
        InitCustomTex();
        // Setting the toggles without notify and then invoking the listeners directly makes the
        // roots' active states match even when a toggle was already in that state.
        NormalToggle.SetIsOnWithoutNotify(true);
        CustomToggle.SetIsOnWithoutNotify(false);
        NormalToggle.onValueChanged.Invoke(true);
        CustomToggle.onValueChanged.Invoke(false);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        ConfigUI.Hide();
        mCallback = null;
        OriginSet = null;
        EditingSet = null;
        // CustomPreview.texture is the SelectedTex copy, so this frees the current selection.
        if (CustomPreview.texture)
        {
            Destroy(CustomPreview.texture);
        }
        foreach(var tex in TextureList)
        {
            Destroy(tex);
        }
        ListPool<Texture2D>.Recycle(TextureList);
        ListPool<string>.Recycle(FileList);
    }

    public override void UnInit()
    {
        ConfigUI.UnInit();
    }

    public override void OnConfirm()
    {
        // Runs once the prompt is answered; on No nothing happens and the panel stays open.
        System.Action<bool> callback = (bool confirm) =>
        {
            if (confirm)
            {
                // Normal mode returns EditingSet as changed by ConfigUI; custom mode builds a
                // fresh set carrying only gender, the imported flag and CustomSP.
                if (NormalToggle.isOn)
                {
                    mCallback?.Invoke(EditingSet);
                }
                else
                {
                    var config = new CharacterImageSet()
                    {
                        Gender = OriginSet.Gender,
                        PlayerImported = !IsEmptyTex
                    };
                    if (IsEmptyTex)
                    {
                        config.CustomSP = CharacterImageManager.GetShadowImage(config.Gender);
                    }
                    else
                    {
                        // The name was copied from the source texture in SetSelectedTex, so it
                        // identifies the picked custom image.
                        config.CustomSP = SelectedTex.name;
                    }
                    mCallback?.Invoke(config);
                }
                UIManager.Instance.Close(this);
            }
        };
        UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
        {
            Buttons = PromptButton.Yes | PromptButton.No,
            Content = LocalizationManager.Instance.GetText("1407"),
            Callback = callback
        });
    }

    public override void OnCancel()
    {
        System.Action<bool> callback = (bool confirm) =>
        {
            if (confirm)
            {
                UIManager.Instance.Close(this);
            }
        };
        UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
        {
            Buttons = PromptButton.Yes | PromptButton.No,
            Content = LocalizationManager.Instance.GetText("1408"),
            Callback = callback
        });
    }

    private void OnResetBtn()
    {
        // An original that is a shadow or points at a custom image is replaced by a random set of
        // the same gender; only a plain standard set is kept as the starting point.
        if (OriginSet.IsShadow || OriginSet.CustomSP != null)
        {
            EditingSet = CharacterImageSet.GetRandom(OriginSet.Gender);
        }
        else
        {
            EditingSet = OriginSet.CloneObject();
        }
        ConfigUI.Show(EditingSet, Age);
    }

    private void InitCustomTex()
    {
        var custom = false;
        // A previously imported image is preselected when its sprite can still be resolved;
        // otherwise the first image on page one is used, or the placeholder if there is none.
        if (OriginSet.PlayerImported)
        {
            var sprite = CharacterModel.Instance.GetCustomChrSprite(OriginSet.CustomSP);
            if (sprite != null)
            {
                custom = true;
                SetSelectedTex(sprite.texture, false);
            }
        }
        if (!custom)
        {
            // 默认选择第一个自定义图片
            if (TextureList.Count > 0)
            {
                SetSelectedTex(TextureList[0], false);
            }
            else
            {
                SetSelectedTex(Util.GetSprite("emptypng.png").texture, true);
            }
        }
        ShowCustomPreview();
    }

    private void FetchImages()
    {
        FileList.Clear();
        CharacterModel.Instance.GetCustomSpritePaths(FileList);
        CurrentPage = 1;
        // Six images per page: 13 paths give ceil(13/6)=3 pages. Zero paths give 0, raised to 1,
        // so the clamp range 1..MaxPage in OnPageInputEndEdit is never empty.
        MaxPage = Mathf.CeilToInt(FileList.Count / 6f);
        if (MaxPage == 0)
        {
            MaxPage = 1;
        }
        PageInput.SetTextWithoutNotify("1");
        mContainer["MaxPage"].TextMeshProUGUI.SetText("{0}", MaxPage);
        ShowImageList();
    }

    private void NextPage()
    {
        if (CurrentPage < MaxPage)
        {
            CurrentPage++;
            PageInput.SetTextWithoutNotify(CurrentPage.ToString());
            ShowImageList();
        }
    }

    private void PreviousPage()
    {
        if (CurrentPage > 1)
        {
            CurrentPage--;
            PageInput.SetTextWithoutNotify(CurrentPage.ToString());
            ShowImageList();
        }
    }

    private void OnPageInputEndEdit(string value)
    {
        // TryParse leaves page at 0 on non-numeric input, so the clamp turns it into 1; "9" with
        // MaxPage 3 becomes 3, and the field is rewritten with the clamped value.
        int.TryParse(value, out var page);
        page = Mathf.Clamp(page, 1, MaxPage);
        PageInput.SetTextWithoutNotify(page.ToString());
        if (page != CurrentPage)
        {
            CurrentPage = page;
            ShowImageList();
        }
    }

    private void ShowImageList()
    {
        // Every page load creates new textures, so the previous page's textures are destroyed
        // before loading.
        ImageList.Clear();
        foreach (var tex in TextureList)
        {
            Destroy(tex);
        }
        TextureList.Clear();
        // Page 2 covers indices 6 to 11; the loop stops at the end of FileList, so the last page
        // may hold fewer.
        var start = (CurrentPage - 1) * 6;
        var end = start + 5;
        using (ListPool<string>.Block(out var files))
        {
            for (int i = start; i <= end; i++)
            {
                if (FileList.Count > i)
                {
                    files.Add(FileList[i]);
                }
                else
                {
                    break;
                }
            }

            // Loaded textures go into TextureList; the temporary path list is returned when the
            // using block ends.
            CharacterModel.Instance.LoadCustomSprites(files, TextureList);
        }
        foreach (var tex in TextureList)
        {
            var container = mContainer[ImageList.InstantiateItem()];
            // Matched by name because SelectedTex is a copy and never the same object as a page
            // texture.
            container["OnSelected"].Active = SelectedTex ? tex.name == SelectedTex.name : false;
            // 限制最大尺寸,防止图片大小超出边框
            if (tex.width > 160 || tex.height > 160)
            {
                if (tex.width > tex.height)
                {
                    var multiple = tex.width / 160f;
                    container["Image"].rectTransform.sizeDelta = new Vector2(160f, tex.height / multiple);
                }
                else
                {
                    var multiple = tex.height / 160f;
                    container["Image"].rectTransform.sizeDelta = new Vector2(tex.width / multiple, 160f);
                }
            }
            else
            {
                container["Image"].rectTransform.sizeDelta = new Vector2(tex.width, tex.height);
            }
            container["Image"].RawImage.texture = tex;
            // The lambda captures this page's texture; a click copies it as the selection and
            // refreshes the preview.
            container.SetButtonOnClick(() =>
            {
                SetSelectedTex(tex, false);
                ShowCustomPreview();
            });
        }
    }

    private void SetSelectedTex(Texture2D source, bool isEmptyTex)
    {
        IsEmptyTex = isEmptyTex;
        // Copies the source into a new texture of the same size and format without mipmaps, so the
        // selection survives when page textures are destroyed on paging.
        SelectedTex = new Texture2D(source.width, source.height, source.format, false);
        SelectedTex.LoadRawTextureData(source.GetRawTextureData<Color32>());
        SelectedTex.name = source.name;
        SelectedTex.Apply();
        // Item i of ImageList was created for TextureList[i], so highlights are refreshed by name
        // on the current page.
        for (int i = 0; i < ImageList.Count; i++)
        {
            var container = mContainer[ImageList.GetItem(i)];
            container["OnSelected"].Active = TextureList[i].name == SelectedTex.name;
        }
    }

    private void ShowCustomPreview()
    {
        // Frees the previous selection copy before the new one is shown.
        if (CustomPreview.texture)
        {
            Destroy(CustomPreview.texture);
        }
        CustomPreview.texture = SelectedTex;
        // The preview uses the texture's pixel size, without the 160 cap applied to grid items.
        CustomPreview.rectTransform.sizeDelta = new Vector2(SelectedTex.width, SelectedTex.height);
    }
}
