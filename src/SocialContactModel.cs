/*
 * Keeps each character's social data (relations, lovers, mates, impressions, hatred and records)
 * in a map keyed by character ID. It also rewrites relation-chain strings into relation IDs,
 * reversed relations and display names, using regex filters and tables from game data. The
 * lifecycle runs InitModel first, then LoadGameData to compile the filters, then LoadUserData and
 * AfterLoadUserData to restore and prune the saved map; SaveGame writes that map back. Pursuit,
 * marriage, breakup and divorce reach social data through GetSocialData, which creates missing
 * entries. When the leader is the target, several flows open a dialog and apply their change later
 * in its callback.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Holds both the loaded game tables (mGameData) and the per-save state (mUserData). Most public
/// methods assume LoadGameData and LoadUserData have already run.
/// </summary>
public class SocialContactModel : ModelBase<SocialContactModel>, IModel
{
    /// <summary>
    /// Matches a ",w" step that follows a "1" or "w" marker, or a ",h" step that follows a "0" or
    /// "h" marker, anywhere in the string. Selector2ID returns no IDs for any selector this
    /// matches.
    /// </summary>
    private static readonly Regex GayRegex = new Regex(",[w1],w|,[h0],h", RegexOptions.Compiled);
    /// <summary>
    /// Removes every "&amp;o", "&amp;l" and "&amp;x" from a game-data key in GetData, so that keys
    /// carrying these qualifiers compare equal to a bare chain.
    /// </summary>
    private static readonly Regex PropertyFilter = new Regex("&[olx]", RegexOptions.Compiled);
    /// <summary>
    /// Replaces every 'o' or 'l' character with 'x', not only those that follow '&amp;'. Used for
    /// GetDataById's second lookup.
    /// </summary>
    private static readonly Regex OldLittleRegex = new Regex("[ol]", RegexOptions.Compiled);
    private static readonly Regex XRegex = new Regex("x", RegexOptions.Compiled);
    /// <summary>
    /// In ReverseRelation, each step this matches becomes ",0" and each step FemaleRegex matches
    /// becomes ",1". Those markers later index the ReverseMap arrays.
    /// </summary>
    private static readonly Regex MaleRegex = new Regex(",[fhs]|,[olx]b", RegexOptions.Compiled);
    private static readonly Regex FemaleRegex = new Regex(",[mwd]|,[olx]s", RegexOptions.Compiled);
    /// <summary>
    /// Strips the "&amp;o"/"&amp;l" qualifiers before chain lookups in ReverseRelation and
    /// GetChainByRelation.
    /// </summary>
    private static readonly Regex AndOldLittleRegex = new Regex("&[ol]", RegexOptions.Compiled);

    private ILogService mLogService;

    public SocialContactUserData mUserData;
    public SocialContactGameData mGameData;

    /// <summary>
    /// Built in LoadGameData from each filter's exp and str. GetID applies the entries as rewrite
    /// rules in the dictionary's enumeration order.
    /// </summary>
    public Dictionary<Regex, string> RelationFilterMap;
    /// <summary>
    /// Maps capture-group numbers to the literal text "$1" to "$4". GetID uses them to paste group
    /// values into rewritten selectors.
    /// </summary>
    private Dictionary<int, string> RegexReplaceHolderMap;

    /// <summary>
    /// Read only by the list overload of RevengePlayer to find the avenged character. It must name
    /// an existing character before that call.
    /// </summary>
    public int CurrentRevengeTargetID;
    public int CurrentRevengerID;

    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        mName = "SocialContact";

        RegexReplaceHolderMap = new Dictionary<int, string>();
        // Only keys 1 to 4 are filled. A filter regex with more than four capture groups therefore
        // makes GetID's lookup throw KeyNotFoundException.
        for (int i = 1; i < 5; i++)
        {
            RegexReplaceHolderMap[i] = "$" + i;
        }
    }

    void IModel.LoadGameData()
    {
        if (!SingletonMonoBehaviour<GlobalManager>.Instance.TryGetGameData(GameDataType.SocialContact, out mGameData))
        {
            mLogService.LogError(mName + "Model 游戏数据加载失败");
        }

        RelationFilterMap = new Dictionary<Regex, string>();

        // Each expression is compiled here. Regex uses reference equality, so two filters with the
        // same expression text become two separate keys and both are applied.
        foreach (ChrRelationFilter data in mGameData.Filters)
        {
            var regex = new Regex(data.exp);
            RelationFilterMap[regex] = data.str;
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
        // A null path means there is no save to read, so the model starts with an empty character
        // map.
        if (path != null)
        {
            mUserData = Singleton<DataManager>.Instance.Load<SocialContactUserData>(mName, DataType.User, path);
            if (mUserData == null)
            {
                // A failed load leaves mUserData null and raises the global verification flag.
                GlobalManager.VerificationFailed = true;
            }
        }

        else
        {
            mUserData = new SocialContactUserData
            {
                ChrSocialMap = new Dictionary<int, ChrSocialData>(),
            };
        }
    }

    void IModel.UnloadUserData()
    {
        mUserData = null;
    }

    void IModel.AfterLoadUserData()
    {
        // Prunes the loaded map: drops entries whose character no longer exists, drops relations
        // to missing characters, and checks mates and the witness link.
        if (mUserData.ChrSocialMap != null)
        {
            // Whole-entry removals are gathered here and applied after the loop. RemoveSocialData
            // itself enumerates ChrSocialMap and removes from it, which would break this
            // enumeration.
            using (ListPool<int>.Block(out List<int> removeDataIDList))
            {
                foreach (KeyValuePair<int, ChrSocialData> pair in mUserData.ChrSocialMap)
                {
                    ChrSocialData socialData = pair.Value;
                    Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID((socialData.ChrID));
                    if (chr == null)
                    {
                        removeDataIDList.Add(socialData.ChrID);
                        continue;
                    }

                    // Missing relation keys are also collected first and removed afterwards,
                    // because a Dictionary cannot be modified while it is being enumerated.
                    using (ListPool<int>.Block(out List<int> removeIDs))
                    {
                        //移除没有的自身数据
                        foreach (KeyValuePair<int, ChrRelation> socialPair in socialData.RelationMap)
                        {
                            Character relationChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID((socialPair.Key));
                            if (relationChr == null)
                            {
                                removeIDs.Add(socialPair.Key);
                            }
                        }

                        foreach (int removeID in removeIDs)
                        {
                            socialData.RelationMap.Remove(removeID);
                        }
                    }

                    socialData.ValidMateList();

                    //配偶见证人没有了
                    if (socialData.MateWithWitness > -1 && !SingletonMonoBehaviour<CharacterModel>.Instance.IsChrExists(socialData.MateWithWitness))
                    {
                        socialData.MateWithWitness = -1;
                    }
                }

                foreach (int removeID in removeDataIDList)
                {
                    // isDead is false here, so characters that merely vanished produce no
                    // deceased-relative entries, mourning, modifiers or records.
                    RemoveSocialData(removeID, false);
                }
            }
        }

        // Zero means the time was never set, as in a new save. It is then set to 1440 minutes
        // after the current total time.
        if (mUserData.PublicRevengeTime == 0)
        {
            mUserData.PublicRevengeTime = SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + 1440;
        }
    }


    void IModel.SaveGame(string path)
    {
        // Saves the whole user-data object under the model name "SocialContact". The path is the
        // same one LoadUserData reads from.
        Singleton<DataManager>.Instance.Save(mName, mUserData, DataType.User, path);
    }

    void IModel.SaveMod(ulong modID)
    {
    }

    int IModel.GetModFileCount(Custom.Distribution.ModInfo modInfo)
    {
        return 0;
    }

    void IModel.LoadModGameData(Custom.Distribution.ModInfo modInfo)
    {
    }

    /// <summary>
    /// The map is created on first use. Every stored value is true, so HaveWeddingRecord only
    /// checks whether the key is present.
    /// </summary>
    public void RecordWedding(int targetID)
    {
        mUserData.WeddingRecordMap ??= new Dictionary<int, bool>();
        mUserData.WeddingRecordMap[targetID] = true;
    }

    public bool HaveWeddingRecord(int targetID)
    {
        // A map that was never created reads as "no record" rather than throwing.
        if (mUserData.WeddingRecordMap != null && mUserData.WeddingRecordMap.ContainsKey(targetID))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Never returns null. A missing entry is created with NextTravel set to the current total
    /// minutes plus TravelInterval.GetValue(), then stored in the map. Almost every method below
    /// relies on this lazy creation.
    /// </summary>
    public ChrSocialData GetSocialData(int chrID)
    {
        if (!mUserData.ChrSocialMap.TryGetValue(chrID, out var data))
        {
            data = new ChrSocialData();
            data.ChrID = chrID;
            data.SetTime(SocialTimeEnum.NextTravel, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.TravelInterval.GetValue());
            mUserData.ChrSocialMap[chrID] = data;
        }

        return data;
    }

    /// <summary>
    /// Behaves exactly like GetSocialData: it returns the existing entry or creates one with the
    /// same NextTravel time.
    /// </summary>
    public ChrSocialData AddSocialData(int chrID)
    {
        if (!mUserData.ChrSocialMap.TryGetValue(chrID, out var data))
        {
            data = new ChrSocialData();
            data.ChrID = chrID;
            data.SetTime(SocialTimeEnum.NextTravel, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.TravelInterval.GetValue());
            mUserData.ChrSocialMap[chrID] = data;
        }

        return data;
    }

    /// <summary>
    /// Detaches chrID from every other character's entry: lover link, mate link and relation. After
    /// that it deletes chrID's own entry.
    /// </summary>
    public void RemoveSocialData(int chrID, bool isDead)
    {
        // Fetched before anything is changed. If the character no longer exists, links are still
        // removed but no deceased-relative handling happens.
        Character deadRemoveChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);

        foreach (KeyValuePair<int, ChrSocialData> pair in mUserData.ChrSocialMap)
        {
            int otherChrID = pair.Key;
            if (chrID == otherChrID)
            {
                continue;
            }

            ChrSocialData otherChr = pair.Value;

            bool removeMate = false;
            // Lover removal is attempted on every entry. IsMate is checked first, and removeMate
            // records whether this survivor was a mate, which decides the mourning below.
            otherChr.RemoveLover(chrID, false);

            if (otherChr.IsMate(chrID))
            {
                removeMate = true;
                otherChr.RemoveMate(chrID, false);
            }

            if (otherChr.RelationMap.TryGetValue(chrID, out ChrRelation chrRelation))
            {
                otherChr.RelationMap.Remove(chrID);

                //如果被删除的人是死亡的,并且此人中的社会关系含亲属
                if (isDead && deadRemoveChr != null && (chrRelation.IsRelative() || chrRelation.IsFriend()))
                {
                    // The removed relation object is kept and renamed to the dead character's
                    // name, so the survivor still holds the relation after the live link is gone.
                    otherChr.DeceasedRelatives ??= new List<ChrRelation>();
                    chrRelation.Name = deadRemoveChr.GetName();
                    otherChr.DeceasedRelatives.Add(chrRelation);

                    if (removeMate)
                    {
                        // Only a surviving mate mourns, until 7200 minutes after now. Until then
                        // CheckProposalCommonCondition and WantRelationshipWithOthers return false
                        // for that character.
                        otherChr.SetTime(SocialTimeEnum.Mourning, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + 7200);
                    }

                    Character otherChrEntity = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(otherChrID);

                    if (otherChrEntity != null && otherChrEntity.IsJoinedSchool())
                    {
                        // The modifier duration is 120 * 60 = 7200. Only characters for whom
                        // IsJoinedSchool is true receive it.
                        otherChrEntity.AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("RelativeDie"), 120 * 60);
                    }

                    otherChr.AddRecord("60086", deadRemoveChr.GetName());
                }
            }

            // Broadcast once for each other entry in the map, each time with the removed
            // character's ID.
            EventDispatcher.Broadcast("Character.RelationChanged", chrID);
        }

        // The removed character's own entry goes last, after every other entry has been detached
        // from it.
        mUserData.ChrSocialMap.Remove(chrID);
    }

    public WeddingInfo GetWeddingInfo(string id)
    {
        // A null or empty id returns null without a lookup. An unknown id also yields null,
        // because TryGetValue leaves the default.
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        mGameData.WeddingInfoMap.TryGetValue(id, out WeddingInfo weddingInfo);
        return weddingInfo;
    }

    public void Selector2ID(string selector, int sex, List<string> result)
    {
        // Prefixes the asker's sex as a marker. For example, selector ",f,m" with sex 1 becomes
        // ",1,f,m". GetID removes ",0"/",1" markers before adding a result.
        selector = "," + sex + selector;
        if (GayRegex.Match(selector).Success)
        {
            return;
        }

        // A fresh pooled HashSet per call gives each expansion its own visited set. It is returned
        // to the pool when the using block ends.
        using (HashSetPool<string>.Block(out HashSet<string> hash))
        {
            GetID(selector, hash, result);
        }
    }

    /// <summary>
    /// Rewrites a selector with every filter until nothing changes, splits '#' alternatives into
    /// recursive calls, and adds each final chain, without markers or its leading comma, to result.
    /// </summary>
    public void GetID(string selector, HashSet<string> hash, List<string> result)
    {
        string prev = selector;
        string next = string.Empty;
        // A selector already visited in this call tree is not expanded again, which stops '#'
        // recursion from revisiting the same string.
        if (hash.Contains(selector))
        {
            return;
        }

        hash.Add(selector);

        bool flag = true;
        // One pass runs every filter in turn, each acting on the output of the one before. Passes
        // repeat until a whole pass leaves the selector unchanged.
        do
        {
            next = selector;
            foreach (KeyValuePair<Regex, string> pair in RelationFilterMap)
            {
                Regex regex = pair.Key;
                Match match = regex.Match(selector);
                if (match.Success)
                {
                    // The match is taken before the replacement. Its group values fill any "$1" to
                    // "$4" text still present after Regex.Replace has run.
                    selector = regex.Replace(selector, pair.Value);

                    for (int i = 1; i < match.Groups.Count; i++)
                    {
                        selector = selector.Replace(RegexReplaceHolderMap[i], match.Groups[i].Value);
                    }
                }

                // '#' separates alternatives. Each part is expanded with the shared hash and
                // result, and flag is cleared so the combined string itself is never added.
                if (selector.IndexOf('#') > -1)
                {
                    string[] arr = selector.Split('#');
                    for (int i = 0; i < arr.Length; i++)
                    {
                        GetID(arr[i], hash, result);
                    }

                    flag = false;

                    break;
                }
            }
        } while (next != selector);

        if (flag)
        {
            // Example: ",1,f,m" left unchanged by the filters loses its ",1" and becomes ",f,m",
            // then Substring(1) adds "f,m". Every ",0" or ",1" substring is removed, wherever it
            // appears.
            string key = selector.Replace(",0", "");
            key = key.Replace(",1", "");
            // A selector made only of markers shrinks to "" here and adds nothing.
            if (key.Length > 1)
            {
                key = key.Substring(1);
                result.Add(key);
            }
        }
    }

    public void GetDataById(string id, List<string> items)
    {
        // An exact key adds every name in its entry. The other branch adds only the first name of
        // each key it finds.
        if (mGameData.RelationNameMap.ContainsKey(id))
        {
            items.AddRange(mGameData.RelationNameMap[id]);
        }
        else
        {
            // Each fallback runs only if nothing has been found so far.
            GetData(id, items);
            if (items.Count == 0)
            {
                // Second attempt: every 'o' and 'l' in the id becomes 'x'.
                id = OldLittleRegex.Replace(id, "x");
                GetData(id, items);
                if (items.Count == 0)
                {
                    // Third attempt tries the 'l' variant and the 'o' variant, so it can add names
                    // from both.
                    string res = XRegex.Replace(id, "l");
                    GetData(res, items);
                    res = XRegex.Replace(id, "o");
                    GetData(res, items);
                }
            }
        }
    }

    /// <summary>
    /// Several keys can reduce to the same chain. For example, "b&amp;o" and "b&amp;l" both strip
    /// to "b", so asking for "b" adds the first name of each.
    /// </summary>
    private void GetData(string d, List<string> res)
    {
        foreach (var pair in mGameData.RelationNameMap)
        {
            string key = pair.Key;
            if (PropertyFilter.Replace(key, "") == d)
            {
                res.Add(mGameData.RelationNameMap[key][0]);
            }
        }
    }

    /// <summary>
    /// Builds the chain as seen from the other end: steps in reverse order, each replaced by
    /// ReverseMap[step][gender marker of the step before it]. The age qualifier is swapped.
    /// </summary>
    public string ReverseRelation(string relation, int sex)
    {
        Dictionary<string, string[]> dictionary = mGameData.ReverseMap;

        var last = string.Empty;

        // "&o" becomes a trailing "&l" and "&l" becomes "&o". A chain with neither qualifier gets
        // no suffix.
        if (relation.IndexOf("&o") > -1)
        {
            last = "&l";
        }
        else if (relation.IndexOf("&l") > -1)
        {
            last = "&o";
        }

        if (!string.IsNullOrEmpty(relation))
        {
            relation = AndOldLittleRegex.Replace(relation, "");
            // Any non-zero sex counts as 1, so it is always a valid array index.
            sex = sex == 0 ? 0 : 1;
            StringBuilder stringBuilder = Custom.Util.GetStringBuilder();
            stringBuilder.Append(",").Append(sex).Append(",").Append(relation);
            string res = stringBuilder.ToString();
            // Trace for relation "f,m" and sex 1: ",1,f,m" becomes ",1,0,m" after MaleRegex, then
            // ",1,0,1" after FemaleRegex.
            res = MaleRegex.Replace(res, ",0");
            res = FemaleRegex.Replace(res, ",1");
            // The final step's marker is cut off: ",1,0,1" becomes ",1,0". After reversal each
            // step is indexed by the marker of the step before it, so the last person's marker is
            // never needed.
            res = res.Substring(0, res.LastIndexOf(","));
            List<string> list = ListPool<string>.Get();
            List<int> list2 = ListPool<int>.Get();
            List<string> list3 = ListPool<string>.Get();
            list.AddRange(relation.Split(','));
            list.Reverse();
            // Splitting ",1,0" gives "", "1", "0". The empty part parses to 0, and after the
            // reverse it sits last, beyond the end of the shorter step list.
            string[] array = res.Split(',');
            for (int i = 0; i < array.Length; i++)
            {
                if (!int.TryParse(array[i], out var num))
                {
                    num = 0;
                }

                list2.Add(num);
            }

            list2.Reverse();
            for (int j = 0; j < list.Count; j++)
            {
                // Continuing the trace: steps ["m","f"] with markers [0,1,0] give
                // ReverseMap["m"][0] and ReverseMap["f"][1]. A step missing from ReverseMap throws
                // KeyNotFoundException.
                list3.Add(dictionary[list[j]][list2[j]]);
            }

            stringBuilder.Clear();
            for (int k = 0; k < list3.Count; k++)
            {
                stringBuilder.Append(list3[k]);
                if (k != list3.Count - 1)
                {
                    stringBuilder.Append(",");
                }
            }

            // The swapped qualifier goes after the last step only.
            stringBuilder.Append(last);
            string result = stringBuilder.ToString();
            // The pooled builder and lists go back to their pools before the result is returned.
            Custom.Util.RecycleStringBuiler(stringBuilder);
            ListPool<int>.Recycle(list2);
            ListPool<string>.Recycle(list3);
            ListPool<string>.Recycle(list);
            return result;
        }

        return "";
    }

    public string GetChainByRelation(string relation)
    {
        // Example: "f,m&o" gives names for "f" and "m", joined with "的". Every step must be a key
        // in RelationNameMap or the lookup throws.
        string[] relations = relation.Split(',');
        List<string> list = new List<string>();
        for (int i = 0; i < relations.Length; i++)
        {
            string s = AndOldLittleRegex.Replace(relations[i], "");
            list.Add(mGameData.RelationNameMap[s][0]);
        }

        return string.Join("的", list);
    }

    /// <summary>
    /// Returns the first name GetDataById finds for the relation, or an empty string when nothing
    /// matches.
    /// </summary>
    public string GetRelationName(string relation)
    {
        using (ListPool<string>.Block(out var list))
        {
            GetDataById(relation, list);
            if (list.Count > 0)
            {
                return list[0];
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// Prefers the second name of the first matching entry, then the first name, then an empty
    /// string.
    /// </summary>
    public string GetRelationRespect(string relation)
    {
        using (ListPool<string>.Block(out var list))
        {
            GetDataById(relation, list);
            if (list.Count > 1)
            {
                return list[1];
            }

            if (list.Count > 0)
            {
                return list[0];
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// For each relation the target holds with a character that self does not yet know, derives
    /// self's relation by chaining relationID with each step. It then stores the relation both
    /// ways.
    /// </summary>
    public void SetRelateSocial(Character self, Character target, string relationID)
    {
        ChrSocialData selfSocialData = GetSocialData(self.ID);
        ChrSocialData targetSocialData = GetSocialData(target.ID);

        foreach (KeyValuePair<int, ChrRelation> pair in targetSocialData.RelationMap)
        {
            int key = pair.Key;

            // Self is skipped, and so are characters self already has a relation with, so existing
            // relations are never overwritten from here.
            if (self.ID == key)
            {
                continue;
            }

            if (selfSocialData.RelationMap.ContainsKey(key))
            {
                continue;
            }

            ChrRelation chrRelation = pair.Value;

            using (ListPool<string>.Block(out List<string> list))
            {
                StringBuilder stringBuilder = Custom.Util.GetStringBuilder();
                if (chrRelation.RelationList != null)
                {
                    for (int i = 0; i < chrRelation.RelationList.Count; i++)
                    {
                        string text = chrRelation.RelationList[i];
                        // Steps "b" and "g" are not chained.
                        if (text is "b" or "g")
                        {
                            continue;
                        }

                        stringBuilder.Append(",").Append(relationID).Append(",").Append(text);
                        // When relationID is "m" or "f" and the step is "s" or "d", the chain gets
                        // "&l" if self is older than that character, otherwise "&o".
                        if ((relationID == "m" || relationID == "f") && (text == "s" || text == "d"))
                        {
                            // That character must exist, since its age is read without a null
                            // check.
                            var otherChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(key);
                            if (self.GetRealAge() > otherChr.GetRealAge())
                            {
                                stringBuilder.Append("&l");
                            }
                            else
                            {
                                stringBuilder.Append("&o");
                            }
                        }

                        using (ListPool<string>.Block(out List<string> outList))
                        {
                            // Only the first ID produced for each step is kept.
                            Selector2ID(stringBuilder.ToString(), self.Gender, outList);
                            if (outList.Count > 0)
                            {
                                list.Add(outList[0]);
                            }
                        }

                        stringBuilder.Clear();
                    }
                }

                Custom.Util.RecycleStringBuiler(stringBuilder);

                if (list.Count > 0)
                {
                    int num = 0;
                    int num2 = 0;
                    // The integer overload of Random.Range excludes its maximum, so num lies
                    // between 0 and 100000. Both directions get arrays holding the same two
                    // numbers.
                    num = Random.Range(0, 100001);
                    ChrRelation selfRelation = new ChrRelation
                    {
                        RelationList = new List<string>(list),
                        Nums = new[] { num, num2 }
                    };
                    selfSocialData.RelationMap[key] = selfRelation;

                    if (self != null)
                    {
                        ChrSocialData secondChrData = GetSocialData(key);
                        ChrRelation chrRelation2 = new ChrRelation
                        {
                            RelationList = new List<string>(),
                            Nums = new[] { num, num2 }
                        };

                        for (int j = 0; j < selfRelation.RelationList.Count; j++)
                        {
                            // Each of self's new relations is reversed with self's gender and
                            // stored on the other character under self's ID, replacing any earlier
                            // entry.
                            string text2 = ReverseRelation(selfRelation.RelationList[j], self.Gender);
                            chrRelation2.RelationList.Add(text2);
                        }

                        secondChrData.RelationMap[self.ID] = chrRelation2;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Goes through GetSocialData, so a character without data gets an entry before the change.
    /// </summary>
    public void ChangeImpression(int chrID, int targetChrID, int value)
    {
        var data = GetSocialData(chrID);
        data.ChangeImpression(targetChrID, value);
    }

    public void ChangeHatred(int chrID, int targetChrID, int value, float relativeFactor)
    {
        var data = GetSocialData(chrID);
        data.ChangeHatred(targetChrID, value, relativeFactor);
    }

    public string GetImpressionName(int impression)
    {
        if (impression == 0)
        {
            return mGameData.ImpressionNames[0];
        }

        // Examples: 0 gives index 0; 1 to 20000 give index 1; 20001 gives index 2. -1 gives
        // (-2)/20000 = 0 in integer division, so also index 1. Results are clamped into the table.
        return mGameData.ImpressionNames[Mathf.Clamp((impression - 1) / 20000 + 1, 0, mGameData.ImpressionNames.Count - 1)];
    }

    public string GetHatredName(int hatred)
    {
        // Examples: 0 gives (-1)/20 = 0; 1 to 20 give index 0; 21 to 40 give index 1; 41 gives
        // index 2. Results are clamped to the last entry.
        return mGameData.HatredNames[Mathf.Clamp((hatred - 1) / 20, 0, mGameData.HatredNames.Count - 1)];
    }

    /// <summary>
    /// Shows a one-button dialog announcing the revenger. Pressing that button starts a Kill battle
    /// between the dispatched characters and the revenger.
    /// </summary>
    public void RevengePlayer(CharacterEntity revenger, CharacterEntity player, bool kill)
    {
        string text;
        // The leader is named with the localized ConstText.You rather than by name.
        if (player.TargetID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
        {
            text = Singleton<LocalizationManager>.Instance.GetText(ConstText.You);
        }
        else
        {
            text = player.GetName();
        }

        string content = Singleton<LocalizationManager>.Instance.FormatTextID("1136", revenger.GetName(), text);
        string dialogID = "Revenge_" + revenger.TargetID;
        // The button id is ignored. Only button 0 is created, at the Broadcast below.
        Action<int> callback = delegate(int id)
        {
            using (ListPool<int>.Block(out var list))
            {
                using (ListPool<int>.Block(out var list2))
                {
                    list.AddRange(SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList);
                    list2.Add(revenger.TargetID);
                    // kill true uses BattleSettings.Default and false uses BattleKillerFirst. The
                    // ally list is copied from DispatchedChrIDList, and the only enemy is the
                    // revenger.
                    BattleManager.Instance.TryPrepareBattle(BattleType.Kill, 0uL, SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.RevengeBattleID, kill ? BattleSettings.Default : BattleSettings.BattleKillerFirst, list, list2);
                }
            }
        };

        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Dialog, new DialogData
        {
            Content = content,
            DialogID = dialogID,
            Type = DialogType.Custom,
            ChrID = revenger.TargetID,
            Callback = callback,
        });
        EventDispatcher.Broadcast("Dialog.CreateNoTooltipButton", 0uL, dialogID, 0, Singleton<LocalizationManager>.Instance.GetText("1137"));
    }

    /// <summary>
    /// Offers fighting every killer or paying a price. The avenged character comes from
    /// CurrentRevengeTargetID.
    /// </summary>
    public void RevengePlayer(List<string> killers, bool kill)
    {
        var targetChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(CurrentRevengeTargetID);
        string text;
        if (targetChr.ID != SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
        {
            text = Singleton<LocalizationManager>.Instance.FormatTextID("1226", Singleton<LocalizationManager>.Instance.GetChineseNumber(killers.Count), targetChr.GetName());
        }
        else
        {
            text = Singleton<LocalizationManager>.Instance.FormatTextID("1226", Singleton<LocalizationManager>.Instance.GetChineseNumber(killers.Count), Singleton<LocalizationManager>.Instance.GetText(ConstText.You));
        }

        // killers must be non-empty, since the dialog ID uses its first element.
        string dialogID = "Revenge_" + killers[0];
        // The price scales with the leader's rank. For example, rank 2 gives prestige 30 and money
        // 6000, or 7500 when kill is true.
        int num = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader().GetRank();
        int lostPrestige = (num + 1) * 10;
        int lostMoney;
        if (!kill)
        {
            lostMoney = (num + 1) * 2000;
        }
        else
        {
            lostMoney = (num + 1) * 2500;
        }

        Action<int> callback = delegate(int id)
        {
            // Button 0 fights. Any other id pays the price.
            if (id == 0)
            {
                using (ListPool<int>.Block(out var list3))
                {
                    list3.AddRange(SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList);
                    using (ListPool<int>.Block(out var list4))
                    {
                        foreach (string item in killers)
                        {
                            // Killer names without entity data are left out of the enemy list.
                            MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(item);
                            if (entityData != null)
                            {
                                list4.Add(entityData.TargetID);
                            }
                        }

                        // Uses the same settings mapping as the single-revenger overload: kill
                        // true uses Default and false uses BattleKillerFirst.
                        BattleManager.Instance.TryPrepareBattle(BattleType.Kill, 0uL, SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.RevengeKillerBattleID, (!kill) ? BattleSettings.BattleKillerFirst : BattleSettings.Default, list3, list4);
                    }
                }
            }
            else
            {
                string content4;
                if (targetChr.ID != SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
                {
                    content4 = Singleton<LocalizationManager>.Instance.FormatTextID("1228", lostMoney.ToString(), targetChr.GetName());
                }
                else
                {
                    content4 = Singleton<LocalizationManager>.Instance.FormatTextID("1228", lostMoney.ToString(), Singleton<LocalizationManager>.Instance.GetText(ConstText.Self));
                }

                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, content4);
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, Singleton<LocalizationManager>.Instance.GetText("1234"));
                foreach (string item2 in killers)
                {
                    // Each killer entity is queued for destruction once the price is paid.
                    SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(item2, false);
                }

                SingletonMonoBehaviour<SchoolModel>.Instance.LostPrestigeByPercentage(0.05f, lostPrestige, MsgShowType.Record, -1);
                SingletonMonoBehaviour<ItemModel>.Instance.AddMoney(-lostMoney, MsgShowType.All);
            }
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Dialog, new DialogData
        {
            Content = text,
            DialogID = dialogID,
            Type = DialogType.Custom,
            ChrID = -1,
            Callback = callback,
        });
        EventDispatcher.Broadcast("Dialog.CreateNoTooltipButton", 0uL, dialogID, 0, Singleton<LocalizationManager>.Instance.GetText("1137"));
        // The pay button, id 1, is created only when the leader's money covers lostMoney, so
        // without enough money only the fight button appears.
        if (lostMoney <= SingletonMonoBehaviour<ItemModel>.Instance.GetMoney())
        {
            EventDispatcher.Broadcast("Dialog.CreateNoTooltipButton", 0uL, dialogID, 1, Singleton<LocalizationManager>.Instance.FormatTextID("1233", SingletonMonoBehaviour<ItemModel>.Instance.GetMoneyText(lostMoney)));
        }
    }

    /// <summary>
    /// Returns the pursuer's score and the target's resistance; PlayerTryToPursue succeeds when the
    /// first is at least the second. Example: appearance 30, target with one lover, impression
    /// 20000, rank 2, gender 1, opposite morals, age gap 12 give 10+30-1+20+20+25-35-17 = 52. A
    /// target with appearance 40 and rank 1 resists with 58, so the pursuit fails.
    /// </summary>
    public (int selfPoints, int confrontPoints) GetPursuePointsForLeader(Character selfChr, Character targetChr)
    {
        var targetSocialData = GetSocialData(targetChr.ID);
        var impression = targetSocialData.GetImpression(selfChr.ID);

        int selfPoints = 10 + selfChr.GetCurrentValue(CharacterPropertyType.Appearance);

        var selfSocialData = GetSocialData(selfChr.ID);
        if (selfSocialData.LoversCount > 0)
        {
            selfPoints -= selfSocialData.LoversCount;
        }

        if (targetSocialData.LoversCount > 0)
        {
            selfPoints -= targetSocialData.LoversCount;
        }

        if (selfSocialData.HasMate())
        {
            selfPoints -= 10;
        }

        if (targetSocialData.HasMate())
        {
            selfPoints -= 5;
        }

        // Impression counts in whole thousands, through integer division.
        selfPoints += (impression / 1000 + selfChr.GetRank() * 10);

        int confrontPoints = targetChr.GetCurrentValue(CharacterPropertyType.Appearance);

        if (selfChr.Gender == 1)
        {
            selfPoints += 25;
        }

        // The penalty applies only when the two morals have strictly opposite signs. A zero moral
        // value never triggers it.
        if (selfChr.GetCurrentValue(CharacterPropertyType.Moral) * targetChr.GetCurrentValue(CharacterPropertyType.Moral) < 0)
        {
            selfPoints -= 35;
        }

        int age = Mathf.Abs(targetChr.GetRealAge() - selfChr.GetRealAge());
        // Gaps below 10 cost nothing. A gap of 12 costs 17.
        if (age >= 10)
        {
            selfPoints -= (age + 5);
        }

        confrontPoints += targetChr.GetRank() * 18;

        return (selfPoints, confrontPoints);
    }

    public bool PlayerTryToPursue(int targetChrID)
    {
        Character selfChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
        Character targetChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(targetChrID);

        var points = GetPursuePointsForLeader(selfChr, targetChr);
        // A tie counts as success.
        if (points.selfPoints >= points.confrontPoints)
        {
            OnPursueSuccess(selfChr, targetChr);
            return true;
        }

        OnPursueFailed(selfChr, targetChr);
        return false;
    }

    /// <summary>
    /// Decides an NPC's pursuit and applies the outcome. With the leader as target it only opens a
    /// question dialog and returns false, and the real outcome comes from the callback.
    /// </summary>
    public bool CanNpcPursueSuccessfully(Character selfChr, Character targetChr)
    {
        bool flag = false;
        var targetSocialData = GetSocialData(targetChr.ID);

        var impression = targetSocialData.GetImpression(selfChr.ID);

        if (targetChr.ID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
        {
            // Marks the AI state as having a chaser before the dialog opens.
            Singleton<MapEntityAIManager>.Instance.mAIFlag |= AIFlag.HaveChaser;

            string content;
            if (selfChr.GetGender() == 1)
            {
                content = Singleton<LocalizationManager>.Instance.FormatTextID("1055", selfChr.GetName());
            }
            else
            {
                content = Singleton<LocalizationManager>.Instance.FormatTextID("1056", selfChr.GetName());
            }

            string dialogID = "Chase_" + selfChr.ID;

            Action<int> callback = delegate(int id)
            {
                // Button 0 accepts and runs the same success path as an NPC. Any other id applies
                // the failure records and the ChaseFailed modifier.
                if (id == 0)
                {
                    OnPursueSuccess(selfChr, targetChr);
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
                    {
                        Buttons = PromptButton.Yes,
                        Content = Singleton<LocalizationManager>.Instance.FormatTextID("1057", selfChr.GetName()),
                        YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                    });
                }
                else
                {
                    AddRecord(selfChr.ID, ConstText.EntityChaseRefused, targetChr.GetName());
                    AddRecord(targetChr.ID, ConstText.EntityChasedRefuse, selfChr.GetName());
                    selfChr.AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("ChaseFailed"), 60 * 24);
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
                    {
                        Buttons = PromptButton.Yes,
                        Content = Singleton<LocalizationManager>.Instance.FormatTextID("1058", selfChr.GetName()),
                        YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                    });
                }
            };

            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Dialog, new DialogData
            {
                Content = content,
                DialogID = dialogID,
                Type = DialogType.Custom,
                ChrID = selfChr.ID,
                DefaultBtnID = 1,
                Countdown = 30.0f,
                Callback = callback,
            });

            EventDispatcher.Broadcast("Dialog.CreateNoTooltipButton", 0uL, dialogID, 0, Singleton<LocalizationManager>.Instance.GetText(ConstText.Yes));
            EventDispatcher.Broadcast("Dialog.CreateNoTooltipButton", 0uL, dialogID, 1, Singleton<LocalizationManager>.Instance.GetText(ConstText.No));

            return false;
        }

        // Success needs an impression strictly above ChaseAgreeImpressionMin and a passed
        // WhetherToCheat roll. Then the chance grows linearly. For example, with minimum 10000,
        // factor 0.00001, base 0.1 and impression 30000, the chance is 0.3.
        if (impression > mGameData.ChaseAgreeImpressionMin && WhetherToCheat(targetChr, targetSocialData))
        {
            float num = (impression - mGameData.ChaseAgreeImpressionMin) * mGameData.ChaseAgreeImpressionFactor + mGameData.ChaseAgreeImpressionBaseRate;

            float num2 = Random.Range(0f, 1f);
            if (num2 < num)
            {
                flag = true;
            }
        }

        if (flag)
        {
            OnPursueSuccess(selfChr, targetChr);
        }
        else
        {
            OnPursueFailed(selfChr, targetChr);
        }

        return flag;
    }

    /// <summary>
    /// Makes the two characters lovers directly. Unlike OnPursueSuccess it penalises no rivals and
    /// adds no modifier; only self's impression is raised to the minimum.
    /// </summary>
    public void SetLover(Character selfChr, Character targetChr)
    {
        var selfSocialData = GetSocialData(selfChr.ID);
        var targetSocialData = GetSocialData(targetChr.ID);
        selfSocialData.SetHatred(targetChr.ID, 0);
        targetSocialData.SetHatred(selfChr.ID, 0);

        if (selfSocialData.GetImpression(targetChr.ID) < mGameData.ChaseAgreeImpressionMin)
        {
            selfSocialData.SetImpression(targetChr.ID, mGameData.ChaseAgreeImpressionMin);
        }

        selfSocialData.AddLover(targetChr);
        targetSocialData.AddLover(selfChr);
        AddRecord(selfChr.ID, "60097", targetChr.GetName());
        AddRecord(targetChr.ID, "60097", selfChr.GetName());
    }

    /// <summary>
    /// Applies a successful pursuit. Existing lovers and mates on both sides lose impression and
    /// gain a modifier, then the pair become lovers.
    /// </summary>
    public void OnPursueSuccess(Character selfChr, Character targetChr)
    {
        var selfSocialData = GetSocialData(selfChr.ID);
        var targetSocialData = GetSocialData(targetChr.ID);

        //与自身相关情敌处理
        if (selfSocialData.LoverList != null)
        {
            // Rivals are handled before AddLover below, so the new partner is not in these lists
            // unless already a lover.
            foreach (int lover in selfSocialData.LoverList)
            {
                var otherLoversSocialData = GetSocialData(lover);

                //对方存在恋人
                if (otherLoversSocialData.LoversCount > 1)
                {
                    continue;
                }

                // Lovers lose 4000 impression here. Mates, handled further down, lose 8000 and get
                // modifier "160" instead of "158".
                ChangeImpression(lover, selfChr.ID, -40 * 100);
                Character chrEntity = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(lover);
                chrEntity?.AddModifier("158", 1440);
                otherLoversSocialData.AddRecord("60104", selfChr.GetName(), targetChr.GetName());
            }
        }

        if (targetSocialData.LoverList != null)
        {
            foreach (int lover in targetSocialData.LoverList)
            {
                var otherLoversSocialData = GetSocialData(lover);

                if (otherLoversSocialData.LoversCount > 1)
                {
                    continue;
                }

                ChangeImpression(lover, targetChr.ID, -40 * 100);
                Character chrEntity = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(lover);
                chrEntity?.AddModifier("158", 1440);
                otherLoversSocialData.AddRecord("60104", targetChr.GetName(), selfChr.GetName());
            }
        }

        if (selfSocialData.HasMate())
        {
            foreach (int mate in selfSocialData.MateList)
            {
                ChangeImpression(mate, selfChr.ID, -80 * 100);
                Character chrEntity = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(mate);
                if (chrEntity != null)
                {
                    chrEntity.AddModifier("160", 1440);

                    ChrSocialData otherSocialData = GetSocialData(chrEntity.ID);
                    otherSocialData.AddRecord("60104", selfChr.GetName(), targetChr.GetName());
                }
            }
        }

        if (targetSocialData.HasMate())
        {
            foreach (int mate in targetSocialData.MateList)
            {
                ChangeImpression(mate, targetChr.ID, -80 * 100);
                Character chrEntity = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(mate);
                if (chrEntity != null)
                {
                    chrEntity.AddModifier("160", 1440);
                    var otherSocialData = GetSocialData(chrEntity.ID);
                    otherSocialData.AddRecord("60104", targetChr.GetName(), selfChr.GetName());
                }
            }
        }

        selfSocialData.SetHatred(targetChr.ID, 0);
        targetSocialData.SetHatred(selfChr.ID, 0);

        // Only the pursuer's impression of the target is raised to the minimum. The target's
        // impression of the pursuer is left as it is.
        if (selfSocialData.GetImpression(targetChr.ID) < mGameData.ChaseAgreeImpressionMin)
        {
            selfSocialData.SetImpression(targetChr.ID, mGameData.ChaseAgreeImpressionMin);
        }

        selfSocialData.AddLover(targetChr);
        targetSocialData.AddLover(selfChr);

        selfChr.AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("ChaseSuccess"), 1440);

        AddRecord(selfChr.ID, ConstText.EntityChaseAgreed, targetChr.GetName());
        AddRecord(targetChr.ID, ConstText.EntityChasedAgree, selfChr.GetName());
    }

    private void OnPursueFailed(Character selfChr, Character targetChr)
    {
        AddRecord(selfChr.ID, ConstText.EntityChaseRefused, targetChr.GetName());
        AddRecord(targetChr.ID, ConstText.EntityChasedRefuse, selfChr.GetName());

        selfChr.AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("ChaseFailed"), 60 * 24);
    }

    /// <summary>
    /// Turns two characters into mates, penalising each side's other lovers. Both characters must
    /// exist, since their names are read without null checks.
    /// </summary>
    public void Marry(int selfID, int targetID, bool withoutWitness)
    {
        var selfSocialData = GetSocialData(selfID);
        var targetSocialData = GetSocialData(targetID);
        var selfChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(selfID);
        var targetChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(targetID);

        // Nothing happens if the two are already mates on both sides. A one-sided mate link still
        // runs the full process.
        if (selfSocialData.IsMate(targetID) && targetSocialData.IsMate(selfID))
        {
            return;
        }

        if (selfSocialData.LoverList != null)
        {
            foreach (int lover in selfSocialData.LoverList)
            {
                // The partner is skipped, so only other lovers are penalised.
                if (lover == targetID)
                {
                    continue;
                }

                var otherLoversSocialData = GetSocialData(lover);

                //对方存在恋人
                if (otherLoversSocialData.LoversCount > 1)
                {
                    continue;
                }

                ChangeImpression(lover, selfID, -40 * 100);
                var chrEntity = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(lover);
                chrEntity?.AddModifier("161", 1440);
                otherLoversSocialData.AddRecord("60105", selfChr.GetName(), targetChr.GetName());
            }
        }

        if (targetSocialData.LoverList != null)
        {
            foreach (int lover in targetSocialData.LoverList)
            {
                if (lover == selfID)
                {
                    continue;
                }

                var otherLoversSocialData = GetSocialData(lover);

                if (otherLoversSocialData.LoversCount > 1)
                {
                    continue;
                }

                ChangeImpression(lover, targetID, -40 * 100);
                var chrEntity = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(lover);
                chrEntity?.AddModifier("161", 1440);
                otherLoversSocialData.AddRecord("60105", targetChr.GetName(), selfChr.GetName());
            }
        }

        selfSocialData.SetHatred(targetID, 0);
        targetSocialData.SetHatred(selfChr.ID, 0);

        // Without a witness, MateWithWitness is left unchanged. AfterLoadUserData clears it if the
        // witness character stops existing.
        if (!withoutWitness)
        {
            selfSocialData.MateWithWitness = targetID;
            targetSocialData.MateWithWitness = selfID;
        }

        // Both impressions are raised to MarryAgreeImpressionMin, unlike pursuit, which raises
        // only one side.
        if (selfSocialData.GetImpression(targetID) < mGameData.MarryAgreeImpressionMin)
        {
            selfSocialData.SetImpression(targetID, mGameData.MarryAgreeImpressionMin);
        }

        if (targetSocialData.GetImpression(selfID) < mGameData.MarryAgreeImpressionMin)
        {
            targetSocialData.SetImpression(selfID, mGameData.MarryAgreeImpressionMin);
        }

        // The lover links are removed before the mate links are added, so the pair end up as mates
        // and no longer as lovers.
        selfSocialData.RemoveLover(targetID, true);
        targetSocialData.RemoveLover(selfID, true);

        selfSocialData.AddMate(targetChr);
        targetSocialData.AddMate(selfChr);

        AddRecord(selfChr.ID, ConstText.EntityMarryAgree, targetChr.GetName());
        AddRecord(targetChr.ID, ConstText.EntityMarryAgree, selfChr.GetName());
    }

    /// <summary>
    /// Ends a lover relationship. When the leader is the one left, a one-button dialog with a
    /// 30-second countdown is shown first.
    /// </summary>
    public void Breakup(Character selfChr, Character targetChr)
    {
        if (targetChr.ID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
        {
            Singleton<MapEntityAIManager>.Instance.mAIFlag |= AIFlag.HaveBreakup;

            string content;
            string confirm;
            if (!targetChr.IsInSchool())
            {
                content = Singleton<LocalizationManager>.Instance.FormatTextID("1147", selfChr.GetName());
                confirm = Singleton<LocalizationManager>.Instance.GetText("1148");
            }
            else
            {
                content = Singleton<LocalizationManager>.Instance.FormatTextID("1166", selfChr.GetName());
                confirm = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm);
            }

            string dialogID = "Breakup_" + selfChr.ID;
            // The callback ignores the button id, so the breakup always happens once the dialog
            // returns.
            Action<int> callback = delegate(int id)
            {
                OnBreakup(selfChr, targetChr);
            };

            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Dialog, new DialogData
            {
                Content = content,
                DialogID = dialogID,
                Type = DialogType.Custom,
                ChrID = selfChr.ID,
                DefaultBtnID = 0,
                Countdown = 30.0f,
                Callback = callback,
            });

            EventDispatcher.Broadcast("Dialog.CreateNoTooltipButton", 0uL, dialogID, 0, confirm);
        }
        else
        {
            OnBreakup(selfChr, targetChr);
        }
    }

    private void OnBreakup(Character selfChr, Character targetChr)
    {
        // The Breakup modifier is applied only when both sides still listed each other as lovers.
        if (UnsetLover(selfChr, targetChr))
        {
            //发起方是领主时更新收藏
            if (selfChr.ID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
            {
                EventDispatcher.Broadcast("EntityDetail.UpdateFavor");
            }

            targetChr.AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("Breakup"), 1440);
        }
    }

    /// <summary>
    /// Removes the lover link and resets impression to 0 on each side that has it. Returns true
    /// only if both sides had it.
    /// </summary>
    public bool UnsetLover(Character selfChr, Character targetChr)
    {
        bool flag = true;
        var selfSocialData = GetSocialData(selfChr.ID);
        
        if (selfSocialData.IsLover(targetChr.ID))
        {
            selfSocialData.AddRecord(ConstText.EntitySeparate, targetChr.GetName());
            selfSocialData.RemoveLover(targetChr.ID, true);
            selfSocialData.SetImpression(targetChr.ID, 0);

        }
        else
        {
            flag = false;
        }

        var targetSocialData = GetSocialData(targetChr.ID);
        if (targetSocialData.IsLover(selfChr.ID))
        {
            targetSocialData.AddRecord(ConstText.EntitySeparate, selfChr.GetName());
            targetSocialData.RemoveLover(selfChr.ID, true);
            targetSocialData.SetImpression(selfChr.ID, 0);
        }
        else
        {
            flag = false;
        }

        return flag;
    }

    /// <summary>
    /// Ends a marriage. Passing showDialog false skips the leader's confirmation dialog and
    /// divorces immediately.
    /// </summary>
    public void Divorce(Character selfChr, Character targetChr, bool showDialog = true)
    {
        if (targetChr.ID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID && showDialog)
        {
            Singleton<MapEntityAIManager>.Instance.mAIFlag |= AIFlag.HaveDivorce;
            string content;
            string confirm;

            if (!targetChr.IsInSchool())
            {
                content = Singleton<LocalizationManager>.Instance.FormatTextID("1152", selfChr.GetName());
                confirm = Singleton<LocalizationManager>.Instance.GetText("1153");
            }
            else
            {
                content = Singleton<LocalizationManager>.Instance.FormatTextID("1164", selfChr.GetName());
                confirm = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm);
            }

            string dialogID = "Divorce_" + selfChr.ID;

            Action<int> callback = delegate(int id) { OnDivorce(selfChr, targetChr); };

            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Dialog, new DialogData
            {
                Content = content,
                DialogID = dialogID,
                Type = DialogType.Custom,
                ChrID = selfChr.ID,
                DefaultBtnID = 0,
                Countdown = 30.0f,
                Callback = callback,
            });

            EventDispatcher.Broadcast("Dialog.CreateNoTooltipButton", 0uL, dialogID, 0, confirm);
        }
        else
        {
            OnDivorce(selfChr, targetChr);
        }
    }

    private void OnDivorce(Character selfChr, Character targetChr)
    {
        // When both sides were mates, both characters get the Divorce modifier, unlike breakup,
        // where only the target does.
        if (UnsetMate(selfChr, targetChr))
        {
            if (selfChr.ID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
            {
                EventDispatcher.Broadcast("EntityDetail.UpdateFavor");
            }

            selfChr.AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("Divorce"), 1440);
            targetChr.AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("Divorce"), 1440);
        }
    }

    /// <summary>
    /// Removes the mate link and resets impression to 0 on each side that has it. Returns true only
    /// if both sides had it.
    /// </summary>
    public bool UnsetMate(Character selfChr, Character targetChr)
    {
        bool flag = true;
        var selfSocialData = GetSocialData(selfChr.ID);
        if (selfSocialData.IsMate(targetChr.ID))
        {
            selfSocialData.AddRecord(ConstText.EntityDivorce, targetChr.GetName());
            selfSocialData.RemoveMate(targetChr.ID, true);
            selfSocialData.SetImpression(targetChr.ID, 0);
        }
        else
        {
            flag = false;
        }

        var targetSocialData = GetSocialData(targetChr.ID);
        if (targetSocialData.IsMate(selfChr.ID))
        {
            targetSocialData.AddRecord(ConstText.EntityDivorce, selfChr.GetName());
            targetSocialData.RemoveMate(selfChr.ID, true);
            targetSocialData.SetImpression(selfChr.ID, 0);
        }
        else
        {
            flag = false;
        }

        return flag;
    }

    /// <summary>
    /// Checks whether a character may start wooing: it needs character info, a non-1 ChrClass, to
    /// be human and to be at least 15. It must then pass the lover-count roll, the loyalty and
    /// mourning checks, and the cheat roll.
    /// </summary>
    public bool CheckWooCommonCondition(Character character)
    {
        var characterInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrInfoByID(character.InfoID);

        if (characterInfo == null || character.ChrClass == 1)
        {
            return false;
        }

        if (!character.IsHuman())
        {
            return false;
        }

        if (character.GetRealAge() < 15)
        {
            return false;
        }

        var socialData = GetSocialData(character.ID);
        // The pass chance drops 0.25 per lover. For example, 0 lovers gives 1, 2 lovers give 0.5,
        // and 4 or more give 0, which always fails.
        float num = Mathf.Max(1f - socialData.LoversCount * 0.25f, 0f);
        if (num == 0f || Random.value > num)
        {
            return false;
        }

        if (!WantRelationshipWithOthers(character, socialData))
        {
            return false;
        }

        if (!WhetherToCheat(character, socialData))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// A proposal needs no mate, at least one lover, and no running mourning period.
    /// </summary>
    public bool CheckProposalCommonCondition(ChrSocialData socialData)
    {
        if (socialData.HasMate())
        {
            return false;
        }

        if (socialData.LoversCount == 0)
        {
            return false;
        }

        if (socialData.GetTime(SocialTimeEnum.Mourning) > SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes)
        {
            return false;
        }

        return true;
    }

    public bool WantRelationshipWithOthers(Character character, ChrSocialData socialData)
    {
        if (socialData.GetTime(SocialTimeEnum.Mourning) > SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes)
        {
            return false;
        }

        // A mourning character, or one whom DemandLoyalty holds to an existing partner, does not
        // seek new relationships.
        return !DemandLoyalty(character, socialData);
    }

    public bool DemandLoyalty(Character character, ChrSocialData socialData)
    {
        // Loyalty only binds a character that already has a lover or a mate.
        if ((socialData.LoversCount != 0 || socialData.HasMate()) && character.ContainCharacteristicFlag(CharacteristicFlags.Loyal))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Rolls whether a character takes up another partner. With no mate and no lovers the chance
    /// stays 1, which always passes because Random.value never exceeds 1.
    /// </summary>
    public bool WhetherToCheat(Character character, ChrSocialData socialData)
    {
        float cheatChance = 1f;
        if (socialData.HasMate())
        {
            // Only a leader's mate has a non-zero chance: 0.2 for Sinister or Cruel, 0.1 for
            // Cunning. A mate of anyone else gets 0.
            if (socialData.IsMate(SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID))
            {
                switch (character.Nature)
                {
                    case (int)ChrNature.Sinister:
                    case (int)ChrNature.Cruel:
                        cheatChance = 0.2f;
                        break;
                    case (int)ChrNature.Cunning:
                        cheatChance = 0.1f;
                        break;
                    default:
                        cheatChance = 0.0f;
                        break;
                }
            }
            else
            {
                cheatChance = 0.0f;
            }
        }
        else if (socialData.LoversCount > 0)
        {
            // With lovers but no mate the chances are higher: 0.3, 0.15, and 0.08 for any other
            // nature.
            switch (character.Nature)
            {
                case (int)ChrNature.Sinister:
                case (int)ChrNature.Cruel:
                    cheatChance = 0.3f;
                    break;
                case (int)ChrNature.Cunning:
                    cheatChance = 0.15f;
                    break;
                default:
                    cheatChance = 0.08f;
                    break;
            }
        }

        return Random.value <= cheatChance;
    }

    /// <summary>
    /// Every AddRecord overload goes through GetSocialData, so recording for an ID that has no
    /// entry yet creates that entry.
    /// </summary>
    public void AddRecord(int chrID, string text, bool isTextID = true)
    {
        ChrSocialData socialData = GetSocialData(chrID);
        socialData?.AddRecord(text, isTextID);
    }

    public void AddRecord(int chrID, string textID, string arg0)
    {
        ChrSocialData socialData = GetSocialData(chrID);
        socialData.AddRecord(textID, arg0);
    }

    public void AddRecord(int chrID, string textID, string arg0, string arg1)
    {
        ChrSocialData socialData = GetSocialData(chrID);
        socialData?.AddRecord(textID, arg0, arg1);
    }

    public void AddRecord(int chrID, string textID, string arg0, string arg1, string arg2)
    {
        ChrSocialData socialData = GetSocialData(chrID);
        socialData?.AddRecord(textID, arg0, arg1, arg2);
    }

    public void AddRecord(int chrID, string textID, string arg0, string arg1, string arg2, string arg3)
    {
        ChrSocialData socialData = GetSocialData(chrID);
        socialData?.AddRecord(textID, arg0, arg1, arg2, arg3);
    }
}
