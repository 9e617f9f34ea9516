/*
 * Runs a two-dice gamble at the entity the player is interacting with. The stake is taken first,
 * then a roll is chosen, biased toward the bet by the leader's Lucky value. The dice faces are
 * shown in an interaction progress panel, and a callback later pays out and rerolls that entity's
 * first-prize pair. Odds and dice text come from game data. Each entity's first-prize pair lives
 * in user data, is created on first use and is saved with the game.
 */
using UnityEngine;
using System.Collections.Generic;
using Custom;

public class GambleModel : ModelBase<GambleModel>, IModel
{
    private ILogService mLogService;

    /// <summary>
    /// Per-save state. Its FirstPrizeNumberMap holds one two-number first-prize pair per entity ID
    /// and starts empty when there is no save to load.
    /// </summary>
    public GambleUserData mUserData;
    /// <summary>
    /// Config from the global game data store: odds per prize type and the dice text table used to
    /// draw a roll.
    /// </summary>
    public GambleGameData mGameData;

    void IModel.InitModel(ILogService logService)
    {
        this.mLogService = logService;

        // mName is the key passed to DataManager for load and save, and it prefixes the load error
        // message.
        this.mName = "Gamble";
    }

    void IModel.LoadGameData()
    {
        if(!GlobalManager.Instance.TryGetGameData(GameDataType.Gamble, out this.mGameData))
        {
            mLogService.LogError(this.mName + "Model 游戏数据加载失败");
        }
    }

    void IModel.LoadInfo()
    {

    }

    void IModel.AfterLoadGameData()
    {

    }

    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        // A null path means a new game. A save that yields no data also falls back to an empty
        // map, so later lookups can write into it.
        if (path != null)//存档
        {
            mUserData = DataManager.Instance.Load<GambleUserData>(mName, DataType.User, path);
            if (mUserData == null)
            {
                mUserData = new GambleUserData()
                {
                    FirstPrizeNumberMap = new Dictionary<string, int[]>()
                };
            }
        }
        else//新游戏
        {
            mUserData = new GambleUserData()
            {
                FirstPrizeNumberMap = new Dictionary<string, int[]>()
            };
        }
    }

    void IModel.UnloadUserData()
    {
        mUserData = null;
    }

    void IModel.AfterLoadUserData()
    {
    }

    /// <summary>
    /// 保存游戏
    /// </summary>
    void IModel.SaveGame(string path)
    {
        DataManager.Instance.Save(mName, mUserData, DataType.User, path);
    }

    public OddsInfo GetOdds(int type)
    {
        // Indexes OddsMap directly with the prize type. Bet's callback passes the computed result
        // type, which is -1 when the roll matched no prize.
        return mGameData.OddsMap[type];
    }

    public void Bet(int type,int stake)
    {
        // The stake is removed before anything is rolled, so a win later adds stake times odds to
        // a balance already reduced. For example, stake 10 at odds 5 costs 10 now and returns 50,
        // a net gain of 40.
        ItemModel.Instance.AddMoney(-stake, MsgShowType.FloatText);

        MapEntityData entity = MapModel.Instance.InteractingEntity;

        int[] result = new int[2];
        // Fetched, and created if absent, before rolling, because TouCai compares the roll against
        // this entity's stored pair.
        int[] firstPrizeNumbers = GetFirstPrizeNumbers(entity.ID);
        //根据运气和概率 决定开骰结果
        Character chr = CharacterModel.Instance.GetLeader();
        int Lucky = chr.GetCurrentValue(CharacterPropertyType.Lucky);
        int resultType = -1;
        // When the luck check passes, the roll is built to match the bet, so resultType equals
        // type and the bet wins.
        if (Util.IsLuckEffected(Lucky, 0.005f))
        {
            resultType = type;
            switch ((PrizeType)type)
            {
                case PrizeType.TouCai:
                    result[0] = firstPrizeNumbers[0];
                    result[1] = firstPrizeNumbers[1];
                    break;
                case PrizeType.ShuangDui:
                    // Random.Range with ints excludes the upper bound, so this picks 1 to 3 and
                    // doubles it: both dice show 2, 4 or 6.
                    result[0] = result[1] = UnityEngine.Random.Range(1, 4) * 2;
                    break;
                case PrizeType.QiXing:
                    result[0] = UnityEngine.Random.Range(1, 7);
                    // The second die mirrors the first, so the sum is always 7, e.g. 2 and 5.
                    result[1] = 7 - result[0];
                    break;
                case PrizeType.SanXing:
                    result[0] = UnityEngine.Random.Range(1, 7);
                    // Faces 1 to 4 pair to sum 5 (1 with 4, 3 with 2), and faces 5 or 6 pair to
                    // sum 9 (5 with 4, 6 with 3). A lucky SanXing therefore never yields the sums
                    // 3 or 11.
                    result[1] = result[0] < 5 ? 5 - result[0] : 9 - result[0];
                    break;
            }

        }
        else
        {
            // Unbiased roll: each die is 1 to 6, then the checks below classify it in order and
            // the first match wins.
            result[0] = UnityEngine.Random.Range(1, 7);
            result[1] = UnityEngine.Random.Range(1, 7);
            // The first-prize pair matches in either order. It is checked first, so a roll of 4
            // and 4 that equals the first prize counts as TouCai, not ShuangDui.
            if (result[0] == firstPrizeNumbers[0] && result[1] == firstPrizeNumbers[1]   //头彩
                || result[0] == firstPrizeNumbers[1] && result[1] == firstPrizeNumbers[0])
            {
                resultType = PrizeType.TouCai.ToInt();
            }
            else if (result[0] == result[1] && result[0] % 2 == 0)       //双对
            {
                resultType = PrizeType.ShuangDui.ToInt();
            }
            else if (result[0] + result[1] == 7)        //七星
            {
                resultType = PrizeType.QiXing.ToInt();
            }
            else if (result[0] + result[1] == 3 || result[0] + result[1] == 5 || result[0] + result[1] == 9    //三星
                || result[0] + result[1] == 11)
            {
                // The SanXing sums are 3, 5, 9 and 11 (5 and 6 gives 11). A roll matching none of
                // the checks keeps resultType at -1.
                resultType = PrizeType.SanXing.ToInt();
            }
        }

        using (ListPool<string>.Block(out List<string> stringList))
        {
            // The first panel line names the entity; the second, built below, draws both dice.
            stringList.Add(LocalizationManager.Instance.FormatTextID("228", entity.GetName()));
            //添加结果
            var sb = Util.GetStringBuilder();
            sb.AppendLine(LocalizationManager.Instance.GetText("229"));
            // Each face has five text IDs in DiceTextTable, indexed by face minus one. Row i of
            // both dice is joined with a space, giving five lines with no trailing newline.
            for (int i = 0; i < 5; i++)
            {
                string text1 = mGameData.DiceTextTable[result[0] - 1][i];
                string text2 = mGameData.DiceTextTable[result[1] - 1][i];
                sb.Append(LocalizationManager.Instance.GetText(text1));
                sb.Append(' ');
                sb.Append(LocalizationManager.Instance.GetText(text2));
                if (i != 4)
                    sb.Append("\n");
            }
            stringList.Add(sb.ToString());
            Util.RecycleStringBuiler(sb);

            // Payout, records and the reroll are deferred into this callback, which runs only when
            // the progress panel invokes it. Until then the entity's first-prize pair is
            // unchanged.
            System.Action callback = () =>
            {
                OddsInfo oddsInfo = GetOdds(resultType);
                string resultTypeName = LocalizationManager.Instance.GetText(oddsInfo.NameID);
                string msg = LocalizationManager.Instance.FormatTextID("230", entity.GetName(), LocalizationManager.Instance.GetChineseNumber(result[0]), LocalizationManager.Instance.GetChineseNumber(result[1]), resultTypeName);
                RecordModel.Instance.AddRecord(CustomColor.Teal, msg);
                //赔钱
                if (type == resultType)
                {
                    // Only an exact match of bet type and result type pays. The amount is written
                    // into the record as a Chinese numeral.
                    int money = stake * oddsInfo.Odds;
                    msg = LocalizationManager.Instance.FormatTextID("239", LocalizationManager.Instance.GetChineseNumber(money));
                    RecordModel.Instance.AddRecord(CustomColor.Teal, msg);
                    ItemModel.Instance.AddMoney(money, MsgShowType.All);
                }
                else
                {
                    msg = LocalizationManager.Instance.FormatTextID("240", entity.GetName());
                    RecordModel.Instance.AddRecord(CustomColor.Teal, msg);
                }


                // Runs after every bet, won or lost, giving the entity a new first-prize pair for
                // its next bet.
                UpdateFirstPrizeNumbers(entity.ID);
            };
            PanelInteractionProgress.SetArgs(4, 2, stringList, null, callback);
        }
        UIManager.Instance.OpenUnique(PanelEnum.InteractionProgress);
    }

    /// <summary>
    /// 更新头彩
    /// </summary>
    /// <param name="entityId"></param>
    private void UpdateFirstPrizeNumbers(string entityId)
    {
        // Writes into the array stored in FirstPrizeNumberMap, so the new pair is what the next
        // Bet compares against and what SaveGame writes.
        int[] firstPrizeNumbers = GetFirstPrizeNumbers(entityId);
        firstPrizeNumbers[0] = UnityEngine.Random.Range(1, 7);
        firstPrizeNumbers[1] = UnityEngine.Random.Range(1, 7);
    }

    /// <summary>
    /// 获取对应实体的一等奖号码
    /// </summary>
    /// <param name="entityId"></param>
    /// <returns>如果没有则随机生成</returns>
    public int[] GetFirstPrizeNumbers(string entityId)
    {
        // Covers a loaded save whose map is null. Created entries are stored, so the same pair is
        // returned until UpdateFirstPrizeNumbers changes it.
        if (mUserData.FirstPrizeNumberMap == null)
        {
            mUserData.FirstPrizeNumberMap = new Dictionary<string, int[]>();
        }

        if (!mUserData.FirstPrizeNumberMap.TryGetValue(entityId, out var numbers))
        {
            numbers = new int[2];
            numbers[0] = UnityEngine.Random.Range(1, 7);
            numbers[1] = UnityEngine.Random.Range(1, 7);
            mUserData.FirstPrizeNumberMap[entityId] = numbers;
        }
        return numbers;
    }

    #region Mod相关

    /// <summary>
    /// 保存模组信息
    /// </summary>
    /// <param name="modID"></param>
    void IModel.SaveMod(ulong modID)
    {

    }

    /// <summary>
    /// 获取mod中的文件数
    /// </summary>
    /// <param name="modInfo"></param>
    /// <returns></returns>
    int IModel.GetModFileCount(Custom.Distribution.ModInfo modInfo)
    {
        return 0;
    }

    void IModel.LoadModGameData(Custom.Distribution.ModInfo modInfo)
    {

    }



    #endregion
}
