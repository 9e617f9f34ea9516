/*
 * Defines the books that teach a knowledge skill and the skill definition itself, with its editor
 * tree, text and display helpers. Each book's content texts are stored in a child language entry
 * of the skill, keyed by the book's item ID. The book's ContentTexts list holds the text keys, in
 * order, and NextTextID supplies each new key. The requirement and book text builders look up
 * other skills and items through KnowledgeModel and ItemModel. They take pooled string builders
 * and recycle each one after reading its text.
 */
using System.Collections.Generic;
using System.Text;

// 知识属性
public class KnowledgeBook
{
    /// <summary>
    /// Also the key of this book's child language entry and the value that ContainBookInfoID and
    /// GetBookText match against.
    /// </summary>
    public string InfoID;  // 物品ID
    /// <summary>
    /// MinLvl and MaxLvl are shown as the "MinLvl~MaxLvl级" range in GetBookText.
    /// </summary>
    public int MinLvl;
    public int MaxLvl;

    // 在最小与最大等级中的增长比例, 其余地方都是1.0
    public float Factor;
    // 书中内容文本集合，List中为TextMap中的Key
    public List<string> ContentTexts;
    /// <summary>
    /// Counter for the next book text key. It only grows, so a key freed by removal is never
    /// reused.
    /// </summary>
    public int NextTextID;
}

/// <summary>
/// Definition of one knowledge skill. Localized name, description and book texts are kept in
/// mLanguageData, which is saved separately from this object.
/// </summary>
public class KnowledgeSkillInfo : ITreeViewData
{
    public string ID;
    public ulong ModID;
    /// <summary>
    /// 对应技能书信息
    /// </summary>
    public List<KnowledgeBook> KnowledgeBooks;
    /// <summary>
    /// 前置属性
    /// </summary>
    public Dictionary<string, SkillPrerequisite> PrerequisiteMap;
    /// <summary>
    /// 每50级知识触发武学
    /// </summary>
    public string TriggerID;
    /// <summary>
    /// 可传数最大等级
    /// </summary>
    public int MaxTeachLevel;
    /// <summary>
    /// KnowledgeSkillData.GetMaxTeachableLevel returns 0 while favor is below this value.
    /// </summary>
    public int RequiredFavor;
    /// <summary>
    /// Each full FavorFactor of favor above RequiredFavor adds 50 teachable levels. A value of zero
    /// or less skips that formula and caps teaching only by MaxTeachLevel and the teacher's level.
    /// </summary>
    public int FavorFactor;
    /// <summary>
    /// 用于编辑器展示
    /// </summary>
    public string Catalog;

    private LanguageData mLanguageData;

    #region ITreeViewData

    public string GetID()
    {
        return ID;
    }

    public TreeViewData Convert()
    {
        return TreeViewData.Get(this, false, TreeViewAttributes.None);
    }

    public string GetText()
    {
        return GetName();
    }

    public bool CanAddData(TreeViewData treeViewData)
    {
        return true;
    }

    #endregion

    #region Language

    public LanguageData GetLanguageData()
    {
        return mLanguageData;
    }

    public void SetLanguageData(LanguageData data)
    {
        mLanguageData = data;
    }

    public string GetName()
    {
        // Needs SetLanguageData to have been called first. A null language object throws here.
        return mLanguageData.GetText("Name");
    }

    public string GetDesc()
    {
        return mLanguageData.GetText("Desc");
    }

    // 添加技能书的文本
    public void AddBookContent(KnowledgeBook knowledgeBook, string text)
    {
        // Book texts are stored per book item ID, in child language entries.
        mLanguageData.ChildMap ??= new Dictionary<string, LanguageData>();
        if (mLanguageData.ChildMap.TryGetValue(knowledgeBook.InfoID, out var bookLanguageData) == false)
        {
            bookLanguageData = new LanguageData() { ID = knowledgeBook.InfoID, Type = (int)LocalizationType.Knowledge, Map = new Dictionary<string, string>() };
            mLanguageData.ChildMap[knowledgeBook.InfoID] = bookLanguageData;
        }

        // The key is the counter's current value. For example, a book with NextTextID 3 stores its
        // text under "3", appends "3" to ContentTexts and then moves the counter to 4.
        var key = knowledgeBook.NextTextID.ToString();
        bookLanguageData.Map[key] = text;
        knowledgeBook.ContentTexts ??= new List<string>();
        knowledgeBook.ContentTexts.Add(key);
        knowledgeBook.NextTextID++;
    }

    public void RemoveBookContent(KnowledgeBook knowledgeBook, int index)
    {
        // An index outside the list changes nothing.
        if (index >= 0 && index < knowledgeBook.ContentTexts.Count)
        {
            var key = knowledgeBook.ContentTexts[index];
            if (mLanguageData.ChildMap.TryGetValue(knowledgeBook.InfoID, out var bookLanguageData))
            {
                bookLanguageData.Map?.Remove(key);
                // The key is removed from the list only when the book has a language entry.
                knowledgeBook.ContentTexts.RemoveAt(index);
                if (knowledgeBook.ContentTexts.Count == 0)
                {
                    // An empty list is stored as null, which AddBookContent recreates when needed.
                    knowledgeBook.ContentTexts = null;
                }
            }
        }
    }

    public void SetBookContent(string bookID, string textID, string value)
    {
        // Only an existing child entry is updated. This never creates one, so AddBookContent must
        // already have run for the book.
        if (mLanguageData.ChildMap != null && mLanguageData.ChildMap.TryGetValue(bookID, out var bookLanguageData))
        {
            bookLanguageData.Map[textID] = value;
        }
    }

    public string GetBookContent(string bookID, string textID)
    {
        // Returns an empty string when the child map, the book entry or the text key is missing.
        if (mLanguageData.ChildMap != null && mLanguageData.ChildMap.TryGetValue(bookID, out var bookLanguageData) && bookLanguageData.Map.TryGetValue(textID, out var text))
        {
            return text;
        }
        return string.Empty;
    }

    #endregion

    public string GetRequirementsText()
    {
        // The text is read before the builder is recycled at the end, because a recycled builder
        // may be handed out again.
        var sb = Custom.Util.GetStringBuilder();
        if (PrerequisiteMap != null && PrerequisiteMap.TryGetValue("KnowledgeLevel", out var data))
        {
            var builder = Custom.Util.GetStringBuilder();
            // Keys are skill IDs and values are the required levels. IDs that resolve to no skill
            // are skipped without notice, so a stale prerequisite simply disappears from the text.
            foreach (var kv in data.DataMap)
            {
                var knowledgeName = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(kv.Key)?.GetName();
                if (knowledgeName != null)
                {
                    builder.Append(knowledgeName).Append(CompareType.GreaterOrEqual.GetString()).Append(kv.Value.ToString());
                    builder.Append("，");
                }
            }
            if (builder.Length > 0)
            {
                // Drops the trailing separator.
                builder.Remove(builder.Length - 1, 1);
                // For two skills this gives one bulleted, indented line such as
                // "·<indent=1em>A≥100，B≥50</indent>", where each "≥" stands for the text of
                // CompareType.GreaterOrEqual.
                sb.AppendFormat("·<indent=1em>{0}</indent>", builder.ToString());
            }

            Custom.Util.RecycleStringBuiler(builder);
        }

        if (PrerequisiteMap != null && PrerequisiteMap.TryGetValue("KnowledgeLimit", out var knowledgeLimitData))
        {
            var builder = Custom.Util.GetStringBuilder();
            // Only the names of the limiting skills are listed. The values stored in this map are
            // not shown.
            foreach (var kv in knowledgeLimitData.DataMap)
            {
                var knowledgeSkillInfo = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(kv.Key);
                if (knowledgeSkillInfo != null)
                {
                    builder.Append(knowledgeSkillInfo.GetName());
                    builder.Append("、");
                }
            }
            if (builder.Length > 0)
            {
                if (sb.Length > 0)
                {
                    sb.Append("\n");
                }
                // Drops the trailing "、" separator.
                builder.Remove(builder.Length - 1, 1);
                // Starts on a new line only when a level requirement was already written above.
                sb.Append(Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.PracticeLimit, builder.ToString()));
            }
            Custom.Util.RecycleStringBuiler(builder);
        }

        var result = sb.ToString();
        Custom.Util.RecycleStringBuiler(sb);
        return result;
    }

    public string GetBookText()
    {
        var sb = Custom.Util.GetStringBuilder();
        if (KnowledgeBooks != null)
        {
            foreach (var knowledgeBook in KnowledgeBooks)
            {
                // Books whose item ID resolves to no item are left out of the text.
                if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(knowledgeBook.InfoID, out var itemInfo))
                {
                    // Whether the player has collected the book decides if the grey "not
                    // collected" tag is added after the level range.
                    if (SingletonMonoBehaviour<KnowledgeModel>.Instance.HasCollectKnowledgeBook(knowledgeBook.InfoID))
                    {
                        sb.AppendFormat("{0}：{1}~{2}级", itemInfo.GetText("Name"), knowledgeBook.MinLvl.ToString(), knowledgeBook.MaxLvl.ToString()).Append("\n");
                    }
                    else
                    {
                        sb.AppendFormat("{0}：{1}~{2}级<color=#808080>（未收藏）</color>", itemInfo.GetText("Name"), knowledgeBook.MinLvl.ToString(), knowledgeBook.MaxLvl.ToString()).Append("\n");
                    }
                }
            }
        }
        // With no books, or none that resolve to an item, the result is an empty string.
        string result = string.Empty;
        if (sb.Length > 0)
        {
            result = sb.ToString();
        }
        Custom.Util.RecycleStringBuiler(sb);
        return result;
    }

    public void RemovePrerequisite(string key)
    {
        if (PrerequisiteMap != null)
        {
            PrerequisiteMap.Remove(key);
            // An empty map becomes null, so it is saved as absent.
            if (PrerequisiteMap.Count == 0)
            {
                PrerequisiteMap = null;
            }
        }
    }

    public bool ContainBookInfoID(string infoID)
    {
        // A linear scan by item ID. It returns false when the skill has no books.
        if (KnowledgeBooks != null)
        {
            foreach (var item in KnowledgeBooks)
            {
                if (item.InfoID == infoID)
                {
                    return true;
                }
            }
        }
        return false;
    }
}
