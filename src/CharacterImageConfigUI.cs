/*
 * Builds the character appearance editor. Init wraps the PreviewPanel in a preview item, creates
 * two element pools from templates under ConfigList, and makes one PartSelector for each
 * selectable part in the standard config. Show loads an image set into the preview, hides
 * selectors whose part has no entries for the set's gender, and points the rest at the preview's
 * current set. The Random and Standard buttons change that shared set in place, then have every
 * selector and the preview re-read it and refresh the charm range text. Init must run before Show,
 * because Show walks PartSelectors.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;


public class CharacterImageConfigUI : MonoBehaviour
{
    public TransformContainer mContainer;

    public UIElementPool SelectorPool;

    public UIElementPool AdjusterPool;


    CharacterImageItem mCharacterImageItem;

    List<PartSelector> PartSelectors;


    public void Init(TransformContainer container)
    {
        this.mContainer = container;

        // The preview item holds CurSet, the one image set that the selectors, both buttons and
        // the charm text all read; the code reaches the set only through this item.
        mCharacterImageItem = CharacterImageItem.Get(this.transform.Find("PreviewPanel"), 1, null);



        mContainer["RandomBtn"].SetButtonOnClick(() =>
        {
            var imageSet = mCharacterImageItem.CurSet;
            imageSet.Random();

            // Random changes the set in place, so each selector and then the preview are told to
            // re-read it; nothing else in this class pushes the change to them.
            foreach (var part in this.PartSelectors)
            {
                part.UpdateByPart();
            }
            mCharacterImageItem.UpdateBySet();

            UpdateCharmText();
        });


        InitListView();


        this.mContainer["StandardBtn"].SetButtonOnClick(() =>
        {
            var imageSet = mCharacterImageItem.CurSet;
            // Resets every part of the current set to zero offset and ratio 1. For example, a part
            // at offset (3,-2) with ratio 1.2 returns to (0,0) and 1. Which part is chosen is left
            // unchanged.
            foreach (var part in imageSet.PartDict)
            {
                part.Value.PosOffset = Vector2.zero;
                part.Value.SizeRatio = 1;
            }

            foreach (var part in this.PartSelectors)
            {
                part.UpdateByPart();
            }
            mCharacterImageItem.UpdateBySet();

            UpdateCharmText();
        });
    }


    public void Show(CharacterImageSet imageSet, int age)
    {
        mCharacterImageItem.SetCharacterImageSet(imageSet, null, age, true);


        foreach (var part in this.PartSelectors)
        {
            // A part with no long names for this gender offers nothing to pick, so its selector is
            // hidden and SetTarget is skipped here.
            if (part.List.SpLongNameLists[imageSet.Gender].Count == 0)
            {
                part.SetActive(false);
            }
            else
            {
                part.SetActive(true);
                part.SetTarget(this.mCharacterImageItem.CurSet);
            }
        }



        // UpdateListView sets the target again on every selector, including the ones just hidden.
        UpdateListView();

        UpdateCharmText();
    }

    public void EnableCharmText(bool enable)
    {
        this.mContainer["Charm"].TextMeshProUGUI.enabled = enable;
    }

    public void Hide()
    {
    }

    void UpdateCharmText()
    {
        var (min, max) = CharacterModel.Instance.GetAppearanceRangeFromImageSet(this.mCharacterImageItem.CurSet);
        this.mContainer["Charm"].TextMeshProUGUI.SetText("魅力范围：{0}~{1}", min, max);
    }

    public void UnInit()
    {
        // Pooled rows are recycled before the preview item that the selectors were built with is
        // disposed.
        this.SelectorPool.RecycleAll();
        this.AdjusterPool.RecycleAll();

        mCharacterImageItem.Dispose();
    }

    void InitListView()
    {
        var configPanel = mContainer["ConfigPanel"];
        var configView = configPanel["ConfigView"];
        var configList = configView["ConfigList"];

        var configTemplate = configList["ConfigItem"];
        var adjustTemplate = configList["AdjustItem"];

        this.SelectorPool = new UIElementPool(configList.transform);
        SelectorPool.SetTemplate(configTemplate.transform);

        this.AdjusterPool = new UIElementPool(configList.transform);
        AdjusterPool.SetTemplate(adjustTemplate.transform);

        PartSelectors = new List<PartSelector>();
        var standardConfig = CharacterImageManager.StandardConfig;

        Action onPartChanged = () => {
            UpdateCharmText();
        };

        // One selector per part config, in the dictionary's enumeration order, skipping
        // Unselectable parts. Every selector shares both pools and the preview, and calls
        // onPartChanged so its edits refresh the charm text.
        foreach (var kvPair in standardConfig.PartConfigDict)
        {
            if (kvPair.Value.Unselectable)
                continue;
            PartSelectors.Add(new PartSelector(kvPair.Value, this.SelectorPool, this.AdjusterPool, mCharacterImageItem, onPartChanged));
        }
    }

    void UpdateListView()
    {
        foreach (var part in this.PartSelectors)
        {
            part.SetTarget(this.mCharacterImageItem.CurSet);
        }
    }
}

public class CharacterImagePartData
{
    public Vector2 RelatedPosCenter;

    public bool HidePart;
}

public class CharacterImagePartConfig : IComparable<CharacterImagePartConfig>
{
    //越大越在下层
    public int Layer;

    public int SortIdx;

    public bool Unselectable;

    public bool ForbidRandom;

    //是否未必选
    public bool Nullable;

    //结构
    public CharacterImagePartType type;

    public List<CharacterImagePartData> PartDatas;

    //选中范围
    public float SizeRatioMin;

    public float SizeRatioMax;

    public float PosRatioXMin;
    public float PosRatioXMax;

    public float PosRatioYMin;
    public float PosRatioYMax;

    /// <summary>
    /// Sort order depends only on SortIdx; Layer plays no part in it.
    /// </summary>
    public int CompareTo(CharacterImagePartConfig other)
    {
        return this.SortIdx.CompareTo(other.SortIdx);
    }
}

public class CharacterHairData
{
    public string Fhair;
    public string Mhair;
    public string Bhair;
}
