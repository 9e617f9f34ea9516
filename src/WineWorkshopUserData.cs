/*
 * Serializable user-save wrapper that holds a single workshop's data.
 */
using System;

/// <summary>
    /// 用户数据
    /// </summary>
    [Serializable]
    public class WineWorkshopUserData
    {
        public WineWorkshopData WorkshopData;
    }
