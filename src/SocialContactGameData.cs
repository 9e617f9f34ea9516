/*
 * Holds social config and save data: SocialContactUserData keeps one ChrSocialData per character
 * ID, and SocialContactGameData holds tunables such as MaxRecordCount, which caps each character's
 * record list, and MinRelativeImpression, the raw impression a relation with zero hatred needs to
 * count as a friend.
 */
using System.Collections.Generic;

using UnityEngine;


public class SocialContactUserData
{
    /// <summary>
    /// Scanned in full by ChrSocialData.ChangeRelativeHatred and used by RemoveMates to reach the
    /// other side of a mate pair.
    /// </summary>
    public Dictionary<int, ChrSocialData> ChrSocialMap;
    public int PublicRevengeTime;
    public Dictionary<int, bool> WeddingRecordMap;
}

public class SocialContactGameData : BaseGameData
{
    public int MaxRecordCount;
    //亲属关系过滤器
    public List<ChrRelationFilter> Filters;
    //亲属关系与其他相关关系的关系
    public Dictionary<string, List<string>> RelationNameMap;
    //亲属关系的反向关系
    public Dictionary<string, string[]> ReverseMap;
    //追踪同意好感度阈值
    public int ChaseAgreeImpressionMin;
    public float ChaseAgreeImpressionBaseRate;
    public float ChaseAgreeImpressionFactor;
    public int MarryAgreeImpressionMin;
    //好感名
    public List<string> ImpressionNames;
    //仇恨名
    public List<string> HatredNames;
    //最小的亲属度
    public int MinRelativeImpression;

    public string WeddingGiftInfoID;

    public string MarriageContractID;

    public Dictionary<string, WeddingInfo> WeddingInfoMap;
}


public class WeddingInfo
{
    public string HostID;

    public string LocationID;
    public string WeddingHallRegion;

    public string BanquetRegion;
    public string BanquetHallRegion;
}
