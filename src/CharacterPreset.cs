/*
 * Holds the rules for randomizing a character: ranges for experience, morality and age, allowed
 * genders, natures, and per-slot equipment lists and qualities. GenerateRandomEquipment picks the
 * list and quality for one equipment slot, draws a random info ID from the list, and asks
 * ItemModel to build the item. It reports success through its return value and out parameter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class CharacterPreset
{
    public Dictionary<int, int> NatureMap;
    public bool RandomProperty;
    public bool RandomExp;
    public bool RandomMoral;
    public bool RandomAge;
    public CharacterPointInfo PropertyPoint;

    [Obsolete]
    public CharacterPointInfo SkillPoint;
    [Obsolete]
    public bool RandomMartial;
    [Obsolete]
    public bool RandomKnowledge;
    [Obsolete]
    public bool RandomSkill;
    [Obsolete]
    public int MartialLevelMin;
    [Obsolete]
    public int MartialLevelMax;
    [Obsolete]
    public int KnowledgeLevelMin;
    [Obsolete]
    public int KnowledgeLevelMax;
    public int ExperienceMin;
    public int ExperienceMax;
    public int MoralMin;
    public int MoralMax;
    public int MinAge;
    public int MaxAge;
    public List<int> Genders;

    public Dictionary<int/*gender*/, List<string>> ClothMap;

    public int WeaponQuality;
    public int ArmorQuality;
    public int JewelryQuality;
    public List<string> WeaponList;
    public List<string> ArmorList;
    public List<string> SpecialList;
    public bool GenerateRandomEquipment(Character character, int equipmentPosition, bool randomProperty, out ItemData itemData)
    {
        itemData = null;
        int quality = 0;
        List<string> infoIDList = null;
        // The Body slot draws from ClothMap using the character's gender and leaves quality at 0,
        // so body items always get a random quality. Positions not listed here leave the list null
        // and return false.
        switch ((EquipmentPosition)equipmentPosition)
        {
            case EquipmentPosition.Weapon:
                quality = WeaponQuality;
                infoIDList = WeaponList;
                break;
            case EquipmentPosition.Body:
                ClothMap?.TryGetValue(character.Gender, out infoIDList);
                break;
            case EquipmentPosition.Special:
                quality = JewelryQuality;
                infoIDList = SpecialList;
                break;
            case EquipmentPosition.Armor:
                quality = ArmorQuality;
                infoIDList = ArmorList;
                break;
        }

        if (infoIDList != null)
        {
            // A quality of 0 or below means random. A positive setting is reduced by one before
            // use, so a WeaponQuality of 3 passes quality 2.
            if (quality <= 0)
            {
                quality = SingletonMonoBehaviour<ItemModel>.Instance.RandomQuality();
            }
            else
            {
                quality--;
            }
            String equipmentInfoID = infoIDList.GetRandomValue();
            // itemData is set by ItemModel. The method returns false when generation fails or no
            // list is found, and itemData starts out null.
            if (SingletonMonoBehaviour<ItemModel>.Instance.TryGenerateEquipmentFromInfo(equipmentInfoID, quality, randomProperty, out itemData))
            {
                return true;
            }
        }
        return false;
    }
}
