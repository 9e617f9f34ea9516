/*
 * Builds character portraits out of stacked UI Images, one per part type, all placed by the shared
 * configuration in CharacterImageManager.StandardConfig. LoadConfig parses that configuration from
 * JSON, and InitConfig completes it so every part type from ForeHair up to Count has an entry. In
 * play mode InitConfig then builds the static item pool. CharacterImageItem hands out pooled
 * portraits keyed by transform instance ID and redraws their parts from a CharacterImageSet,
 * swapping in old-age sprites by age. PartSelector ties browse buttons and sliders for one part to
 * a target set, so each edit shows at once on a CharacterImageItem.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using Custom;
using LitJson;
using DG.Tweening;

/// <summary>
/// Serialized shape of the portrait configuration; both ISerializationCallbackReceiver hooks are
/// empty, so nothing is adjusted around Unity serialization.
/// </summary>
public class CharacterImageConfig : ISerializationCallbackReceiver
{
    public string EmptyPng;
    public CharacterImageSet QuestMessageSet;
    public Dictionary<int, string> ShadowImageMap;
    public Dictionary<int, CharacterImageSet> ShadowSetMap;
    /// <summary>
    /// Per-part layer, slider ranges and per-gender centre data; SetPartTrans indexes PartDatas by
    /// CurSet.Gender, and SaveConfig writes slot 3, so each list needs enough entries for both
    /// uses.
    /// </summary>
    public Dictionary<CharacterImagePartType, CharacterImagePartConfig> PartConfigDict;
    public Dictionary<string, CharacterHairData> HairDataMap;

    /// <summary>
    /// Replaces the shared StandardConfig with what the "CIC" game text parses to, then completes
    /// it in InitConfig; if StandardConfig ends up null, InitConfig builds a default instead.
    /// </summary>
    public static void LoadConfig()
    {
        string content = FileUtil.ReadGameText("CIC");
        CharacterImageManager.StandardConfig = LitJson.JsonMapper.ToObject<CharacterImageConfig>(content);
        InitConfig();
    }

    private static void InitConfig()
    {
        if (CharacterImageManager.StandardConfig != null)
        {
            foreach (var kv in CharacterImageManager.StandardConfig.PartConfigDict)
            {
                // A loaded part with fewer than five PartDatas is padded with zero-centred
                // entries; for example, two entries become five by adding indexes 2 to 4. Lists
                // already at five or more are left as they are.
                if (kv.Value.PartDatas.Count < 5)
                {
                    for (int i = kv.Value.PartDatas.Count; i < 5; i++)
                    {
                        kv.Value.PartDatas.Add(new CharacterImagePartData() { RelatedPosCenter = Vector2.zero });
                    }
                }
            }
        }
        else
        {
            // With no configuration, every part type gets Layer 0, size bounds of 1 and 1, and
            // position bounds of 0 and 0. Because each min equals its max, PartSelector creates no
            // sliders for any part.
            CharacterImageManager.StandardConfig = new CharacterImageConfig();
            CharacterImageManager.StandardConfig.PartConfigDict = new Dictionary<CharacterImagePartType, CharacterImagePartConfig>();
            for (CharacterImagePartType partType = CharacterImagePartType.ForeHair; partType < CharacterImagePartType.Count; partType++)
            {
                CharacterImagePartConfig partConfig = new CharacterImagePartConfig()
                {
                    type = partType,
                    Layer = 0,
                    PartDatas = new List<CharacterImagePartData>(),
                    SizeRatioMax = 1,
                    SizeRatioMin = 1,
                    PosRatioXMax = 0,
                    PosRatioXMin = 0,
                    PosRatioYMax = 0,
                    PosRatioYMin = 0,
                };
                for (int i = 0; i < 5; i++)
                {
                    partConfig.PartDatas.Add(new CharacterImagePartData() { RelatedPosCenter = Vector2.zero });
                }
                CharacterImageManager.StandardConfig.PartConfigDict[partType] = partConfig;
            }
        }

        //修正PartConfigDict
        for (CharacterImagePartType partType = CharacterImagePartType.ForeHair; partType < CharacterImagePartType.Count; partType++)
        {
            CharacterImagePartConfig partConfig;
            // Adds part types missing from a loaded dictionary; after the default branch all types
            // already exist, so this loop adds nothing there.
            if (!CharacterImageManager.StandardConfig.PartConfigDict.TryGetValue(partType, out partConfig))
            {
                partConfig = new CharacterImagePartConfig()
                {
                    type = partType,
                    Layer = 0,
                    PartDatas = new List<CharacterImagePartData>(),
                    SizeRatioMax = 1,
                    SizeRatioMin = 1,
                    PosRatioXMax = 0,
                    PosRatioXMin = 0,
                    PosRatioYMax = 0,
                    PosRatioYMin = 0,
                };
                // Part types missing from a loaded file get five PartDatas, matching the padding
                // applied to loaded parts.
                for (int i = 0; i < 5; i++)
                {
                    partConfig.PartDatas.Add(new CharacterImagePartData() { RelatedPosCenter = Vector2.zero });
                }
                CharacterImageManager.StandardConfig.PartConfigDict[partType] = partConfig;
            }
        }
        // The pool instantiates a prefab and UI objects, so it is built only in play mode;
        // CharacterImageItem.Get relies on the static state InitPool creates.
        if (Application.isPlaying)
        {
            CharacterImageItem.InitPool();
        }
    }

    /// <summary>
    /// Rebuilds PartConfigDict in the order CharacterImagePartConfig's own comparison gives,
    /// because Sort is called with no comparer, so the JSON keys come out in that order. This needs
    /// every part to have at least four PartDatas, which InitConfig's padding to five provides.
    /// </summary>
    public void SaveConfig()
    {
        List<CharacterImagePartConfig> partConfigs = new List<CharacterImagePartConfig>();
        foreach (var kv in PartConfigDict)
        {
            partConfigs.Add(kv.Value);
        }
        partConfigs.Sort();
        PartConfigDict.Clear();
        foreach (var item in partConfigs)
        {
            PartConfigDict[item.type] = item;
            // Slot 3 of every part is set to slot 0 before writing, so the saved slot 3 always
            // matches slot 0.
            item.PartDatas[3] = item.PartDatas[0];
        }
        // Writes this configuration under the "CIC" name in GameDataDir.
        JsonMapper.ToJson(FileUtil.GameDataDir + "CIC", this, false, true, null);
    }

    public void OnAfterDeserialize()
    {
    }

    public void OnBeforeSerialize()
    {
    }
}

/// <summary>
/// Wraps one pooled portrait RectTransform; PartDict maps each part type, as an int, to the child
/// Image that draws it.
/// </summary>
public class CharacterImageItem
{
    /// <summary>
    /// Age thresholds for old-age sprites: from 60 every part tries its old-age variant, and from
    /// 50 to 59 only Face does. At Age 55, Face switches while ForeHair keeps its normal sprite.
    /// </summary>
    private static int HairOldAge = 60;
    private static int FaceOldAge = 50;
    public string ClothInfoID = null;
    public int Age = 0;
    public CharacterImageSet CurSet = null;
    public DG.Tweening.Sequence mSequence;
    RectTransform ItemRectTransform;
    float ImageScale;
    Dictionary<int, Image> PartDict;
    /// <summary>
    /// Static pool state shared by all items; the order of SortedPartConfigList is the order Get
    /// uses to pair SpriteRoot children with part types.
    /// </summary>
    private static List<CharacterImagePartConfig> SortedPartConfigList;
    private static ItemList ImageItemList;
    private static Dictionary<int, CharacterImageItem> ImageItemMap;

    /// <summary>
    /// Instantiates the pool prefab off-screen at x = -10000 and initialises its ItemList. It then
    /// clones the template's "SpriteRoot/Part" under SpriteRoot once per part config, sorted by
    /// ascending Layer. Later siblings draw on top in Unity UI, so higher layers cover lower ones.
    /// The source Part is destroyed afterwards. Each clone is named after its part type.
    /// </summary>
    public static void InitPool()
    {
        SortedPartConfigList = new List<CharacterImagePartConfig>();
        ImageItemMap = new Dictionary<int, CharacterImageItem>();
        var go = Singleton<ResourcesManager>.Instance.GetInstance("CharacterImageItemPool.prefab", string.Empty) as GameObject;
        go.transform.position = new Vector3(-10000, 0, 0);
        ImageItemList = go.GetComponent<ItemList>();
        ImageItemList.Init(null);
        var SpriteRoot = ImageItemList.m_template.Find("SpriteRoot");
        var AnimationRoot = ImageItemList.m_template.Find("SpriteRoot/Part");
        foreach (var kv in CharacterImageManager.StandardConfig.PartConfigDict)
        {
            SortedPartConfigList.Add(kv.Value);
        }
        SortedPartConfigList.Sort((item1, item2) => item1.Layer.CompareTo(item2.Layer));
        foreach (var partConfig in SortedPartConfigList)
        {
            Transform trans = UnityEngine.Object.Instantiate<Transform>(AnimationRoot);
            trans.SetParent(SpriteRoot);
            trans.localPosition = Vector3.zero;
            Image image = trans.GetComponent<Image>();
            image.transform.name = string.Format("{0}", partConfig.type);
        }
        UnityEngine.Object.Destroy(AnimationRoot.gameObject);
    }

    public static CharacterImageItem Get(Transform parent, float scale, Action onClickCallback = null)
    {
        // Wrappers are created once per transform instance ID and kept in ImageItemMap even after
        // Dispose. When the pool hands back the same transform, the same wrapper and Image lookup
        // are reused instead of being rebuilt.
        var itemTrans = ImageItemList.InstantiateItem(-1, true) as RectTransform;
        int instanceID = itemTrans.GetInstanceID();
        CharacterImageItem imageItem;
        if (!ImageItemMap.TryGetValue(instanceID, out imageItem))
        {
            imageItem = new CharacterImageItem()
            {
                PartDict = new Dictionary<int, Image>(),
                ItemRectTransform = itemTrans,
            };
            Transform SpriteRoot = itemTrans.Find("SpriteRoot");
            // Child i of SpriteRoot is taken to be the Image for SortedPartConfigList[i], which
            // depends on InitPool having created the clones in that order.
            for (int i = 0; i < SortedPartConfigList.Count; i++)
            {
                Transform partTrans = SpriteRoot.GetChild(i);
                Image partImage = partTrans.GetComponent<Image>();
                imageItem.PartDict[(int)SortedPartConfigList[i].type] = partImage;
            }
            ImageItemMap[instanceID] = imageItem;
        }
        imageItem.ImageScale = scale;
        // The portrait is a 512-unit square scaled by scale; scale 0.5 gives 256 by 256.
        // ImageScale also scales sprite sizes and offsets in SetPartTrans, so parts keep their
        // proportions at any scale.
        float targetSize = 512f * scale;
        itemTrans.sizeDelta = new Vector2(targetSize, targetSize);
        itemTrans.SetParent(parent, false);
        itemTrans.anchoredPosition = Vector2.zero;
        // Moving to first sibling places the portrait behind the parent's other children.
        itemTrans.SetAsFirstSibling();
        // With a callback, the root Image becomes a raycast target and the Button's listeners are
        // replaced. Replacing them keeps a reused pooled item from piling up handlers from earlier
        // owners.
        if (onClickCallback != null)
        {
            itemTrans.GetComponent<Image>().raycastTarget = true;
            var btn = itemTrans.GetComponent<Button>();
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(() => { onClickCallback(); });
            UIEnterExitListener.Get(itemTrans.gameObject).onPointerEnter = (go, eventData) =>
            {
                // The hover sequence is built on the first enter: it scales to 1.1 and lifts by 5%
                // of the rect height over 0.2 seconds. For a 256-high rect, the lift is 12.8
                // units. SetAutoKill(false) keeps the sequence alive, so later enters replay it
                // forward and exits rewind it.
                if (imageItem.mSequence == null)
                {
                    imageItem.mSequence = DOTween.Sequence();
                    imageItem.mSequence.SetAutoKill(false);
                    imageItem.mSequence.Append(itemTrans.DOScale(1.1f, 0.2f));
                    imageItem.mSequence.Join(itemTrans.DOLocalMoveY(itemTrans.localPosition.y + itemTrans.rect.height * 0.05f, 0.2f));
                }
                else
                {
                    imageItem.mSequence.PlayForward();
                }
            };
            UIEnterExitListener.Get(itemTrans.gameObject).onPointerExit = (go, eventData) =>
            {
                imageItem.mSequence?.PlayBackwards();
            };
        }
        else
        {
            // Without a callback, raycasts are turned off so the portrait does not take pointer
            // events meant for UI beneath it.
            itemTrans.GetComponent<Image>().raycastTarget = false;
        }
        return imageItem;
    }

    /// <summary>
    /// Looks up an existing wrapper for an already placed transform without resizing or reparenting
    /// it. The result is null when this Get never handed that transform out.
    /// </summary>
    public static CharacterImageItem Get(Transform itemTransform, Action onClickCallback = null)
    {
        CharacterImageItem imageItem;
        ImageItemMap.TryGetValue(itemTransform.GetInstanceID(), out imageItem);
        if (onClickCallback != null)
        {
            itemTransform.GetComponent<Image>().raycastTarget = true;
            var btn = itemTransform.GetComponent<Button>();
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(() => { onClickCallback(); });
            UIEnterExitListener.Get(itemTransform.gameObject).onPointerEnter = (go, eventData) =>
            {
                if (imageItem.mSequence == null)
                {
                    imageItem.mSequence = DOTween.Sequence();
                    imageItem.mSequence.SetAutoKill(false);
                    imageItem.mSequence.Append(itemTransform.DOScale(1.1f, 0.2f));
                    imageItem.mSequence.Join(itemTransform.DOLocalMoveY(itemTransform.localPosition.y + (itemTransform as RectTransform).rect.height * 0.05f, 0.2f));
                }
                else
                {
                    imageItem.mSequence.PlayForward();
                }
            };
            UIEnterExitListener.Get(itemTransform.gameObject).onPointerExit = (go, eventData) =>
            {
                imageItem.mSequence?.PlayBackwards();
            };
        }
        else
        {
            itemTransform.GetComponent<Image>().raycastTarget = false;
        }
        return imageItem;
    }

    /// <summary>
    /// Instance IDs not in ImageItemMap are ignored.
    /// </summary>
    public static void Recycle(int instanceID)
    {
        CharacterImageItem imageItem;
        if (ImageItemMap.TryGetValue(instanceID, out imageItem))
        {
            imageItem.Dispose();
        }
    }

    /// <summary>
    /// Releases a temporary set through SetCurSet(null) and hands the transform back to the pool's
    /// ItemList. It resets position and scale, which also undoes a hover left at 1.1. The hover
    /// sequence is killed so the next owner builds a fresh one from its own position.
    /// </summary>
    public void Dispose()
    {
        SetCurSet(null);
        ClothInfoID = null;
        ImageItemList.RemoveItem(ItemRectTransform, false);
        ItemRectTransform.SetParent(ImageItemList.transform, false);
        ItemRectTransform.anchoredPosition = Vector2.zero;
        ItemRectTransform.localScale = Vector2.one;
        if (mSequence != null)
        {
            mSequence.Kill(false);
            mSequence = null;
        }
    }

    public void SetCharacterImageSet(CharacterImageSet set, string clothInfoID = null, int age = 0, bool forceShow = false)
    {
        // When the user setting hides portraits and forceShow is false, the gender's shadow set is
        // shown instead. A null set skips this and clears every part. UpdateBySet runs last
        // because it reads CurSet, ClothInfoID and Age.
        if (set != null && !forceShow && GlobalUserSettingManager.Setting.HideCharacterImage)
        {
            SetCurSet(CharacterImageManager.GetShadowSet(set.Gender));
        }
        else
        {
            SetCurSet(set);
        }
        ClothInfoID = clothInfoID;
        Age = age;
        UpdateBySet();
    }

    public void SetCharacterImageSet(Character character, bool forceShow = false)
    {
        // The set is fetched even when a shadow set is shown in its place.
        CharacterImageSet set = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrImage(character, false);
        if (!forceShow && GlobalUserSettingManager.Setting.HideCharacterImage)
        {
            SetCurSet(CharacterImageManager.GetShadowSet(character.Gender));
        }
        else
        {
            SetCurSet(set);
        }
        ItemData item;
        // ClothInfoID comes from the Body equipment slot and is null when nothing is equipped
        // there.
        character.TryGetEquipItem((int)EquipmentPosition.Body, out item);
        ClothInfoID = item?.InfoID;
        Age = character.GetRealAge();
        UpdateBySet();
    }

    /// <summary>
    /// Every change of set goes through here so a temporary set is returned to CharacterModel
    /// before it is dropped.
    /// </summary>
    private void SetCurSet(CharacterImageSet newSet)
    {
        if (CurSet != null && CurSet.IsTemporary())
        {
            SingletonMonoBehaviour<CharacterModel>.Instance.RecycleTemporaryImageSet(CurSet);
        }
        CurSet = newSet;
    }

    public void UpdateBySet()
    {
        if (CurSet == null)
        {
            // Clears every index from 0 to Count - 1; indexes with no Image in PartDict are
            // ignored by SetPartSp.
            for (int i = 0; i < (int)CharacterImagePartType.Count; i++)
                SetPartSp(i, null);
        }
        else
        {
            // A custom sprite replaces the whole portrait: it is drawn on the Cloth part at its
            // native size and all other parts are cleared.
            if (CurSet.CustomSP != null)//使用自定义SP
            {
                foreach (var partKv in PartDict)
                {
                    if (partKv.Key == (int)CharacterImagePartType.Cloth)
                    {
                        // Imported custom sprites come from CharacterModel, and the others from
                        // Util.GetSprite.
                        if (!CurSet.PlayerImported)
                        {
                            Sprite sprite = Util.GetSprite(CurSet.CustomSP);
                            SetPartSp(partKv.Key, sprite);
                        }
                        else
                        {
                            Sprite sprite = SingletonMonoBehaviour<CharacterModel>.Instance.GetCustomChrSprite(CurSet.CustomSP);
                            SetPartSp(partKv.Key, sprite);
                        }
                        SetPartTrans((CharacterImagePartType)partKv.Key, 1, Vector2.zero);
                    }
                    else
                    {
                        SetPartSp(partKv.Key, null);
                    }
                }
            }
            else
            {
                foreach (var partKv in PartDict)
                {
                    ItemInfo itemInfo;
                    // Equipped clothing overrides the set's Cloth part, except on shadow sets.
                    // Gender 1 reads FemaleClothSP and other genders read MaleClothSP. The sprite
                    // is drawn at ratio 1 with no offset. If that sprite cannot be loaded, the
                    // loop falls through and draws the set's own Cloth part.
                    if (
                        partKv.Key == (int)CharacterImagePartType.Cloth
                     && !CurSet.IsShadow
                     && SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(ClothInfoID, out itemInfo))
                    {
                        if (CurSet.Gender == 1)
                        {
                            itemInfo.TryGetStringField(ItemInfoStringField.FemaleClothSP, out string clothSp);
                            Sprite sprite = Util.GetSprite(clothSp);
                            if (sprite != null)
                            {
                                SetPartSp(partKv.Key, sprite);
                                SetPartTrans((CharacterImagePartType)partKv.Key, 1, Vector2.zero);
                                continue;
                            }
                        }
                        else
                        {
                            itemInfo.TryGetStringField(ItemInfoStringField.MaleClothSP, out string clothSp);
                            Sprite sprite = Util.GetSprite(clothSp);
                            if (sprite != null)
                            {
                                SetPartSp(partKv.Key, sprite);
                                SetPartTrans((CharacterImagePartType)partKv.Key, 1, Vector2.zero);
                                continue;
                            }
                        }
                    }
                    CharacterImagePart part;
                    // A part missing from the set, or one with a null SPName, is shown as empty.
                    if (CurSet.PartDict.TryGetValue(partKv.Key, out part) && part.SPName != null)
                    {
                        string spName = part.SPName;
                        if (Age >= HairOldAge
                         || (Age >= FaceOldAge && partKv.Key == (int)CharacterImagePartType.Face))
                        {
                            // GetOldAgeSpName returning null means there is no old-age variant, so
                            // the base name is kept.
                            string oldAgeSpName = CharacterImageManager.GetOldAgeSpName(part.SPName);
                            if (oldAgeSpName != null)
                            {
                                spName = oldAgeSpName;
                            }
                        }
                        Sprite sprite = Util.GetSprite(spName);
                        SetPartSp((int)part.PartType, sprite);
                        SetPartTrans(part.PartType, part.SizeRatio, part.PosOffset);
                    }
                    else
                    {
                        SetPartSp(partKv.Key, null);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Index 0 means empty, and index n above 0 picks entry n - 1 of the gender's sprite list;
    /// index 3 selects the third name. The base name is stored in part.SPName while the old-age
    /// variant, if any, is what gets drawn. If the set lacks this part, nothing changes.
    /// </summary>
    public void UpdatePartByIndex(CharacterImagePartType partType, int index)
    {
        CharacterImagePart part;
        if (!CurSet.PartDict.TryGetValue((int)partType, out part))
        {
            return;
        }
        if (index > 0)
        {
            var partImageList = CharacterImageManager.ListDict[partType];
            string spName = partImageList.SpLongNameLists[CurSet.Gender][index - 1];
            part.SPName = spName;
            if (Age >= HairOldAge
             || (Age >= FaceOldAge && partType == CharacterImagePartType.Face))
            {
                string oldAgeSpName = CharacterImageManager.GetOldAgeSpName(spName);
                if (oldAgeSpName != null)
                {
                    spName = oldAgeSpName;
                }
            }
            Sprite sprite = Util.GetSprite(spName);
            SetPartSp((int)partType, sprite);
            SetPartTrans(partType, part.SizeRatio, part.PosOffset);
        }
        else
        {
            part.SPName = null;
            SetPartSp((int)partType, null);
        }
        //头发部分：
        if (partType == CharacterImagePartType.ForeHair)
        {
            CharacterHairData hairData;
            if (part.SPName != null
             && CharacterImageManager.StandardConfig.HairDataMap.TryGetValue(part.SPName, out hairData))
            {
                CharacterImagePart p = CurSet.PartDict[(int)CharacterImagePartType.MiddleHair];
                p.SetSP(hairData.Mhair, true);
                string spName = hairData.Mhair;
                if (Age >= HairOldAge)
                {
                    string oldAgeSpName = CharacterImageManager.GetOldAgeSpName(spName);
                    if (oldAgeSpName != null)
                    {
                        spName = oldAgeSpName;
                    }
                }
                Sprite sprite = Util.GetSprite(spName);
                SetPartSp((int)CharacterImagePartType.MiddleHair, sprite);
                SetPartTrans(CharacterImagePartType.MiddleHair, p.SizeRatio, p.PosOffset);

                p = CurSet.PartDict[(int)CharacterImagePartType.BackHair];
                p.SetSP(hairData.Bhair, true);
                spName = hairData.Bhair;
                if (Age >= HairOldAge)
                {
                    string oldAgeSpName = CharacterImageManager.GetOldAgeSpName(spName);
                    if (oldAgeSpName != null)
                    {
                        spName = oldAgeSpName;
                    }
                }
                sprite = Util.GetSprite(spName);
                SetPartSp((int)CharacterImagePartType.BackHair, sprite);
                SetPartTrans(CharacterImagePartType.BackHair, p.SizeRatio, p.PosOffset);
            }
            else
            {
                // Without a matching hair entry, both extra layers are cleared in the set as well
                // as on screen.
                CurSet.PartDict[(int)CharacterImagePartType.MiddleHair].SetSP(null, true);
                CurSet.PartDict[(int)CharacterImagePartType.BackHair].SetSP(null, true);
                SetPartSp((int)CharacterImagePartType.MiddleHair, null);
                SetPartSp((int)CharacterImagePartType.BackHair, null);
            }
        }
    }

    /// <summary>
    /// Applies the same age rule as UpdateBySet and returns the name to load, leaving the stored
    /// base name untouched.
    /// </summary>
    public string GetActualSPName(CharacterImagePartType partType, string spName)
    {
        if (Age >= HairOldAge
         || (Age >= FaceOldAge && partType == CharacterImagePartType.Face))
        {
            string oldAgeSpName = CharacterImageManager.GetOldAgeSpName(spName);
            if (oldAgeSpName != null)
            {
                spName = oldAgeSpName;
            }
        }
        return spName;
    }

    /// <summary>
    /// A null sprite is replaced by the empty png tinted Color.clear, so the Image stays invisible
    /// but still holds a sprite. Part types without an Image are ignored.
    /// </summary>
    public void SetPartSp(int partType, Sprite Sp)
    {
        Image image;
        if (PartDict.TryGetValue(partType, out image))
        {
            if (Sp != null)
            {
                image.sprite = Sp;
                image.color = Color.white;
            }
            else
            {
                image.sprite = Util.GetSprite(CharacterImageManager.GetEmptyPng());
                image.color = Color.clear;
            }
        }
    }

    /// <summary>
    /// Size is the sprite's native rect size times ImageScale times sizeRatio. The centre is the
    /// gender's config centre plus posOffset, times ImageScale, plus half the item's rect size. For
    /// example, a 200 by 300 sprite at ImageScale 0.5 and sizeRatio 1.2 gives 120 by 180. A centre
    /// of (20, -40) with offset (0, 10) on a 256-wide item lands at (138, 113). CurSet must be set,
    /// since Gender is read from it.
    /// </summary>
    public void SetPartTrans(CharacterImagePartType PartName, float sizeRatio, Vector2 posOffset)
    {
        CharacterImagePartConfig config;
        Image image;
        if (CharacterImageManager.StandardConfig.PartConfigDict.TryGetValue(PartName, out config)
         && PartDict.TryGetValue((int)PartName, out image))
        {
            // The 10 by 10 fallback applies only when the Image has no sprite; after
            // SetPartSp(null) it holds the empty png, whose rect is used instead.
            Vector2 size = new Vector2(10, 10);
            Vector2 pos = config.PartDatas[CurSet.Gender].RelatedPosCenter;
            if (image.sprite != null)
            {
                Rect spiteRect = image.sprite.rect;
                size = spiteRect.size * ImageScale;
            }

            PanelUtil.SetByRelateToParentRect(ItemRectTransform, image.rectTransform, new Rect()
            {
                size = size * sizeRatio,
                center = (pos + posOffset) * ImageScale + ItemRectTransform.rect.size * 0.5f
            });
        }
    }
}

/// <summary>
/// UI row for adjusting one part of a target set: a name label, browse buttons, and up to three
/// sliders for horizontal position, vertical position and size.
/// </summary>
class PartSelector
{
    public CharacterImagePartType mPartType;
    public List<TransformContainer> ItemUIs = new List<TransformContainer>();
    public TMPro.TextMeshProUGUI PartNameText;
    public TMPro.TextMeshProUGUI SpNameText;

    public CharacterPartImageList List;
    public CharacterImageSet TargetSet;
    public CharacterImagePart TargetPart;
    public CharacterImageItem TargetChrImageItem;
    public int CurIndex;
    public Slider SliderPosX;
    public Slider SliderPosY;
    public Slider SliderSize;
    public Action OnValueChanged;

    /// <summary>
    /// Takes one row from ConfigPool plus one AdjustPool row per slider. All of them go into
    /// ItemUIs so SetActive can toggle them together.
    /// </summary>
    public PartSelector(CharacterImagePartConfig part, UIElementPool ConfigPool, UIElementPool AdjustPool, CharacterImageItem TargetCII, Action onValueChanged)
    {
        OnValueChanged = onValueChanged;
        mPartType = part.type;
        List = CharacterImageManager.ListDict[mPartType];

        TransformContainer ConfigUI = new TransformContainer(ConfigPool.Get());
        ItemUIs.Add(ConfigUI);
        TargetChrImageItem = TargetCII;
        PartNameText = ConfigUI["PartNameText"].GetComponent<TMPro.TextMeshProUGUI>();
        PartNameText.text = mPartType.ToChinese();

        var SpriteNamePanel = ConfigUI["SpriteNamePanel"];
        SpNameText = SpriteNamePanel["SpNameText"].GetComponent<TMPro.TextMeshProUGUI>();
        SpriteNamePanel["PreBtn"].SetButtonOnClick(() => { OnPreBtn(); });
        SpriteNamePanel["NextBtn"].SetButtonOnClick(() => { OnNextBtn(); });

        // A slider is created only when its config range is non-empty; otherwise the field stays
        // null, and UpdateByPart skips it.
        if (!Mathf.Approximately(part.PosRatioXMin, part.PosRatioXMax))
        {
            TransformContainer AdjustUI_PosX = new TransformContainer(AdjustPool.Get());
            ItemUIs.Add(AdjustUI_PosX);

            TMPro.TextMeshProUGUI AdjustNamePosX = AdjustUI_PosX["AdjustNameText"].GetComponent<TMPro.TextMeshProUGUI>();
            AdjustNamePosX.text = "水平";
            SliderPosX = AdjustUI_PosX["AdjustSlider"].GetComponent<Slider>();
            SliderPosX.minValue = part.PosRatioXMin;
            SliderPosX.maxValue = part.PosRatioXMax;
            SliderPosX.onValueChanged.RemoveAllListeners();
            SliderPosX.onValueChanged.AddListener(OnPosX);
        }
        else
        {
            SliderPosX = null;
        }
        if (!Mathf.Approximately(part.PosRatioYMin, part.PosRatioYMax))
        {
            TransformContainer AdjustUI_PosY = new TransformContainer(AdjustPool.Get());
            ItemUIs.Add(AdjustUI_PosY);
            TMPro.TextMeshProUGUI AdjustNamePosY = AdjustUI_PosY["AdjustNameText"].GetComponent<TMPro.TextMeshProUGUI>();
            AdjustNamePosY.text = "垂直";
            SliderPosY = AdjustUI_PosY["AdjustSlider"].GetComponent<Slider>();
            SliderPosY.minValue = part.PosRatioYMin;
            SliderPosY.maxValue = part.PosRatioYMax;
            SliderPosY.onValueChanged.RemoveAllListeners();
            SliderPosY.onValueChanged.AddListener(OnPosY);
        }
        else
        {
            SliderPosY = null;
        }
        if (!Mathf.Approximately(part.SizeRatioMin, part.SizeRatioMax))
        {
            TransformContainer AdjustUI_Size = new TransformContainer(AdjustPool.Get());
            ItemUIs.Add(AdjustUI_Size);
            TMPro.TextMeshProUGUI AdjustNameSize = AdjustUI_Size["AdjustNameText"].GetComponent<TMPro.TextMeshProUGUI>();
            AdjustNameSize.text = "尺寸";
            SliderSize = AdjustUI_Size["AdjustSlider"].GetComponent<Slider>();
            SliderSize.minValue = part.SizeRatioMin;
            SliderSize.maxValue = part.SizeRatioMax;
            SliderSize.onValueChanged.RemoveAllListeners();
            SliderSize.onValueChanged.AddListener(OnSize);
        }
        else
        {
            SliderSize = null;
        }
    }

    /// <summary>
    /// If the set lacks this part, TryGetValue leaves TargetPart null. In that case UpdateByPart is
    /// skipped and the slider handlers return early.
    /// </summary>
    public void SetTarget(CharacterImageSet TargetSet)
    {
        this.TargetSet = TargetSet;
        if (TargetSet.PartDict.TryGetValue((int)mPartType, out this.TargetPart))
        {
            UpdateByPart();
        }
    }

    #region new click

    /// <summary>
    /// For a nullable part the counter has N + 1 slots, where CurIndex 0 means empty, and CurIndex
    /// is passed as is. Otherwise there are N slots, and CurIndex + 1 is passed because
    /// UpdatePartByIndex treats 0 as empty. With N = 4 and nullable, stepping back from 0 gives (0
    /// + 5 - 1) % 5 = 4, the last sprite, labelled "5/5".
    /// </summary>
    void OnPreBtn()
    {
        var config = CharacterImageManager.StandardConfig;
        int NumberOfSP = List.SpLongNameLists[TargetChrImageItem.CurSet.Gender].Count;
        CharacterImagePartConfig imagePartConfig;
        if (config.PartConfigDict.TryGetValue(mPartType, out imagePartConfig)
         && imagePartConfig.Nullable)
        {
            NumberOfSP += 1;
            CurIndex = (CurIndex + NumberOfSP - 1) % NumberOfSP;
            TargetChrImageItem.UpdatePartByIndex(mPartType, CurIndex);
        }
        else
        {
            CurIndex = (CurIndex + NumberOfSP - 1) % NumberOfSP;
            TargetChrImageItem.UpdatePartByIndex(mPartType, CurIndex + 1);
        }
        SpNameText.SetText("{0}/{1}", CurIndex + 1, NumberOfSP);
        OnValueChanged();
    }

    /// <summary>
    /// Same numbering as OnPreBtn, stepping forward with wraparound; for a nullable part with N =
    /// 4, CurIndex 4 wraps to 0, which means empty.
    /// </summary>
    void OnNextBtn()
    {
        var config = CharacterImageManager.StandardConfig;
        int NumberOfSP = List.SpLongNameLists[TargetChrImageItem.CurSet.Gender].Count;
        CharacterImagePartConfig imagePartConfig;
        if (config.PartConfigDict.TryGetValue(mPartType, out imagePartConfig)
         && imagePartConfig.Nullable)
        {
            NumberOfSP += 1;
            CurIndex = (CurIndex + 1) % NumberOfSP;
            TargetChrImageItem.UpdatePartByIndex(mPartType, CurIndex);
        }
        else
        {
            CurIndex = (CurIndex + 1) % NumberOfSP;
            TargetChrImageItem.UpdatePartByIndex(mPartType, CurIndex + 1);
        }
        SpNameText.SetText("{0}/{1}", CurIndex + 1, NumberOfSP);
        OnValueChanged();
    }

    /// <summary>
    /// Each slider handler writes straight into TargetPart, repositions the part, and then notifies
    /// the owner through OnValueChanged.
    /// </summary>
    void OnPosX(float value)
    {
        if (TargetPart == null)
        {
            return;
        }
        TargetPart.PosOffset.x = value;
        TargetChrImageItem.SetPartTrans(mPartType, TargetPart.SizeRatio, TargetPart.PosOffset);
        OnValueChanged();
    }

    void OnPosY(float value)
    {
        if (TargetPart == null)
        {
            return;
        }
        TargetPart.PosOffset.y = value;
        TargetChrImageItem.SetPartTrans(mPartType, TargetPart.SizeRatio, TargetPart.PosOffset);
        OnValueChanged();
    }

    void OnSize(float value)
    {
        if (TargetPart == null)
        {
            return;
        }
        TargetPart.SizeRatio = value;
        TargetChrImageItem.SetPartTrans(mPartType, TargetPart.SizeRatio, TargetPart.PosOffset);
        OnValueChanged();
    }

    /// <summary>
    /// Recovers CurIndex from the part's SPName position in the gender's list. A name not in that
    /// list is replaced by the first entry and redrawn. For a nullable part the index shifts by one
    /// to match the browse numbering. A null SPName gives -1 + 1 = 0, the empty slot, labelled
    /// "1/N+1". Sliders are set without notify, so syncing them neither writes back to the part nor
    /// fires OnValueChanged.
    /// </summary>
    public void UpdateByPart()
    {
        if (TargetPart != null)
        {
            var config = CharacterImageManager.StandardConfig;
            var list = List.SpLongNameLists[TargetChrImageItem.CurSet.Gender];
            int NumberOfSP = list.Count;
            CurIndex = list.IndexOf(TargetPart.SPName);
            if (TargetPart.SPName != null)
            {
                if (CurIndex == -1)
                {
                    CurIndex = 0;
                    string spName = list[CurIndex];
                    TargetPart.SPName = spName;
                    Sprite sprite = Util.GetSprite(TargetChrImageItem.GetActualSPName(mPartType, spName));
                    TargetChrImageItem.SetPartSp((int)mPartType, sprite);
                    TargetChrImageItem.SetPartTrans(mPartType, TargetPart.SizeRatio, TargetPart.PosOffset);
                }
            }
            if (config.PartConfigDict.TryGetValue(mPartType, out CharacterImagePartConfig imagePartConfig)
             && imagePartConfig.Nullable)
            {
                CurIndex += 1;
                NumberOfSP += 1;
            }
            SpNameText.SetText("{0}/{1}", CurIndex + 1, NumberOfSP);
            if (SliderPosX != null) SliderPosX.SetValueWithoutNotify(TargetPart.PosOffset.x);
            if (SliderPosY != null) SliderPosY.SetValueWithoutNotify(TargetPart.PosOffset.y);
            if (SliderSize != null) SliderSize.SetValueWithoutNotify(TargetPart.SizeRatio);
        }
    }

    /// <summary>
    /// Shows or hides every row this selector took from the pools.
    /// </summary>
    public void SetActive(bool active)
    {
        foreach (var transContainer in ItemUIs)
        {
            transContainer.Active = active;
        }
    }
    #endregion
}
