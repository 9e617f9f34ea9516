/*
 * Holds map region data and works out what the map shows for a region. RegionInfo builds its name
 * and description from several sources in turn: a per-map override, then a building or obstacle
 * entity in the region, then a template, then language data. GetRegionColor works out a tint from
 * the shop type and the entities listed in EntityIDList. Exits live in ExitInfoList and are
 * filtered by direction and by a flag map, which defaults to the map user data's flags.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapNeighborInfo
{
    public string MapID;
    public string RegionID;
    public string TargetMapID;
    public string TargetRegionID;
    public int Direction;
}

public class MapRegion
{
    public string MapID;
    public string RegionID;
    public int Weight;
    public bool Hide;

    /// <summary>
    /// Joins map and region with a slash; for example, MapID "M1" and RegionID "R2" give "M1/R2".
    /// </summary>
    public override string ToString()
    {
        return this.MapID + "/" + this.RegionID;
    }
}

public class RegionInfo
{
    public string MapID;
    public string ID;
    public List<ExitInfo> ExitInfoList;
    /// <summary>
    /// Marked as not serialized and set only in the constructor, so each instance starts with an
    /// empty list that AddEntityID fills.
    /// </summary>
    [NonSerializedProperty]
    public List<string> EntityIDList
    {
        get;
    }

    /// <summary>
    /// Keeps the list free of duplicates; the Contains check scans the whole list each time.
    /// </summary>
    public void AddEntityID(string entityID)
    {
        if (!EntityIDList.Contains(entityID))
        {
            EntityIDList.Add(entityID);
        }
    }

    public string TemplateID;
    [System.Obsolete]
    public string CustomName;
    [System.Obsolete]
    public string CustomDesc;
    public bool IsShownOnMap;
    public bool IsIndoor;
    public string BattleBG;
    public string CustomIcon;
    //X座標;Y座標
    public int CoordX;
    public int CoordY;
    //地域の属性数値
    public System.Collections.Generic.Dictionary<int, int> PropertyMap;
    public RegionAttributes Attributes;

    public int RegionShopType;

    public RegionInfo()
    {
        EntityIDList = new List<string>();
    }

    /// <summary>
    /// Keys are RegionProperty values cast to int. A missing map or key returns 0, so an absent
    /// property looks the same as one stored as 0.
    /// </summary>
    public int GetProperty(RegionProperty propertyType)
    {
        int value;
        if (PropertyMap != null && PropertyMap.TryGetValue((int)propertyType, out value))
        {
            return value;
        }
        return 0;
    }

    /// <summary>
    /// True only when every given flag bit is set on this region. For example, with Attributes
    /// holding A and B, checking A passes, checking A with C fails, and checking no flags always
    /// passes.
    /// </summary>
    public bool CheckAttributes(RegionAttributes attributes)
    {
        if ((this.Attributes & attributes) == attributes)
        {
            return true;
        }
        return false;
    }

    public bool CheckAttributes(int attributes)
    {
        if (((int)this.Attributes & attributes) == attributes)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Set through SetLanguageData; GetName and GetDesc read it only when no override, entity or
    /// template gave a text.
    /// </summary>
    private LanguageData mLanguageData;
    public LanguageData GetLanguageData()
    {
        return mLanguageData;
    }

    public void SetLanguageData(LanguageData languageData)
    {
        mLanguageData = languageData;
    }

    /// <summary>
    /// Walks EntityIDList in order and returns the first entity that has a building record or the
    /// Obstacle property, or null if none does.
    /// </summary>
    private MapEntityData GetBuildingOrObstacleEntity()
    {
        foreach (string entityID in EntityIDList)
        {
            var data = MapEntityModel.Instance.GetEntityData(entityID);
            var building = BuildingModel.Instance.GetBuildingByEntityID(entityID);

            if (building != null)
            {
                return data;
            }

            // GetEntityData may return null here, as in GetRegionColor.
            if (data != null && data.HasProperty(EntityProperty.Obstacle))
            {
                return data;
            }
        }
        return null;
    }

    /// <summary>
    /// Applies the default dialogue formatting only once the school user data exists; before that,
    /// the text comes back unchanged.
    /// </summary>
    private static string FormatText(string text)
    {
        if (SchoolModel.Instance.mUserData != null)
        {
            // デフォルトの引数を適用してテキスト整形しておく
            text = TextFormater.FormatDialogueText(text);
        }
        return text;
    }

    /// <summary>
    /// Looks for the name in this order: the map's RegionOverride Name; then, outside editor mode
    /// and only for regions flagged BuildingRegion, the building or obstacle entity's name; then
    /// the template's Name; then the language data's "Name" text; and finally an empty string.
    /// Every route except the last goes through FormatText.
    /// </summary>
    public string GetName()
    {
        MapData mapData;
        RegionOverride regionOverride;
        string value;
        if (MapModel.Instance.TryGetMapData(this.MapID, out mapData)
            && mapData.TryGetRegionOverride(this.ID, out regionOverride)
            && regionOverride.TryGetStringValue(RegionOverrideStringValue.Name, out value))
        {
            return FormatText(value);
        }
        else
        {
            bool isBuildingOrObstacle = CheckAttributes(RegionAttributes.BuildingRegion);
            // In editor mode, or when no entity is found, the lookup falls through to the
            // template.
            if(!GameTempValue.EditorMode && isBuildingOrObstacle)
            {
                var entity = GetBuildingOrObstacleEntity();
                if (entity != null)
                {
                    return FormatText(entity.GetName());
                }
            }
            var template = MapModel.Instance.GetRegionTemplate(this.TemplateID);
            if (template != null)
            {
                return FormatText(template.Name);
            }
            else if (mLanguageData != null)
            {
                return FormatText(mLanguageData.GetText("Name"));
            }
            else
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Same order as GetName, using the Desc override key, the entity's GetDesc, the template's
    /// Desc and the "Desc" language text.
    /// </summary>
    public string GetDesc()
    {
        MapData mapData;
        RegionOverride regionOverride;
        string value;
        if (MapModel.Instance.TryGetMapData(this.MapID, out mapData)
            && mapData.TryGetRegionOverride(this.ID, out regionOverride)
            && regionOverride.TryGetStringValue(RegionOverrideStringValue.Desc, out value))
        {
            return FormatText(value);
        }
        else
        {
            bool isBuildingOrObstacle = CheckAttributes(RegionAttributes.BuildingRegion);
            if (!GameTempValue.EditorMode && isBuildingOrObstacle)
            {
                var entity = GetBuildingOrObstacleEntity();
                if (entity != null)
                {
                    return FormatText(entity.GetDesc());
                }
            }
            var template = MapModel.Instance.GetRegionTemplate(this.TemplateID);
            if (template != null)
            {
                return FormatText(template.Desc);
            }
            else if (mLanguageData != null)
            {
                return FormatText(mLanguageData.GetText("Desc"));
            }
            else
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Any RegionShopType of 0 or more wins outright. Otherwise the first entity that gives a color
    /// decides: cart driver or boatman functions give yellow, the Obstacle property gives red, and
    /// a building record gives a color chosen by building InfoID. Entities without data or info are
    /// skipped, and white is the result when nothing matches.
    /// </summary>
    public Color GetRegionColor()
    {
        if (RegionShopType >= 0)
        {
            return new Color(0, 0.9f, 0.7f);
        }

        foreach (string entityID in EntityIDList)
        {
            var data = MapEntityModel.Instance.GetEntityData(entityID);
            if (data == null) continue;

            MapEntityInfo info = MapEntityModel.Instance.GetEntityInfo(data.InfoID);
            if (info == null) continue;

            if (info.HaveFunctionValue(EntityFunctionType.CartDriver) ||
                info.HaveFunctionValue(EntityFunctionType.BoatMan))
            {
                return CustomColor.Yellow;
            }

            if (info.HasProperty(EntityProperty.Obstacle))
            {
                return CustomColor.Red;
            }

            var building = BuildingModel.Instance.GetBuildingByEntityID(entityID);
            if(building != null)
            {
                // InfoID 1 or 15 gives lime, 8 gives a bluer tone, and any other building gets the
                // same color as shop regions.
                if(building.InfoID == 1 || building.InfoID == 15)
                {
                    return CustomColor.Lime;
                }
                else if(building.InfoID == 8)
                {
                    return new Color(0, 0.7f, 0.9f);
                }
                return new Color(0, 0.9f, 0.7f);
            }
        }

        return Color.white;
    }

    /// <summary>
    /// Returns the first exit in that direction without checking flags, or null.
    /// </summary>
    public ExitInfo GetExitInfo(int direction)
    {
        foreach (var each in this.ExitInfoList)
        {
            if (each.Direction == direction)
            {
                return each;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first exit in the direction that passes IsAcitve against flagMap. A null flagMap
    /// means the map user data's MapFlags are used.
    /// </summary>
    public ExitInfo GetPassableExitInfo(int direction, Dictionary<string, bool> flagMap = null)
    {
        if (flagMap == null)
        {
            flagMap = MapModel.Instance.mUserData.MapFlags;
        }
        foreach (var each in this.ExitInfoList)
        {
            if (each.Direction == direction && each.IsAcitve(flagMap))
            {
                return each;
            }
        }
        return null;
    }

    /// <summary>
    /// Like GetPassableExitInfo, but tests IsVisible and also needs the target region to exist in
    /// MapModel and be marked IsShownOnMap. Exits that fail are skipped and the search goes on.
    /// </summary>
    public ExitInfo GetDisplayableExitInfo(int direction, Dictionary<string, bool> flagMap = null)
    {
        if (flagMap == null)
        {
            flagMap = MapModel.Instance.mUserData.MapFlags;
        }
        foreach (var each in ExitInfoList)
        {
            if (each.Direction == direction && each.IsVisible(flagMap))
            {
                var info = MapModel.Instance.GetRegionInfo(each.LocationID, each.RegionID);
                if(info != null && info.IsShownOnMap)
                {
                    return each;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Adds matching active exits to the caller's list, in reverse list order, without clearing the
    /// list first. It also removes from ExitInfoList every exit, in any direction, whose target
    /// region MapModel cannot find.
    /// </summary>
    public void GetExitInfos(int direction, List<ExitInfo> list, Dictionary<string, bool> flagMap = null)
    {
        if (flagMap == null)
        {
            flagMap = MapModel.Instance.mUserData.MapFlags;
        }
        // Walking backwards means RemoveAt only shifts entries already visited, so none are
        // skipped.
        for (int i = this.ExitInfoList.Count - 1; i >= 0; --i)
        {
            var item = ExitInfoList[i];
            var info = MapModel.Instance.GetRegionInfo(item.LocationID, item.RegionID);
            if (info == null)
            {
                ExitInfoList.RemoveAt(i);
                continue;
            }
            if (item.Direction == direction && item.IsAcitve(flagMap))
            {
                list.Add(item);
            }
        }
    }

    /// <summary>
    /// Removes only the first exit that matches direction, location and region; later duplicates
    /// stay.
    /// </summary>
    public void RemoveExitInfo(int direction, string locationID, string regionID)
    {
        for (int i = 0; i < ExitInfoList.Count; i++)
        {
            var exitInfo = ExitInfoList[i];
            if (exitInfo.Direction == direction
                && exitInfo.LocationID.Equals(locationID)
                && exitInfo.RegionID.Equals(regionID))
            {
                ExitInfoList.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Removes every exit to the location and region in any direction, walking backwards so
    /// removals skip nothing, and returns whether at least one was removed.
    /// </summary>
    public bool RemoveExitInfo(string locationID, string regionID)
    {
        bool result = false;
        for (int i = this.ExitInfoList.Count - 1; i >= 0; --i)
        {
            var exitInfo = ExitInfoList[i];
            if (exitInfo.LocationID == locationID && exitInfo.RegionID == regionID)
            {
                result = true;
                ExitInfoList.RemoveAt(i);
            }
        }
        return result;
    }

    public Vector2Int GetCoord()
    {
        return new Vector2Int(CoordX, CoordY);
    }
}
