using System.Collections.Generic;
using Custom.Distribution;
using UnityEngine;
using UnityEngine.Serialization;


    // 铸剑数据
    public class SmithyData
    {
        public int ID;
        public int ChrID; // 主角色
        public bool Fired; // 是否已经开炉过
        public bool Critical;
        public string RecipeID; // 配方ID
        public int CurrentTemperature; // 温度
        public int CoalCount; // 煤量
        public int MaxTemperature; // 目标温度
        public float[] PartValues; // 锻造部件完成度
        public int PerfectForgeValue; // 完美度
        public int Quality; // 锻造品质
        public int WeaponID; // 锻造出来的物品ID
        public bool IsQuickForge;
        public int StaminaCost; // 体力消耗值

        /// <summary>
        /// The base temperature grows linearly with coal. For example, 5 coal at a CoalTemperature
        /// of 100 gives 500.
        /// </summary>
        public int BaseTemperature => CoalCount * SmithyModel.Instance.mGameData.CoalTemperature;

        /// <summary>
        /// Clears the forge state including the recipe. PartValues must already be allocated, and
        /// its length is kept.
        /// </summary>
        public void Reset()
        {
            RecipeID = null; // 配方ID
            IsQuickForge = false;
            Critical = false;
            Fired = false;
            MaxTemperature = 0; // 目标温度
            CurrentTemperature = 0; // 温度
            CoalCount = 0; // 煤量
            
            PerfectForgeValue = 0; // 完美度
            Quality = 0; // 锻造品质
            StaminaCost = 0; // 体力消耗
            for (int i = 0; i < PartValues.Length; i++)
            {
                PartValues[i] = 0; // 锻造部件完成度
            }
        }

        /// <summary>
        /// Same as Reset, but the recipe is kept and coal is then set again by the smithy model.
        /// This order matters because the automatic coal amount would otherwise be wiped back to 0.
        /// </summary>
        public void Restart()
        {
            IsQuickForge = false;
            Critical = false;
            Fired = false;
            MaxTemperature = 0; // 目标温度
            CurrentTemperature = 0; // 温度
            CoalCount = 0; // 煤量
            
            PerfectForgeValue = 0; // 完美度
            Quality = 0; // 锻造品质
            StaminaCost = 0; // 体力消耗

            for (int i = 0; i < PartValues.Length; i++)
            {
                PartValues[i] = 0; // 锻造部件完成度
            }

            SmithyModel.Instance.SetCoalAmountAutomatic();
        }
    }

    // 铸剑存档数据
    public class SmithyUserData
    {
        /// <summary>
        /// The outer key is an int and the inner key is a string, mapping to a forged weapon
        /// template.
        /// </summary>
        public Dictionary<int, Dictionary<string, ForgedTemplate>> TemplateMap;
        
        /// <summary>
        /// 锻造出来武器的模板参数
        /// </summary>
        public class ForgedTemplate
        {
            /// <summary>
            /// 配方
            /// </summary>
            public string RecipeID;
            
            /// <summary>
            /// 基础品质
            /// </summary>
            public int BaseQuality;

            /// <summary>
            /// 煤量
            /// </summary>
            public int CoalCount;

            /// <summary>
            /// 体力
            /// </summary>
            public int Stamina;
        }
    }

    // 铸剑配置数据
    public class SmithyGameData : BaseGameData
    {
        /// <summary>
        /// 操作名
        /// </summary>
        public Dictionary<string, SmithyOperation> OperationMap; // 操作名

        /// <summary>
        /// 额外品质概率
        /// </summary>
        public List<float> ExtraQualityChance;

        /// <summary>
        /// 大成功概率
        /// </summary>
        public List<float> CriticalChance;

        /// <summary>
        /// 每煤添加温度
        /// </summary>
        public int CoalTemperature;

        /// <summary>
        /// 炭的最大数量
        /// </summary>
        public int MaxCoal;

        /// <summary>
        /// 锻造部件最多可以超出目标温度的比例
        /// </summary>
        public float MaxTemperatureRatio;

        /// <summary>
        /// 品质区间
        /// </summary>
        public int[] QualityInterval;

        /// <summary>
        /// 体力消耗比例
        /// </summary>
        public float[] StaminaCostRatioTable;

        /// <summary>
        /// 每次重铸花费的物品
        /// </summary>
        public List<int> ReforgeCostList;

        /// <summary>
        /// 神锻花费
        /// </summary>
        public int SpecialForgeCost;

        /// <summary>
        /// 重铸材料ID
        /// </summary>
        public string ReforgeMaterialID;

        /// <summary>
        /// 锻造声音
        /// </summary>
        public List<string> ForgeSoundList;

        /// <summary>
        /// 寒晶id
        /// </summary>
        public string HanjingID;

        /// <summary>
        /// 重铸武器获得的宠爱度
        /// </summary>
        public int[] ReforgeFavorTable;

        /// <summary>
        /// 重铸获得的联盟ID
        /// </summary>
        public string ReforgeAllianceID;
    }
