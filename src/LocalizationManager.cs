/*
 * Resolves localized text by key from the current language table and builds display strings on top
 * of it: formatted messages, Chinese numerals, calendar words, generated names and the forms of
 * address characters use for one another. Init must run first, since it loads the localization
 * config and name data, picks the language with SetLanguageID and fills the placeholder map.
 * SetLanguageID swaps mLanguageData, the table that every GetText and Format call reads, and
 * resets the per-type caches in mTextMap that LoadLanguageData fills. Editing methods change
 * mLanguageData and the class ranges in mGameData in memory, and Save writes both back.
 * GenerateChineseFile reads every cached and current table to rebuild the font character list.
 */
using System;
using System.Collections.Generic;
using Custom;
using ExcelDataReader;
using LitJson;
using TMPro;
using UnityEngine;

//本地化管理器
public class LocalizationManager : Singleton<LocalizationManager> {

    /// <summary>
    /// Used by SetLanguageID and the integer-key Format overloads to report a missing language or
    /// missing text, so those calls need Init to have run.
    /// </summary>
    private ILogService mLogservice;
    /// <summary>
    /// Localization config: the language file list, per-type path templates, number units,
    /// appellation tables, placeholders and text class ranges.
    /// </summary>
    public LocalizationGameData mGameData;
    /// <summary>
    /// Surname, personal-name and monk-name pools used by the name generators.
    /// </summary>
    public NameData mNameData;
    /// <summary>
    /// Table of the active language; GetText and Format look keys up in its Map, and the editing
    /// methods write to it.
    /// </summary>
    private LanguageData mLanguageData;
    /// <summary>
    /// Index into mGameData.ConfigList that picks the language file; the per-type loaders and Save
    /// reuse it too.
    /// </summary>
    private int mlocalizationId;
    /// <summary>
    /// One dictionary per text type, indexed by the type number passed to LoadLanguageData and
    /// keyed by configKey; SetLanguageID creates 21 of them on the first call and clears them on
    /// later calls.
    /// </summary>
    private List<Dictionary<string, LanguageData>> mTextMap = new List<Dictionary<string, LanguageData>>();
    /// <summary>
    /// Maps a placeholder name to its replacement text; Init fills it with a bracketed form of each
    /// FormatParamType name, then lets the config's PlaceholderMap override entries.
    /// </summary>
    public Dictionary<string, string> FormatParamMap = new Dictionary<string, string>();

    /// <summary>
    /// Reusable argument arrays for the four- and five-argument FormatTextID overloads, so those
    /// calls don't allocate a new params array each time; Init creates them.
    /// </summary>
    private object[] FormatArgs4;
    private object[] FormatArgs5;

    private const string LocalizationConfigName = "Localizations/LocalizationConfig";
    private const string NameDataPath = "Localizations/NameData";
    private const string DefaultDataPath = "Localizations/";

    /// <summary>
    /// -1 (the default) selects language 0. The config has to be loaded before SetLanguageID,
    /// because SetLanguageID reads ConfigList to find the language file.
    /// </summary>
    public void Init(ILogService logService, int localizationId = -1) {
        mLogservice = logService;
        if (localizationId == -1) {
            localizationId = 0;
        }
        mlocalizationId = localizationId;
        mGameData = Singleton<DataManager>.Instance.Load<LocalizationGameData>(LocalizationConfigName, DataType.Game);
        mNameData = Singleton<DataManager>.Instance.Load<NameData>(NameDataPath, DataType.Game);
        SetLanguageID(mlocalizationId);
        // Walks the enum values from ENTITY up to but not including 30 and maps each name to the
        // name in square brackets, built with the string Format overload, so no language table is
        // needed for this step.
        for (FormatParamType paramType = FormatParamType.ENTITY; paramType < (FormatParamType)30; paramType++) {
            string keyName = paramType.FastToString((int)paramType);
            FormatParamMap[keyName] = Format("[{0}]", keyName);
        }
        // Entries from the config are applied after the defaults, so a config placeholder with the
        // same name replaces the bracketed default.
        foreach (KeyValuePair<string, string> kvp in mGameData.PlaceholderMap) {
            FormatParamMap[kvp.Key] = kvp.Value;
        }
        FormatArgs4 = new object[4];
        FormatArgs5 = new object[5];
    }

    /// <summary>
    /// Appends the current language's file name to dir and loads it; returns null when the current
    /// language index is beyond ConfigList.
    /// </summary>
    private LanguageData LoadLanguageData(string dir, DataType dataType = DataType.Game, ulong modID = 0) {
        if (mGameData.ConfigList.Count > mlocalizationId) {
            string fileName = mGameData.ConfigList[mlocalizationId].File;
            LanguageData languageData = DataManager.Instance.Load<LanguageData>(dir + fileName, dataType, null, modID);
            return languageData;
        }
        return null;
    }

    /// <summary>
    /// Builds the directory by putting configKey into the type's Path template, so a template
    /// "A/{0}/" with key "b" gives "A/b/", with the language file name added after it. Only non-mod
    /// loads (modID 0) that succeed are cached in mTextMap under the type and key. mTextMap[type]
    /// must already exist, which means SetLanguageID has to have run.
    /// </summary>
    public LanguageData LoadLanguageData(int type, string configKey, DataType dataType = DataType.Game, ulong modID = 0) {
        LocalizationTypeFileConfig localizationTypeFileConfig = mGameData.TypeFileConfigList[type];
        string dir = string.Format(localizationTypeFileConfig.Path, configKey);
        LanguageData languageData = LoadLanguageData(dir, dataType, modID);
        if (languageData != null && modID == 0) {
            if (mTextMap[type] == null) {
                mTextMap[type] = new Dictionary<string, LanguageData>();
            }
            mTextMap[type][configKey] = languageData;
        }
        return languageData;
    }

    /// <summary>
    /// Writes the active language table, the config and the name data as JSON into the pack
    /// directories GlobalManager returns for each name.
    /// </summary>
    public void PackGameData() {
        JsonMapper.ToJson(GlobalManager.Instance.GetPackGameDataDir("Localization"), mLanguageData, true);
        JsonMapper.ToJson(GlobalManager.Instance.GetPackGameDataDir("LocalizationConfig"), mGameData, true);
        JsonMapper.ToJson(GlobalManager.Instance.GetPackGameDataDir("NameData"), mNameData, true);
    }

    /// <summary>
    /// Reloads only the config, then reloads the current language, which also clears every per-type
    /// cache; the name data stays as it was.
    /// </summary>
    public void ReloadText() {
        mGameData = Singleton<DataManager>.Instance.Load<LocalizationGameData>(LocalizationConfigName, DataType.Game);
        SetLanguageID(mlocalizationId);
    }

    /// <summary>
    /// The id is stored even when it is out of range; in that case an error is logged and the
    /// previous mLanguageData stays active.
    /// </summary>
    public void SetLanguageID(int languageID) {
        mlocalizationId = languageID;
        if (mGameData.ConfigList.Count > languageID) {
            string fileName = DefaultDataPath + mGameData.ConfigList[languageID].File;
            mLanguageData = Singleton<DataManager>.Instance.Load<LanguageData>(fileName, DataType.Game);
        } else {
            mLogservice.LogError("语言加载出错，找不到localizationId:" + languageID);
        }
        // The caches are created once, 21 of them, and on later language changes they are emptied
        // rather than replaced, because the cached tables belong to the old language.
        if (mTextMap.Count == 0) {
            for (int i = 0; i < 21; i++) {
                Dictionary<string, LanguageData> map = new Dictionary<string, LanguageData>();
                mTextMap.Add(map);
            }
        } else {
            foreach (Dictionary<string, LanguageData> item in mTextMap) {
                item.Clear();
            }
        }
    }

    /// <summary>
    /// Reverses the order: index 0 reads TianGan[9] and index 9 reads TianGan[0], so index must be
    /// between 0 and 9.
    /// </summary>
    public string GetChineseTiangan(int index) {
        return GetText(ConstText.TianGan[9 - index]);
    }

    /// <summary>
    /// Year 1 gives stem 0 and branch 0; year 13 gives stem 12 % 10 = 2 and branch 12 % 12 = 0.
    /// Years below 1 make the modulo negative, so callers pass 1 or more.
    /// </summary>
    public string GetChineseYear(int year) {
        string tianGanStr = GetText(ConstText.TianGan[(year - 1) % 10]);
        string diZhiStr = GetText(ConstText.DiZhi[(year - 1) % 12]);
        return tianGanStr + diZhiStr;
    }

    /// <summary>
    /// Each branch spans two hours and starts at the odd hour: 23 and 0 map to branch 0, 1 and 2
    /// map to 1, and 13 maps to 14 / 2 = 7. Hour 24 returns a literal "0" instead.
    /// </summary>
    public string GetChineseHour(int hour) {
        if (hour == 24) {
            return "0";
        } else {
            return GetText(ConstText.DiZhi[((hour + 1) % 24) / 2]);
        }
    }

    /// <summary>
    /// Spells out an integer with the localized digit and unit texts; the sign is removed first and
    /// a prefix character is added at the end.
    /// </summary>
    public string GetChineseNumber(int number) {
        bool isNegative = false;
        System.Text.StringBuilder sb = Util.GetStringBuilder();
        if (number < 0) {
            isNegative = true;
            number = -number;
        }
        string result;
        // Single digits are looked up directly in the numeral table.
        if (number < 10) {
            result = GetText(ConstText.ChineseNum[number]);
        } else {
            // Digits are read from lowest to highest, and texts are pushed to tempList in reverse,
            // so the list is reversed afterwards. A nonzero digit at position index+1 gets unit
            // ChineseDigt[index] first and its numeral after. A zero digit adds the zero numeral
            // only when the lower digit's text wasn't the literal zero character, which drops
            // trailing zeros and folds runs of zeros into one. For 105: 5, then zero, then the
            // unit at index 1 and 1, which reverses to 1, unit, zero, 5. For 20: the zero is
            // skipped, giving 2 followed by unit 0.
            List<string> tempList = ListPool<string>.Get();
            int index = -1;
            string lastValue = "零";
            while (number > 0) {
                int num = number % 10;
                if (index > -1 && num != 0) {
                    string numStr1 = GetText(ConstText.ChineseDigt[index]);
                    tempList.Add(numStr1);
                }
                if (num != 0 || !lastValue.Equals("零")) {
                    string numStr2 = GetText(ConstText.ChineseNum[num]);
                    tempList.Add(numStr2);
                }
                lastValue = GetText(ConstText.ChineseNum[num]);
                number /= 10;
                index++;
            }

            for (int i = tempList.Count - 1; i >= 0; i--) {
                sb.Append(tempList[i]);
            }
            // Numbers of 10 or more always yield at least two characters here, so sb[1] is in
            // range. When the first two characters are these two specific code points, the leading
            // one is dropped.
            if (sb[0] == 19968 && sb[1] == 21313) {
                sb.Remove(0, 1);
            }
            // Both the pooled list and the pooled builder are handed back before returning; the
            // builder is recycled on both branches.
            ListPool<string>.Recycle(tempList);
            result = sb.ToString();
        }
        Util.RecycleStringBuiler(sb);
        if (isNegative) {
            result = "负" + result;
        }
        return result;
    }

    /// <summary>
    /// Zero and negative values print "0". Units are tried in list order and the first whose Value
    /// is not above number wins, so the list has to run from largest to smallest.
    /// </summary>
    public void FormatNumberWithChineseUnit(TextMeshProUGUI textUI, int number) {
        if (number <= 0) {
            textUI.SetText("0");
            return;
        }
        foreach (var item in mGameData.NumberUnitList) {
            if (number >= item.Value) {
                // Integer division cuts the result to one decimal place: with 12345 and a unit of
                // 10000, 12345 / 1000 = 12, then 12 / 10f = 1.2. Unit values below 10 would make
                // item.Value / 10 zero and the division would throw.
                float value = number / (item.Value / 10) / 10f;
                textUI.SetText(item.Format, value);
                return;
            }
        }
        textUI.SetText("{0}", number);
    }

    /// <summary>
    /// Quarter 0 gets a fixed word; any other value is spelled with GetChineseNumber.
    /// </summary>
    public string GetChineseQuarter(int quarter) {
        if (quarter == 0) {
            return "初";
        } else {
            return GetChineseNumber(quarter);
        }
    }

    /// <summary>
    /// Only ages above 10 are formatted with the spelled-out number; age 10 and below, including
    /// 10, use the fixed text.
    /// </summary>
    public string GetAgeDesc(int age) {
        if (age > 10) {
            return FormatTextID(ConstText.AgeDesc, GetChineseNumber(age));
        } else {
            return GetText(ConstText.AgeLessDesc);
        }
    }

    /// <summary>
    /// Appearance is clamped to 1..maxValue and split into bands of seven: 1–7 go to index 0, 8–14
    /// to 1, and 15 gives 14 / 7 = 2. The gendered tables need as many entries as maxValue produces
    /// bands.
    /// </summary>
    public string GetAppearanceDesc(int gender, int appearance) {
        CharacterProperty config = CharacterModel.Instance.GetPropertyInfo(CharacterPropertyType.Appearance);
        int index = (Mathf.Clamp(appearance, 1, config.maxValue) - 1) / 7;
        if (gender == (int)GenderType.Female) {
            return GetText(ConstText.FemaleAppearance[index]);
        } else {
            return GetText(ConstText.MaleAppearance[index]);
        }
    }

    /// <summary>
    /// Fills the ENTITY, Dress and Carry placeholders of the arrival template in the pooled
    /// builder. An empty string replaces any part that has no item, so no placeholder is left in
    /// the text.
    /// </summary>
    public string GetCharacterMoveDesc(Character character) {
        System.Text.StringBuilder sb = Util.GetStringBuilder();
        sb.Append(GetText(ConstText.ComeDesc));
        sb.ReplaceParam(nameof(FormatParamType.ENTITY), character.GetName());
        if (character.TryGetEquipItem((int)EquipmentPosition.Armor, out var armorItem)) {
            var dressPartStr = GetText(ConstText.DressDesc);
            dressPartStr = dressPartStr.ReplaceParam(nameof(FormatParamType.Armor), armorItem.GetName());
            sb.ReplaceParam(nameof(FormatParamType.Dress), dressPartStr);
        } else {
            sb.ReplaceParam(nameof(FormatParamType.Dress), string.Empty);
        }

        bool findWeapon = false;
        // A carried item counts only if its info can be found and its subtype is neither calabash
        // nor drum; in every other case the Carry slot is cleared below.
        if (character.TryGetEquipItem((int)EquipmentPosition.Special, out var carryItem) && ItemModel.Instance.TryGetItemInfo(carryItem.InfoID, out var carryInfo)) {
            if (carryInfo.SubType != (int)CarryType.Calabash && carryInfo.SubType != (int)CarryType.Drum) {
                var carryPartStr = GetText(ConstText.CarryDesc);
                carryPartStr = carryPartStr.ReplaceParam(nameof(FormatParamType.Weapon), carryItem.GetName());
                sb.ReplaceParam(nameof(FormatParamType.Carry), carryPartStr);
                findWeapon = true;
            }
        }
        if (!findWeapon) {
            sb.ReplaceParam(nameof(FormatParamType.Carry), string.Empty);
        }
        string ret = sb.ToString();
        Util.RecycleStringBuiler(sb);
        return ret;
    }

    /// <summary>
    /// Gender 1 takes its generation prefix from the nun map and any other value from the monk map;
    /// both draw the given name from MonkNameList. A generation missing from the map throws.
    /// </summary>
    public string GenerateMonkName(int generation, int gender) {
        if (gender == 1) {
            string generationName = mNameData.NunGenerationNameMap[generation];
            string monkName = mNameData.MonkNameList.GetRandomValue();
            return generationName + monkName;
        } else {
            string generationName = mNameData.MonkGenerationNameMap[generation];
            string monkName = mNameData.MonkNameList.GetRandomValue();
            return generationName + monkName;
        }
    }

    /// <summary>
    /// A null or empty surname is replaced with a random one, and the personal name is then
    /// appended.
    /// </summary>
    public string GenerateChineseName(int gender, string surname = null) {
        if (string.IsNullOrEmpty(surname)) {
            surname = GenerateSurname();
        }
        string firstName = GeneratePersonalName(gender);
        return surname + firstName;
    }

    public string GenerateSurname() {
        // Random.Range with int arguments excludes the upper bound, so any index of the list can
        // come up; an empty list makes the indexer throw.
        int index = UnityEngine.Random.Range(0, mNameData.SurNameList.Count);
        string surname = mNameData.SurNameList[index];
        return surname;
    }

    /// <summary>
    /// Gender 3 uses the pool of gender 0; a gender with no pool gives an empty string.
    /// </summary>
    public string GeneratePersonalName(int gender) {
        if (gender == 3) {
            gender = 0;
        }
        if (mNameData.NameMap.TryGetValue(gender, out var nameList)) {
            return nameList.GetRandomValue();
        }
        return string.Empty;
    }

    public int GetCurLanguageID() {
        return mlocalizationId;
    }

    /// <summary>
    /// Ids are looked up by their decimal string. Id -1 and unknown ids both fall back to the entry
    /// stored under key "669", which has to be in every language table.
    /// </summary>
    public string GetText(int id) {
        if (id == -1 || !mLanguageData.Map.TryGetValue(id.ToString(), out var text)) {
            return mLanguageData.Map["669"];
        }
        return text;
    }


    /// <summary>
    /// Null or empty keys and unknown keys get the same fallback entry as the integer overload.
    /// </summary>
    public string GetText(string key) {
        if (string.IsNullOrEmpty(key) || !mLanguageData.Map.TryGetValue(key, out var text)) {
            return mLanguageData.Map["669"];
        }
        return text;
    }

    /// <summary>
    /// Unlike GetText, this reports absence instead of returning the fallback text.
    /// </summary>
    public bool ContainsText(string key) {
        if (!string.IsNullOrEmpty(key) && mLanguageData.Map.ContainsKey(key)) {
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Builds the same path as the per-type loader from the type's template, configKey and the
    /// current language file, then saves to game data when modID is 0 and to the mod project
    /// otherwise. The mTextMap cache isn't updated.
    /// </summary>
    public void SaveLanguageData(int type, string configKey, LanguageData data, ulong modID = 0) {
        LocalizationTypeFileConfig localizationTypeFileConfig = mGameData.TypeFileConfigList[type];
        string dir = string.Format(localizationTypeFileConfig.Path, configKey);
        string fileName = mGameData.ConfigList[mlocalizationId].File;
        if (modID == 0) {
            DataManager.Instance.Save(dir + fileName, data, DataType.Game);
        } else {
            DataManager.Instance.Save(dir + fileName, data, DataType.ModProject, null, modID);
        }
    }

    /// <summary>
    /// Id -1 returns a fixed default string. An unknown id logs a warning and returns null, since
    /// TryGetValue leaves text at its default. A found template goes through AppendFormat, so a
    /// placeholder index beyond the given arguments throws a FormatException.
    /// </summary>
    public string Format(int formatTextID, params object[] args) {
        if (formatTextID == -1) {
            return "缺省文本";
        }
        if (mLanguageData.Map.TryGetValue(formatTextID.ToString(), out var text)) {
            var sb = Util.GetStringBuilder();
            sb.AppendFormat(text, args);
            text = sb.ToString();
            Util.RecycleStringBuiler(sb);
        } else {
            mLogservice.LogWarning($"找不到文本，id为{formatTextID}");
        }
        return text;
    }

    /// <summary>
    /// Same lookup and fallback as the params overload, with fixed string arguments so no argument
    /// array is built.
    /// </summary>
    public string Format(int formatTextID, string arg0) {
        if (formatTextID == -1) {
            return "缺省文本";
        }
        if (mLanguageData.Map.TryGetValue(formatTextID.ToString(), out var text)) {
            var sb = Util.GetStringBuilder();
            sb.AppendFormat(text, arg0);
            text = sb.ToString();
            Util.RecycleStringBuiler(sb);
        } else {
            mLogservice.LogWarning($"找不到文本，id为{formatTextID}");
        }
        return text;
    }

    public string Format(int formatTextID, string arg0, string arg1) {
        if (formatTextID == -1) {
            return "缺省文本";
        }
        if (mLanguageData.Map.TryGetValue(formatTextID.ToString(), out var text)) {
            var sb = Util.GetStringBuilder();
            sb.AppendFormat(text, arg0, arg1);
            text = sb.ToString();
            Util.RecycleStringBuiler(sb);
        } else {
            mLogservice.LogWarning($"找不到文本，id为{formatTextID}");
        }
        return text;
    }

    public string Format(int formatTextID, string arg0, string arg1, string arg2) {
        if (formatTextID == -1) {
            return "缺省文本";
        }
        if (mLanguageData.Map.TryGetValue(formatTextID.ToString(), out var text)) {
            var sb = Util.GetStringBuilder();
            sb.AppendFormat(text, arg0, arg1, arg2);
            text = sb.ToString();
            Util.RecycleStringBuiler(sb);
        } else {
            mLogservice.LogWarning($"找不到文本，id为{formatTextID}");
        }
        return text;
    }

    public string Format(int formatTextID, string arg0, string arg1, string arg2, string arg3) {
        if (formatTextID == -1) {
            return "缺省文本";
        }
        if (mLanguageData.Map.TryGetValue(formatTextID.ToString(), out var text)) {
            var sb = Util.GetStringBuilder();
            sb.AppendFormat(text, arg0, arg1, arg2, arg3);
            text = sb.ToString();
            Util.RecycleStringBuiler(sb);
        } else {
            mLogservice.LogWarning($"找不到文本，id为{formatTextID}");
        }
        return text;
    }

    public string Format(int formatTextID, string arg0, string arg1, string arg2, string arg3, string arg4) {
        if (formatTextID == -1) {
            return "缺省文本";
        }
        if (mLanguageData.Map.TryGetValue(formatTextID.ToString(), out var text)) {
            var sb = Util.GetStringBuilder();
            sb.AppendFormat(text, arg0, arg1, arg2, arg3, arg4);
            text = sb.ToString();
            Util.RecycleStringBuiler(sb);
        } else {
            mLogservice.LogWarning($"找不到文本，id为{formatTextID}");
        }
        return text;
    }

    /// <summary>
    /// Formats a literal template rather than a text id, using a pooled builder that is returned
    /// before the result goes back.
    /// </summary>
    public string Format(string text, params object[] args) {
        var sb = Util.GetStringBuilder();
        sb.AppendFormat(text, args);
        text = sb.ToString();
        Util.RecycleStringBuiler(sb);
        return text;
    }

    public string Format(string text, string arg0) {
        var sb = Util.GetStringBuilder();
        sb.AppendFormat(text, arg0);
        text = sb.ToString();
        Util.RecycleStringBuiler(sb);
        return text;
    }

    public string Format(string text, string arg0, string arg1) {
        var sb = Util.GetStringBuilder();
        sb.AppendFormat(text, arg0, arg1);
        text = sb.ToString();
        Util.RecycleStringBuiler(sb);
        return text;
    }

    public string Format(string text, string arg0, string arg1, string arg2) {
        var sb = Util.GetStringBuilder();
        sb.AppendFormat(text, arg0, arg1, arg2);
        text = sb.ToString();
        Util.RecycleStringBuiler(sb);
        return text;
    }

    /// <summary>
    /// Unlike Format, this resolves the template through GetText, so unknown or empty keys are
    /// formatted from the fallback entry and never return null.
    /// </summary>
    public string FormatTextID(string textID, params object[] args) {
        string text = GetText(textID);
        var sb = Util.GetStringBuilder();
        sb.AppendFormat(text, args);
        text = sb.ToString();
        Util.RecycleStringBuiler(sb);
        return text;
    }


    public string FormatTextID(string textID, string arg0) {
        string text = GetText(textID);
        var sb = Util.GetStringBuilder();
        sb.AppendFormat(text, arg0);
        text = sb.ToString();
        Util.RecycleStringBuiler(sb);
        return text;
    }

    public string FormatTextID(string textID, string arg0, string arg1) {
        string text = GetText(textID);
        var sb = Util.GetStringBuilder();
        sb.AppendFormat(text, arg0, arg1);
        text = sb.ToString();
        Util.RecycleStringBuiler(sb);
        return text;
    }

    public string FormatTextID(string textID, string arg0, string arg1, string arg2) {
        string text = GetText(textID);
        var sb = Util.GetStringBuilder();
        sb.AppendFormat(text, arg0, arg1, arg2);
        text = sb.ToString();
        Util.RecycleStringBuiler(sb);
        return text;
    }

    /// <summary>
    /// Fills the shared four-slot array before formatting. The array keeps the last arguments until
    /// the next call overwrites them, and concurrent callers would share it.
    /// </summary>
    public string FormatTextID(string textID, string arg0, string arg1, string arg2, string arg3) {
        string text = GetText(textID);
        var sb = Util.GetStringBuilder();
        FormatArgs4[0] = arg0;
        FormatArgs4[1] = arg1;
        FormatArgs4[2] = arg2;
        FormatArgs4[3] = arg3;

        sb.AppendFormat(text, FormatArgs4);
        text = sb.ToString();
        Util.RecycleStringBuiler(sb);
        return text;
    }

    /// <summary>
    /// Five-argument form of the shared-array path; FormatArgs5 must have been created by Init.
    /// </summary>
    public string FormatTextID(string textID, string arg0, string arg1, string arg2, string arg3, string arg4) {
        string text = GetText(textID);
        var sb = Util.GetStringBuilder();
        FormatArgs5[0] = arg0;
        FormatArgs5[1] = arg1;
        FormatArgs5[2] = arg2;
        FormatArgs5[3] = arg3;
        FormatArgs5[4] = arg4;

        sb.AppendFormat(text, FormatArgs5);
        text = sb.ToString();
        Util.RecycleStringBuiler(sb);
        return text;
    }

    /// <summary>
    /// When a social relation to the target exists, the respect title of the first relation type in
    /// the list is returned at once. Otherwise, when the target is the current leader, characters
    /// who joined the school get text "1187"; for the others an impression below 20000 gives the
    /// plain appellation and a higher one gives the surname form. All other targets use the plain
    /// appellation.
    /// </summary>
    public string GetRespect(Character self, Character target) {
        if (self == null || target == null) {
            return string.Empty;
        }
        var socialData = SocialContactModel.Instance.GetSocialData(self.ID);
        var chrRelation = socialData.GetRelation(target.ID, true);
        if (chrRelation?.RelationList != null) {
            foreach (var relationType in chrRelation.RelationList) {
                return SocialContactModel.Instance.GetRelationRespect(relationType);
            }
        } 
        if (target.ID == CharacterModel.Instance.mUserData.LeaderChrID) {
            if (self.IsJoinedSchool()) {
                return GetText("1187");
            } else {
                // This fetches the same social data as socialData above, since both use self.ID.
                var self2TargetSocialData = SocialContactModel.Instance.GetSocialData(self.ID);
                if (self2TargetSocialData.GetImpression(target.ID) < 20000) {
                    return GetRespectAppellation(self, target);
                } else {
                    return GetSurnameRespectAppellation(self, target);
                }
            }
        } else {
            return GetRespectAppellation(self, target);
        }
    }

    /// <summary>
    /// Nothing is recorded when the item info is missing or the equipment type's NPC text id is -1.
    /// The template gets the character name as {0} and the item's full name as {1}.
    /// </summary>
    public void ShowItemEquipMsg(Character character, ItemData itemData) {
        if (ItemModel.Instance.TryGetItemInfo(itemData.InfoID, out var itemInfo)) {
            var equipTypeConfig = ItemModel.Instance.GetEquipmentTypeInfo(itemInfo.GetEquipType());
            if (equipTypeConfig.NPCEquipTextID == -1) {
                return;
            }
            string text = GetText(equipTypeConfig.NPCEquipTextID);
            var sb = Util.GetStringBuilder();
            sb.AppendFormat(text, character.GetName(), itemData.GetFullName());
            RecordModel.Instance.AddRecord(CustomColor.Normal, sb.ToString());
            Util.RecycleStringBuiler(sb);
        }
    }

    /// <summary>
    /// 带姓尊称
    /// </summary>
    public string GetSurnameRespectAppellation(Character self, Character target) {
        // Despite taking the target, the prefix is always the leader surname from SchoolModel, and
        // the target's gender picks the male or female word set. ageV is self's age minus the
        // target's, so a positive value means self is older.
        if (self == null || target == null) {
            return string.Empty;
        }
        int leaderGender = target.GetGender();
        int selfGender = self.GetGender();
        int ageV = self.GetRealAge() - target.GetRealAge();
        if (leaderGender == (int)GenderType.Male) {
            // A speaker aged 14 or older uses the adult bands: 30 or more years older, 10 to 29, 0
            // to 9 (split by whether the genders match), or younger than the target. Younger
            // speakers use the child bands, at 5 or more years younger, 0 to 4 younger, or older.
            if (self.GetRealAge() >= 14) {
                if (ageV >= 30) {
                    return SchoolModel.Instance.mUserData.LeaderSurname + "小兄弟";
                } else if (ageV >= 10) {
                    return SchoolModel.Instance.mUserData.LeaderSurname + "少侠";
                } else if (ageV >= 0) {
                    if (selfGender == leaderGender) {
                        return SchoolModel.Instance.mUserData.LeaderSurname + "兄弟";
                    } else {
                        return SchoolModel.Instance.mUserData.LeaderSurname + "公子";
                    }
                } else {
                    return SchoolModel.Instance.mUserData.LeaderSurname + "大哥";
                }
            } else {
                if (ageV <= -5) {
                    return SchoolModel.Instance.mUserData.LeaderSurname + "哥哥";
                } else if (ageV <= 0) {
                    return SchoolModel.Instance.mUserData.LeaderSurname + "小哥";
                } else {
                    return SchoolModel.Instance.mUserData.LeaderSurname + "弟弟";
                }
            }
        } else {
            // The female set has no 30-year band; 10 or more years older falls straight to the
            // first word.
            if (self.GetRealAge() >= 14) {
                if (ageV >= 10) {
                    return SchoolModel.Instance.mUserData.LeaderSurname + "姑娘";
                } else if (ageV >= 0) {
                    if (selfGender == leaderGender) {
                        return SchoolModel.Instance.mUserData.LeaderSurname + "妹妹";
                    } else {
                        return SchoolModel.Instance.mUserData.LeaderSurname + "姑娘";
                    }
                } else {
                    return SchoolModel.Instance.mUserData.LeaderSurname + "姐姐";
                }
            } else {
                if (ageV <= -5) {
                    return SchoolModel.Instance.mUserData.LeaderSurname + "姐姐";
                } else if (ageV <= 0) {
                    return SchoolModel.Instance.mUserData.LeaderSurname + "小妹";
                } else {
                    return SchoolModel.Instance.mUserData.LeaderSurname + "妹妹";
                }
            }
        }
    }

    /// <summary>
    /// Older self gets the junior terms. Equal ages fall into the senior branch. Gender 0 gets the
    /// male word, any other value the female one, read from the Gender field directly rather than
    /// GetGender.
    /// </summary>
    public string GetSibling(Character self, Character target) {
        if (self == null || target == null) {
            return string.Empty;
        }
        if (self.GetRealAge() > target.GetRealAge()) {
            if (target.Gender == 0) {
                return SchoolModel.Instance.mUserData.LeaderSurname + "师弟";
            } else {
                return SchoolModel.Instance.mUserData.LeaderSurname + "师妹";
            }
        } else {
            if (target.Gender == 0) {
                return SchoolModel.Instance.mUserData.LeaderSurname + "师兄";
            } else {
                return SchoolModel.Instance.mUserData.LeaderSurname + "师姐";
            }
        }
    }

    /// <summary>
    /// Both characters fall into one of four age bands: below 14, 14–39, 40–54 and 55 or more, each
    /// split by whether the gender is female. The result is AppellationMap[self type][target
    /// type][target's ChrClass], and an empty string comes back when any level is missing or the
    /// class index is past the end of the list. For example, a 20-year-old male talking to a
    /// 60-year-old female uses YoungMale, then OldFemale, then the target's class.
    /// </summary>
    public string GetRespectAppellation(Character self, Character target) {
        if (self == null || target == null) {
            return string.Empty;
        }
        int selfGender = self.GetGender();
        int targetGender = target.GetGender();
        int selfAge = self.GetRealAge();
        int targetAge = target.GetRealAge();
        int selfAgeType;
        if (selfAge < 14) {
            selfAgeType = selfGender == (int)GenderType.Female ? (int)RespectAgeType.ChildFemale : (int)RespectAgeType.ChildMale;
        } else if (selfAge < 40) {
            selfAgeType = selfGender == (int)GenderType.Female ? (int)RespectAgeType.YoungFemale: (int)RespectAgeType.YoungMale;
        } else if (selfAge < 55) {
            selfAgeType = selfGender == (int)GenderType.Female ? (int)RespectAgeType.MiddleFemale : (int)RespectAgeType.MiddleMale;
        } else {
            selfAgeType = selfGender == (int)GenderType.Female ? (int)RespectAgeType.OldFemale : (int)RespectAgeType.OldMale;
        }
        int targetAgeType;
        if (targetAge < 14) {
            targetAgeType = targetGender == (int)GenderType.Female ? (int)RespectAgeType.ChildFemale : (int)RespectAgeType.ChildMale;
        } else if (targetAge < 40) {
            targetAgeType = targetGender == (int)GenderType.Female ? (int)RespectAgeType.YoungFemale : (int)RespectAgeType.YoungMale;
        } else if (targetAge < 55) {
            targetAgeType = targetGender == (int)GenderType.Female ? (int)RespectAgeType.MiddleFemale : (int)RespectAgeType.MiddleMale;
        } else {
            targetAgeType = targetGender == (int)GenderType.Female ? (int)RespectAgeType.OldFemale : (int)RespectAgeType.OldMale;
        }
        if (mGameData.AppellationMap.TryGetValue(selfAgeType, out var dict)
            && dict.TryGetValue(targetAgeType, out var appellationList)
            && appellationList.Count > target.ChrClass) {
            return appellationList[target.ChrClass];
        }
        return string.Empty;
    }

    /// <summary>
    /// Editor tool: reads LocalizationConfig.json, lets the user pick an Excel file, rebuilds
    /// AppellationMap from the sheet with the given name and writes the JSON back. If the file
    /// dialog is cancelled, the path is empty and nothing is written.
    /// </summary>
    public static void LoadExcelData() {
        GlobalManager.Instance.RegisterJsonExporter();
        var jsonStr = FileUtil.ReadGameText("Game/Localizations/LocalizationConfig.json");
        var localizationGameData = JsonMapper.ToObject<LocalizationGameData>(jsonStr);
        string filePath = WindowsUtil.OpenFilePanel("打开Excel文件", Application.persistentDataPath, "*.xlsx;*.xls", "Excel文件");
        if (filePath.Length > 0) {
            using (var stream = System.IO.File.Open(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite)) {
                using (var reader = ExcelReaderFactory.CreateReader(stream)) {
                    do {
                        if (reader.Name.Equals("称谓")) {
                            // The first Read skips the header row. Each data row becomes the outer
                            // key given by its position, so sheet rows must follow the order of
                            // the RespectAgeType values that GetRespectAppellation looks up.
                            reader.Read();
                            localizationGameData.AppellationMap = new Dictionary<int, Dictionary<int, List<string>>>();
                            int index = 0;
                            while (reader.Read()) {
                                Dictionary<int, List<string>> dic = new Dictionary<int, List<string>>();
                                localizationGameData.AppellationMap.Add(index, dic);
                                // Columns 1 to 8 become inner keys 0 to 7, one per age type, and
                                // each cell is split on '|' into the list that ChrClass indexes.
                                // An empty or null cell gives a list with one empty string.
                                for (int i = 0; i < 8; i++) {
                                    List<string> list = new List<string>();
                                    dic.Add(i, list);
                                    string valueStr = reader.GetString(i + 1) ?? string.Empty;
                                    string[] values = valueStr.Split('|');
                                    foreach (string value in values) {
                                        list.Add(value);
                                    }
                                }
                                index++;
                            }
                            // Only the first sheet with the matching name is read; the do/while
                            // moves through the sheets until it is found or they run out.
                            break;
                        }
                    } while (reader.NextResult());
                }
            }
            JsonMapper.ToJson(FileUtil.GameDataDir + "Game/Localizations/LocalizationConfig.json", localizationGameData, false, true);
        }
    }

    /// <summary>
    /// The difference is self's age minus the target's, so 10 or more means self is at least ten
    /// years older.
    /// </summary>
    public string GetRudeAppellation(Character self, Character target) {
        if (self == null || target == null) {
            return string.Empty;
        }
        int friendlyValue = self.GetRealAge() - target.GetRealAge();
        int targetGender = target.GetGender();
        int selfGender = self.GetGender();

        return GetRudeAppellation(friendlyValue, selfGender, targetGender);
    }

    /// <summary>
    /// Male targets get a stronger word when the speaker is ten or more years older. For female
    /// targets of smaller age gaps, the word depends on whether the speaker has the same gender.
    /// </summary>
    private string GetRudeAppellation(int ageDValue, int selfGender, int targetGender) {
        if (targetGender == (int)GenderType.Male) {
            if (ageDValue >= 10) {
                return "小王八蛋";
            } else {
                return "小子";
            }
        } else {
            if (ageDValue >= 10) {
                return "小娘皮";
            } else {
                if (selfGender == targetGender) {
                    return "小贱人";
                } else {
                    return "臭娘们";
                }
            }
        }
    }

    /// <summary>
    /// Any gender value not handled below uses the male tables, because Male and default share one
    /// case. The class picks the row and the age band picks the column, and the thresholds differ
    /// by row.
    /// </summary>
    public string GetSelfPoliteAppellation(Character character) {
        if (character == null) {
            return string.Empty;
        }
        int gender = character.GetGender();
        int age = character.GetRealAge();
        CharacterClass characterClass = (CharacterClass)character.ChrClass;
        switch ((GenderType)gender) {
        case GenderType.Male:
        default: {
            switch (characterClass) {
            case CharacterClass.Bonze:
                if (age < 18) return GetText(ConstText.MaleSelfPolite[0][0]);
                else if (age < 50) return GetText(ConstText.MaleSelfPolite[0][1]);
                else return GetText(ConstText.MaleSelfPolite[0][2]);
            case CharacterClass.Taoist:
                if (age < 18) return GetText(ConstText.MaleSelfPolite[1][0]);
                else if (age < 50) return GetText(ConstText.MaleSelfPolite[1][1]);
                else return GetText(ConstText.MaleSelfPolite[1][2]);
            case CharacterClass.Scholar:
                if (age < 30) return GetText(ConstText.MaleSelfPolite[2][0]);
                else return GetText(ConstText.MaleSelfPolite[2][1]);
            default: {
                if (age < 14) return GetText(ConstText.MaleSelfPolite[3][0]);
                else if (age < 50) return GetText(ConstText.MaleSelfPolite[3][1]);
                else return GetText(ConstText.MaleSelfPolite[3][2]);
            }
            }
        }
        // The female Taoist row has one entry that ignores age; the other female rows split at 50,
        // or at 24 and 50.
        case GenderType.Female: {
            switch (characterClass) {
            case CharacterClass.Bonze:
                if (age < 50) return GetText(ConstText.FemaleSelfPolite[0][0]);
                else return GetText(ConstText.FemaleSelfPolite[0][1]);
            case CharacterClass.Taoist:
                return GetText(ConstText.FemaleSelfPolite[1][0]);
            default: {
                if (age < 24) return GetText(ConstText.FemaleSelfPolite[2][0]);
                else if (age < 50) return GetText(ConstText.FemaleSelfPolite[2][1]);
                else return GetText(ConstText.FemaleSelfPolite[2][2]);
            }
            }
        }
        }
    }

    /// <summary>
    /// Same layout as the polite form, with its own age thresholds, ranging from 20/40 for the
    /// default male row to 50 for Bonze.
    /// </summary>
    public string GetSelfRudeAppellation(Character character) {
        if (character == null) {
            return string.Empty;
        }
        int gender = character.GetGender();
        int age = character.GetRealAge();
        CharacterClass characterClass = (CharacterClass)character.ChrClass;
        switch ((GenderType)gender) {
        case GenderType.Male:
        default: {
            switch (characterClass) {
            case CharacterClass.Bonze:
                if (age < 50) return GetText(ConstText.MaleSelfRude[0][0]);
                else return GetText(ConstText.MaleSelfRude[0][1]);
            case CharacterClass.Taoist:
                if (age < 30) return GetText(ConstText.MaleSelfRude[1][0]);
                else return GetText(ConstText.MaleSelfRude[1][1]);
            case CharacterClass.Scholar:
                if (age < 50) return GetText(ConstText.MaleSelfRude[2][0]);
                else return GetText(ConstText.MaleSelfRude[2][1]);
            default: {
                if (age < 20) return GetText(ConstText.MaleSelfRude[3][0]);
                else if (age < 40) return GetText(ConstText.MaleSelfRude[3][1]);
                else return GetText(ConstText.MaleSelfRude[3][2]);
            }
            }
        }
        case GenderType.Female: {
            switch (characterClass) {
            case CharacterClass.Bonze:
                if (age < 50) return GetText(ConstText.FemaleSelfRude[0][0]);
                else return GetText(ConstText.FemaleSelfRude[0][1]);
            case CharacterClass.Taoist:
                return GetText(ConstText.FemaleSelfRude[1][0]);
            default: {
                if (age < 20) return GetText(ConstText.FemaleSelfRude[2][0]);
                else if (age < 40) return GetText(ConstText.FemaleSelfRude[2][1]);
                else return GetText(ConstText.FemaleSelfRude[2][2]);
            }
            }
        }
        }
    }

    /// <summary>
    /// Indexes the config list directly, so an out-of-range index throws.
    /// </summary>
    public string GetIndexPlaceholder(int index) {
        return mGameData.IndexPlaceholders[index];
    }

    /// <summary>
    /// The config stores text keys per record type, and they are resolved through GetText with its
    /// usual fallback.
    /// </summary>
    public string GetRecordTitle(int type) {
        return GetText(mGameData.RecordTitles[type]);
    }

    /// <summary>
    /// Adds or overwrites the entry in the active table only. Sorting by key is on by default;
    /// batch edits can pass false and call SortLanguageData once at the end.
    /// </summary>
    public void SetText(int id, string content, bool sort = true) {
        string key = id.ToString();
        mLanguageData.Map[key] = content;
        if (sort) {
            Util.SortDictionaryByKeyASC(mLanguageData.Map);
        }
    }

    public void SortLanguageData() {
        Util.SortDictionaryByKeyASC(mLanguageData.Map);
    }

    public void RemoveText(int textID) {
        string key = textID.ToString();
        mLanguageData.Map.Remove(key);
    }

    /// <summary>
    /// The text is moved only when GetText(targetID) returns an empty string. The source text is
    /// copied under the target id, then the source key is deleted, and true is returned.
    /// </summary>
    public bool ModifyTextID(int srcID, int targetID) {
        bool valid = false;
        string targetText = GetText(targetID);
        if (string.IsNullOrEmpty(targetText)) {
            string sourceText = GetText(srcID);
            SetText(targetID, sourceText);
            RemoveText(srcID);
            valid = true;
        }
        return valid;
    }

    /// <summary>
    /// The new class starts right after the last class in the list, with room for 10000 ids and an
    /// ID taken from the incremented MaxID. The list must not be empty, because the last element is
    /// read.
    /// </summary>
    public void AddClass() {
        var lastclassConfig = mGameData.ClassConfigList[mGameData.ClassConfigList.Count - 1];
        LocalizationClassConfig classConfig = new LocalizationClassConfig();
        classConfig.ID = ++mGameData.MaxID;
        classConfig.Name = "";
        classConfig.StartIndex = lastclassConfig.StartIndex + lastclassConfig.Capacity;
        classConfig.Capacity = 10000;
        mGameData.ClassConfigList.Add(classConfig);
    }

    /// <summary>
    /// Updates the class in place and then re-sorts the list by StartIndex, so after this call the
    /// same index can point to a different class; the returned reference still points to the edited
    /// one.
    /// </summary>
    public LocalizationClassConfig SetClass(int index, string name, int startIndex, int capacity) {
        LocalizationClassConfig classConfig = null;
        if (mGameData.ClassConfigList.Count > index) {
            classConfig = mGameData.ClassConfigList[index];
            classConfig.Name = name;
            classConfig.StartIndex = startIndex;
            classConfig.Capacity = capacity;
            mGameData.ClassConfigList.Sort((x, y) => x.StartIndex.CompareTo(y.StartIndex));
        }
        return classConfig;
    }

    public List<LocalizationClassConfig> GetClassConfigList() {
        return mGameData.ClassConfigList;
    }

    public LocalizationClassConfig GetClassConfigByIndex(int index) {
        return mGameData.ClassConfigList[index];
    }

    public int GetClassCount() {
        return mGameData.ClassConfigList.Count;
    }

    /// <summary>
    /// Scans every id in the class range and appends the ones that have text, in id order, without
    /// clearing result first. It returns searchID's position in result, or 0 when the id isn't in
    /// the range or has no text. For a class starting at 100 where only 101 and 103 have text,
    /// searchID 103 returns 1.
    /// </summary>
    public int GetTextsByClassIndex(int classIndex, List<KeyValuePair<int, string>> result, int searchID) {
        int searchIndex = 0;
        if (mGameData.ClassConfigList.Count > classIndex) {
            var classConfig = mGameData.ClassConfigList[classIndex];
            for (int i = classConfig.StartIndex, maxId = classConfig.StartIndex + classConfig.Capacity; i < maxId; i++) {
                string key = i.ToString();
                if (mLanguageData.Map.TryGetValue(key, out var str)) {
                    if (searchID == i) {
                        searchIndex = result.Count;
                    }
                    result.Add(new KeyValuePair<int, string>(i, str));
                }
            }
        }

        return searchIndex;
    }

    /// <summary>
    /// Ranges are half-open, StartIndex up to but not including StartIndex + Capacity. A list is
    /// returned because ranges can overlap, so an id may belong to several classes or to none.
    /// </summary>
    public List<int> GetClassByTextID(int textID) {
        List<int> result = new List<int>();
        for (int i = 0; i < mGameData.ClassConfigList.Count; i++) {
            var classConfig = mGameData.ClassConfigList[i];
            if (classConfig.StartIndex <= textID && classConfig.StartIndex + classConfig.Capacity > textID) {
                result.Add(i);
            }
        }
        return result;
    }

    public LocalizationClassConfig GetClassConfigByID(int classID) {
        LocalizationClassConfig ret = null;
        for (int i = 0; i < mGameData.ClassConfigList.Count; i++) {
            var classConfig = mGameData.ClassConfigList[i];
            if (classConfig.ID == classID) {
                ret = classConfig;
                break;
            }
        }
        return ret;
    }

    /// <summary>
    /// Returns -1 when no class has that ID, because IndexOf is then given null.
    /// </summary>
    public int GetClassConfigIndexByID(int classID) {
        LocalizationClassConfig classConfig = GetClassConfigByID(classID);
        return mGameData.ClassConfigList.IndexOf(classConfig);
    }

    /// <summary>
    /// Writes the active language file and the config; the per-type tables and the name data aren't
    /// saved here.
    /// </summary>
    public void Save() {
        Singleton<DataManager>.Instance.Save(DefaultDataPath + mGameData.ConfigList[mlocalizationId].File, mLanguageData, DataType.Game);
        Singleton<DataManager>.Instance.Save(LocalizationConfigName, mGameData, DataType.Game);
    }

    /// <summary>
    /// Gathers every character outside ASCII from the per-type tables cached since the last
    /// language change, including two levels of ChildMap, from the active table and from relation
    /// names. It also adds every character of the surnames and personal names and the printable
    /// ASCII range 33–126. Tables that haven't been loaded through LoadLanguageData since the last
    /// SetLanguageID aren't covered.
    /// </summary>
    public void GenerateChineseFile() {
        Dictionary<char, byte> charDict = new Dictionary<char, byte>();
        foreach (var textMap in mTextMap) {
            foreach (var data in textMap) {
                LanguageData languageData = data.Value;
                if (languageData.Map != null) {
                    foreach (var item in languageData.Map) {
                        for (int i = 0; i < item.Value.Length; i++) {
                            var c = item.Value[i];
                            if (c > 127) {
                                charDict[c] = 0;
                            }
                        }
                    }
                }
                if (languageData.ChildMap != null) {
                    foreach (var childMap in languageData.ChildMap) {
                        var languageData2 = childMap.Value;
                        foreach (var item2 in languageData2.Map) {
                            for (int i = 0; i < item2.Value.Length; i++) {
                                var c = item2.Value[i];
                                if (c > 127) {
                                    charDict[c] = 0;
                                }
                            }
                        }
                        if (languageData2.ChildMap != null) {
                            foreach (var childMap2 in languageData2.ChildMap) {
                                var languageData3 = childMap2.Value;
                                foreach (var item3 in languageData3.Map) {
                                    for (int i = 0; i < item3.Value.Length; i++) {
                                        var c = item3.Value[i];
                                        if (c > 127) {
                                            charDict[c] = 0;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        foreach (var item in mLanguageData.Map) {
            for (int i = 0; i < item.Value.Length; i++) {
                var c = item.Value[i];
                if (c > 127) {
                    charDict[c] = 0;
                }
            }
        }

        foreach (var item in SingletonMonoBehaviour<SocialContactModel>.Instance.mGameData.RelationNameMap) {
            foreach (var item2 in item.Value) {
                for (int i = 0; i < item2.Length; i++) {
                    var c = item2[i];
                    if (c > 127) {
                        charDict[c] = 0;
                    }
                }
            }
        }
        foreach (var item in mNameData.SurNameList) {
            for (int i = 0; i < item.Length; i++) {
                charDict[item[i]] = 0;
            }
        }
        foreach (var item in mNameData.NameMap) {
            foreach (var item2 in item.Value) {
                for (int i = 0; i < item2.Length; i++) {
                    charDict[item2[i]] = 0;
                }
            }
        }
        for (int i = 33; i < 127; i++) {
            charDict[(char)i] = 0;
        }
        // The existing file is a comma-separated list of hex code points; it is copied as-is, and
        // its entries go into cache so only new code points are appended.
        HashSet<string> cache = new HashSet<string>();
        var sb = Util.GetStringBuilder();
        string prefix = System.IO.File.ReadAllText(Application.dataPath + "/TextMesh Pro/Fonts/Chinese Characters Common.txt");
        sb.Append(prefix);
        var arr = prefix.Split(',');
        foreach (var item in arr) {
            cache.Add(item);
        }
        foreach (var item in charDict) {
            // Uppercase hex without padding, matching the file's format, so that the cache lookup
            // finds codes already listed.
            string num = ((int)item.Key).ToString("X");
            if (!cache.Contains(num)) {
                sb.Append(",").Append(num);
            }
        }
        // Two fixed entries are appended after the collected ones, and the whole list then
        // replaces the file.
        sb.Append(",20").Append(",3000");
        System.IO.File.WriteAllText(Application.dataPath + "/TextMesh Pro/Fonts/Chinese Characters Common.txt", sb.ToString());
        Util.RecycleStringBuiler(sb);
    }
}
