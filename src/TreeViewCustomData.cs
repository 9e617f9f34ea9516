/*
 * Builds the contents of a two-level UIWidgets tree view, with catalog nodes at the root and entry
 * nodes beneath them, for one kind of game or mod data chosen by TreeViewCustomItemType. On its
 * first call, UpdateData sets up the tree and the node pools. On every call it takes two pooled
 * catalog-name-to-index dictionaries and hands off to one per-type builder. That builder reads a
 * model singleton, filters entries by ModManager.CurModID and files each entry under a catalog
 * node found or created through those dictionaries. GetCatalogNode and GetSubNode reuse nodes that
 * Clear pushed onto two stacks, and UpdateData finally closes the batched updates, sets the sort
 * comparison and picks a selection.
 */
using Custom.Distribution;
using System.Collections.Generic;
using UIWidgets;
using UnityEngine;
using UnityEngine.Serialization;

public class TreeViewCustomData : MonoBehaviour
{
    /// <summary>
    /// Values serialized under the name "tree" load into this field.
    /// </summary>
    [FormerlySerializedAs("tree")]
    [SerializeField]
    protected TreeViewCustom TreeView;

    /// <summary>
    /// This is the same list object that is assigned to TreeView.Nodes on the first UpdateData, so
    /// appending here adds root-level nodes to the tree. Each element is a catalog node whose child
    /// list holds the entries.
    /// </summary>
    private ObservableList<TreeNode<ITreeViewCustomItem>> Nodes;

    /// <summary>
    /// Catalog nodes handed back by Clear. A reused one keeps its child list and that list's
    /// Comparison, so GetCatalogNode only resets its item and flags.
    /// </summary>
    private Stack<TreeNode<ITreeViewCustomItem>> CatalogNodePool;
    /// <summary>
    /// Entry nodes handed back by Clear or RecycleSubNode, popped again by GetSubNode.
    /// </summary>
    private Stack<TreeNode<ITreeViewCustomItem>> SubNodePool;

    // <目录名, 索引>
    private Dictionary<string, int> CatalogMap;
    /// <summary>
    /// Same shape as CatalogMap, but for catalogs of mod entries (ModID not 0). A game catalog and
    /// a mod catalog with the same name therefore become two separate root nodes. Both maps are
    /// pooled dictionaries that are valid only while UpdateData runs, between Get and Recycle.
    /// </summary>
    private Dictionary<string, int> ModCatalogMap;

    /// <summary>
    /// 刷新数据
    /// </summary>
    public void UpdateData(TreeViewCustomItemType type, object selectID = null, bool showGameData = true, bool initDefaultNode = true)
    {
        // A null Nodes marks the first call. The tree is initialized for the type passed then, and
        // later calls reuse the same list and pools whatever type they pass.
        if (TreeView.Nodes == null)
        {
            TreeView.Init();
            TreeView.InitTree(type);
            
            Nodes = new ObservableList<TreeNode<ITreeViewCustomItem>>();
            TreeView.Nodes = Nodes;
            
            // The pools are created together with the list, so they exist from the first
            // UpdateData onward.
            CatalogNodePool = new Stack<TreeNode<ITreeViewCustomItem>>();
            SubNodePool = new Stack<TreeNode<ITreeViewCustomItem>>();
        }
        
        // The maps start empty on each call, and each stores Nodes.Count at the moment a catalog
        // is appended, which is that catalog's position in Nodes. Root nodes left from an earlier
        // call are not removed here and are not in the maps; Clear is what empties the tree and
        // fills the pools.
        CatalogMap = DictionaryPool<string, int>.Get();
        ModCatalogMap = DictionaryPool<string, int>.Get();

        // Stays null unless a builder finds an entry whose key equals selectID.
        TreeNode<ITreeViewCustomItem> newSelectNode = null;

        // 增加节点
        TreeView.Nodes.BeginUpdate();
        // 添加default目录
        if (initDefaultNode)
        {
            TreeNode<ITreeViewCustomItem> defaultCatalog = GetCatalogNode(new TreeViewCustomCatalog(type, "default", true, ModManager.CurModID != 0));
            // The default catalog counts as a mod catalog whenever a mod is active, and its index
            // goes into the matching map. Later entries with catalog "default" join it only from
            // the same side. For example, with CurModID 4 it is reachable only through
            // ModCatalogMap, so a game entry with catalog "default" creates a second "default"
            // node through CatalogMap.
            if (ModManager.CurModID != 0)
            {
                ModCatalogMap["default"] = Nodes.Count;
            }
            else
            {
                CatalogMap["default"] = Nodes.Count;
            }
            Nodes.Add(defaultCatalog);
        }
        
        // Exactly one builder runs, and a type with no case adds nothing beyond the optional
        // default catalog. Most builders receive selectID through "as string", so a non-string
        // selectID becomes null and matches no entry.
        switch (type)
        {
            case TreeViewCustomItemType.Environment:
                newSelectNode = UpdateEnvironmentData(selectID as string, showGameData);
                break;
            
            case TreeViewCustomItemType.Modifier:
                newSelectNode = UpdateModifierData(selectID as string, showGameData);
                break;

            case TreeViewCustomItemType.Quest:
                newSelectNode = UpdateQuestData(selectID as string, showGameData);
                break;

            case TreeViewCustomItemType.RandomQuest:
                newSelectNode = UpdateRandomQuestData(selectID as string, showGameData);
                break;

            case TreeViewCustomItemType.Martial:
                newSelectNode = UpdateMartialData(selectID as string, showGameData);
                break;

            case TreeViewCustomItemType.Character:
                newSelectNode = UpdateCharcterData(selectID as string, showGameData);
                break;

            case TreeViewCustomItemType.Formula:
                newSelectNode = UpdateFormulaData(selectID as string, showGameData);
                break;
            
            case TreeViewCustomItemType.Recipe:
                newSelectNode = UpdateRecipeData(selectID as string, showGameData);
                break;
            
            case TreeViewCustomItemType.CollectedRecipe:
                // For collected recipes, selectID carries the recipe type used to pick the list,
                // not an entry to select, and it is unboxed directly as an int.
                newSelectNode = UpdateCollectedRecipeData((int) selectID);
                break;

            case TreeViewCustomItemType.MapInteraction:
                newSelectNode = UpdateInteractionData(selectID as string, showGameData);
                break;
            
            case TreeViewCustomItemType.Crop:
                // Crop and terrain effect entries are identified by a CompoundKey, a mod ID paired
                // with an ID, so selectID is cast to that type for comparison.
                newSelectNode = UpdateCropData((CompoundKey)selectID, showGameData);
                break;
            
            case TreeViewCustomItemType.TerrainEffect:
                newSelectNode = UpdateTerrainEffectData((CompoundKey)selectID, showGameData);
                break;
        }
        
        // The root comparison is assigned only after every catalog has been appended, so all index
        // lookups in the maps happen while positions in Nodes still equal the recorded counts.
        Nodes.Comparison = TreeView.GetComparison();

        // The dictionaries return to the pool here. The builders are called only above this point,
        // so they never read the fields after recycling.
        DictionaryPool<string, int>.Recycle(CatalogMap);
        DictionaryPool<string, int>.Recycle(ModCatalogMap);
        
        // Ends the batched update on each catalog's child list, opened when a builder created the
        // catalog, before the root list's own batch is ended below.
        foreach (TreeNode<ITreeViewCustomItem> node in TreeView.Nodes)
        {
            node.Nodes.EndUpdate();
        }

        // Ends the batch begun before the default catalog was added, after all child lists have
        // been closed.
        TreeView.Nodes.EndUpdate();

        // The tree scrolls to the matched entry before selecting it. Without a match, the first
        // root node (a catalog) is selected; on an empty tree nothing is selected.
        if (newSelectNode != null)
        {
            TreeView.ScrollToAnimated(newSelectNode);
            TreeView.SelectNode(newSelectNode);
        }
        else
        {
            if (Nodes.Count > 0)
            {
                TreeView.SelectNode(Nodes[0]);
            }
        }
    }
    
    /// <summary>
    /// Lists environment objects. Most builders share this filter. When CurModID is 0, every entry
    /// is shown and showGameData has no effect. Otherwise, game entries (ModID 0) appear only if
    /// showGameData is true, and entries of any other mod are skipped. For example, with CurModID 3
    /// and showGameData false, entries with ModID 0 and ModID 7 are skipped and ModID 3 is kept.
    /// </summary>
    private TreeNode<ITreeViewCustomItem> UpdateEnvironmentData(string selectID, bool showGameData)
    {
        TreeNode<ITreeViewCustomItem> newSelectNode = null;
        var envMap = SingletonMonoBehaviour<EnvironmentObjModel>.Instance.GetAllEnvObjInfoMap();
        foreach (KeyValuePair<string, EnvironmentObjInfo> pair in envMap)
        {
            EnvironmentObjInfo info = pair.Value;
            if (ModManager.CurModID != 0)
            {
                if (info.ModID == 0)
                {
                    if (!showGameData)
                    {
                        continue;
                    }
                }
                else if (info.ModID != ModManager.CurModID)
                {
                    continue;
                }
            }
            
            TreeNode<ITreeViewCustomItem> catalog;
            string key = info.Catalog;
            // The choice of map follows the entry's own ModID, so catalogs of game entries and of
            // mod entries never merge, even when their names match.
            if (pair.Value.ModID == 0)
            {
                // The first entry of a catalog creates the catalog node. Its index is recorded as
                // Nodes.Count before the Add, a batch is opened on its child list for UpdateData
                // to end later, and it is appended to the root. Later entries with the same name
                // find it by that index.
                if (!CatalogMap.TryGetValue(key, out int index))
                {
                    CatalogMap[key] = Nodes.Count;
                    
                    catalog = GetCatalogNode(new TreeViewCustomCatalog(TreeViewCustomItemType.Environment, key, false, false));
                    catalog.Nodes.BeginUpdate();
                    Nodes.Add(catalog);
                }
                else
                {
                    catalog = Nodes[index];
                }
            }
            else
            {
                if (!ModCatalogMap.TryGetValue(key, out int index))
                {
                    ModCatalogMap[key] = Nodes.Count;
                    
                    catalog = GetCatalogNode(new TreeViewCustomCatalog(TreeViewCustomItemType.Environment, key, false, true));
                    catalog.Nodes.BeginUpdate();
                    Nodes.Add(catalog);
                }
                else
                {
                    catalog = Nodes[index];
                }
            }
            
            // The item carries the type, the entry's ModID, its dictionary key as ID and its
            // localized default name as the label.
            TreeNode<ITreeViewCustomItem> node = GetSubNode(new TreeViewCustomItem(TreeViewCustomItemType.Environment, pair.Value.ModID, pair.Key, 
                pair.Value.GetLanguageText("DefaultName", false)));

            catalog.Nodes.Add(node);
            // Keys come from a dictionary, so at most one entry matches, and a null selectID
            // matches no non-null key.
            if (pair.Key == selectID)
            {
                newSelectNode = node;
            }
        }

        return newSelectNode;
    }

    /// <summary>
    /// Same filter and catalog grouping as UpdateEnvironmentData, applied to modifiers.
    /// </summary>
    private TreeNode<ITreeViewCustomItem> UpdateModifierData(string selectID, bool showGameData)
    {
        TreeNode<ITreeViewCustomItem> newSelectNode = null;
        var modifierData = SingletonMonoBehaviour<ModifierModel>.Instance.ModifierInfoMap;
        foreach (KeyValuePair<string, ModifierInfo> pair in modifierData)
        {
            if (ModManager.CurModID != 0)
            {
                if (pair.Value.ModID == 0)
                {
                    if (!showGameData)
                    {
                        continue;
                    }
                }
                else if (pair.Value.ModID != ModManager.CurModID)
                {
                    continue;
                }
            }
            
            // Runs only for modifiers that pass the filter, just before they are listed;
            // filtered-out entries are left untouched.
            pair.Value.ValidateTriggers();
            TreeNode<ITreeViewCustomItem> catalog;
            if (pair.Value.ModID == 0)
            {
                if (!CatalogMap.TryGetValue((pair.Value.Catalog), out int index))
                {
                    CatalogMap[pair.Value.Catalog] = Nodes.Count;

                    catalog = GetCatalogNode(new TreeViewCustomCatalog(TreeViewCustomItemType.Modifier, pair.Value.Catalog, false, false));
                    catalog.Nodes.BeginUpdate();
                    Nodes.Add(catalog);
                }
                else
                {
                    catalog = Nodes[index];
                }
            }
            else
            {
                if (!ModCatalogMap.TryGetValue((pair.Value.Catalog), out int index))
                {
                    ModCatalogMap[pair.Value.Catalog] = Nodes.Count;
                    
                    catalog = GetCatalogNode(new TreeViewCustomCatalog(TreeViewCustomItemType.Modifier, pair.Value.Catalog, false, true));
                    catalog.Nodes.BeginUpdate();
                    Nodes.Add(catalog);
                }
                else
                {
                    catalog = Nodes[index];
                }
            }

            // The label comes from GetText("Name"), while the ID is the dictionary key.
            TreeNode<ITreeViewCustomItem> node = GetSubNode(new TreeViewCustomItem(TreeViewCustomItemType.Modifier, pair.Value.ModID, pair.Key, pair.Value.GetText("Name")));
            catalog.Nodes.Add(node);
            if (pair.Key == selectID)
            {
                newSelectNode = node;
            }
        }

        return newSelectNode;
    }

    /// <summary>
    /// Quests use the same filter and grouping, labeled through GetName.
    /// </summary>
    private TreeNode<ITreeViewCustomItem> UpdateQuestData(string selectID, bool showGameData)
    {
        TreeNode<ITreeViewCustomItem> newSelectNode = null;
        Dictionary<string, QuestInfo> questInfoMap = SingletonMonoBehaviour<QuestModel>.Instance.GetAllQuestInfoMap();
        foreach (KeyValuePair<string, QuestInfo> pair in questInfoMap)
        {
            QuestInfo info = pair.Value;
            if (ModManager.CurModID != 0)
            {
                if (info.ModID == 0)
                {
                    if (!showGameData)
                    {
                        continue;
                    }
                }
                else if (info.ModID != ModManager.CurModID)
                {
                    continue;
                }
            }
            
            TreeNode<ITreeViewCustomItem> catalog;
            string key = info.Catalog;
            if (pair.Value.ModID == 0)
            {
                if (!CatalogMap.TryGetValue(key, out int index))
                {
                    CatalogMap[key] = Nodes.Count;

                    catalog = GetCatalogNode(new TreeViewCustomCatalog(TreeViewCustomItemType.Quest, key, false, false));
                    catalog.Nodes.BeginUpdate();
                    Nodes.Add(catalog);
                }
                else
                {
                    catalog = Nodes[index];
                }
            }
            else
            {
                if (!ModCatalogMap.TryGetValue((key), out int index))
                {
                    ModCatalogMap[key] = Nodes.Count;

                    catalog = GetCatalogNode(new TreeViewCustomCatalog(TreeViewCustomItemType.Quest, key, false, true));
                    catalog.Nodes.BeginUpdate();
                    Nodes.Add(catalog);
                }
                else
                {
                    catalog = Nodes[index];
                }
            }

            TreeNode<ITreeViewCustomItem> node = GetSubNode(new TreeViewCustomItem(TreeViewCustomItemType.Quest, pair.Value.ModID, pair.Key, pair.Value.GetName()));
            catalog.Nodes.Add(node);
            if (pair.Key == selectID)
            {
                newSelectNode = node;
            }
        }

        return newSelectNode;
    }

    /// <summary>
    /// Random quests use the same filter and grouping, except that entries without a catalog are
    /// moved into "default".
    /// </summary>
    private TreeNode<ITreeViewCustomItem> UpdateRandomQuestData(string selectID, bool showGameData)
    {
        TreeNode<ITreeViewCustomItem> newSelectNode = null;
        var questInfoMap = SingletonMonoBehaviour<RandomQuestModel>.Instance.mQuestInfoMap;
        foreach (KeyValuePair<string, RandomQuestInfo> pair in questInfoMap)
        {
            RandomQuestInfo info = pair.Value;
            if (ModManager.CurModID != 0)
            {
                if (info.ModID == 0)
                {
                    if (!showGameData)
                    {
                        continue;
                    }
                }
                else if (info.ModID != ModManager.CurModID)
                {
                    continue;
                }
            }
            // The fallback is written into the RandomQuestInfo itself, so the entry keeps the
            // "default" catalog after this call. Which "default" node it joins depends on the
            // maps: UpdateData's default catalog is in CatalogMap only while CurModID is 0. When
            // initDefaultNode is false, no default node exists yet and one is created here.
            if (string.IsNullOrEmpty(info.Catalog))
            {
                info.Catalog = "default";
            }
            TreeNode<ITreeViewCustomItem> catalog;
            string key = info.Catalog;
            if (pair.Value.ModID == 0)
            {
                if (!CatalogMap.TryGetValue(key, out int index))
                {
                    CatalogMap[key] = Nodes.Count;

                    catalog = GetCatalogNode(new TreeViewCustomCatalog(TreeViewCustomItemType.RandomQuest, key, false, false));
                    catalog.Nodes.BeginUpdate();
                    Nodes.Add(catalog);
                }
                else
                {
                    catalog = Nodes[index];
                }
            }
            else
            {
                if (!ModCatalogMap.TryGetValue(key, out int index))
                {
                    ModCatalogMap[key] = Nodes.Count;

                    catalog = GetCatalogNode(new TreeViewCustomCatalog(TreeViewCustomItemType.RandomQuest, key, false, true));
                    catalog.Nodes.BeginUpdate();
                    Nodes.Add(catalog);
                }
                else
                {
                    catalog = Nodes[index];
                }
            }

            // The label is the Name field as stored, not a localized lookup.
            TreeNode<ITreeViewCustomItem> node = GetSubNode(new TreeViewCustomItem(TreeViewCustomItemType.RandomQuest, pair.Value.ModID, pair.Key, pair.Value.Name));
            catalog.Nodes.Add(node);
            if (pair.Key == selectID)
            {
                newSelectNode = node;
            }
        }

        return newSelectNode;
    }

    /// <summary>
    /// Martial skills use the same filter and grouping, with trigger validation for each entry that
    /// passes the filter.
    /// </summary>
    private TreeNode<ITreeViewCustomItem> UpdateMartialData(string selectID, bool showGameData)
    {
        TreeNode<ITreeViewCustomItem> newSelectNode = null;
        Dictionary<string, MartialSkillInfo> martialSkillInfoMap = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetAllMartialSkillInfos();
        
        foreach (KeyValuePair<string, MartialSkillInfo> pair in martialSkillInfoMap)
        {
            if (ModManager.CurModID != 0)
            {
                if (pair.Value.ModID == 0)
                {
                    if (!showGameData)
                    {
                        continue;
                    }
                }
                else if (pair.Value.ModID != ModManager.CurModID)
                {
                    continue;
                }
            }
            pair.Value.ValidateTriggers();
            
            TreeNode<ITreeViewCustomItem> catalog;
            if (pair.Value.ModID == 0)
            {
                if (!CatalogMap.TryGetValue(pair.Value.Catalog, out int index))
                {
                    CatalogMap[pair.Value.Catalog] = Nodes.Count;

                    catalog = GetCatalogNode(new TreeViewCustomCatalog(TreeViewCustomItemType.Martial, pair.Value.Catalog, false, false));
                    catalog.Nodes.BeginUpdate();
                    Nodes.Add(catalog);
                }
                else
                {
                    catalog = Nodes[index];
                }
            }
            else
            {
                if (!ModCatalogMap.TryGetValue(pair.Value.Catalog, out int index))
                {
                    ModCatalogMap[pair.Value.Catalog] = Nodes.Count;

                    catalog = GetCatalogNode(new TreeViewCustomCatalog(TreeViewCustomItemType.Martial, pair.Value.Catalog, false, true));
                    catalog.Nodes.BeginUpdate();
                    Nodes.Add(catalog);
                }
                else
                {
                    catalog = Nodes[index];
                }
            }
            
            TreeNode<ITreeViewCustomItem> node = GetSubNode(
                new TreeViewCustomItem(TreeViewCustomItemType.Martial, pair.Value.ModID, pair.Key, pair.Value.GetName()));
            catalog.Nodes.Add(node);
            
            if (pair.Key == selectID)
            {
                newSelectNode = node;
            }
        }

        return newSelectNode;
    }

    /// <summary>
    /// Characters use the same filter and grouping, labeled through GetName.
    /// </summary>
    private TreeNode<ITreeViewCustomItem> UpdateCharcterData(string selectID, bool showGameData)
    {
        TreeNode<ITreeViewCustomItem> newSelectNode = null;
        var chrInfoMap = SingletonMonoBehaviour<CharacterModel>.Instance.mChrInfoMap;
        foreach (KeyValuePair<string, CharacterInfo> pair in chrInfoMap)
        {
            CharacterInfo info = pair.Value;
            if (ModManager.CurModID != 0)
            {
                if (info.ModID == 0)
                {
                    if (!showGameData)
                    {
                        continue;
                    }
                }
                else if (info.ModID != ModManager.CurModID)
                {
                    continue;
                }
            }
            
            TreeNode<ITreeViewCustomItem> catalog;
            string key = info.Catalog;
            if (pair.Value.ModID == 0)
            {
                if (!CatalogMap.TryGetValue(key, out int index))
                {
                    CatalogMap[key] = Nodes.Count;
                    
                    catalog = GetCatalogNode(new TreeViewCustomCatalog(TreeViewCustomItemType.Character, key, false, false));
                    catalog.Nodes.BeginUpdate();
                    Nodes.Add(catalog);
                }
                else
                {
                    catalog = Nodes[index];
                }
            }
            else
            {
                if (!ModCatalogMap.TryGetValue(key, out int index))
                {
                    ModCatalogMap[key] = Nodes.Count;
                    
                    catalog = GetCatalogNode(new TreeViewCustomCatalog(TreeViewCustomItemType.Character, key, false, true));
                    catalog.Nodes.BeginUpdate();
                    Nodes.Add(catalog);
                }
                else
                {
                    catalog = Nodes[index];
                }
            }
            
            TreeNode<ITreeViewCustomItem> node = GetSubNode(new TreeViewCustomItem(TreeViewCustomItemType.Character, pair.Value.ModID, pair.Key, 
                pair.Value.GetName()));

            catalog.Nodes.Add(node);
            if (pair.Key == selectID)
            {
                newSelectNode = node;
            }
        }

        return newSelectNode;
    }

    /// <summary>
    /// Formulas from FormularModel use the same filter and grouping, labeled by their Name field.
    /// </summary>
    private TreeNode<ITreeViewCustomItem> UpdateFormulaData(string selectID, bool showGameData)
    {
        TreeNode<ITreeViewCustomItem> newSelectNode = null;
        var formulaMap = SingletonMonoBehaviour<FormularModel>.Instance.FormularMap;
        foreach (KeyValuePair<string, Formular> pair in formulaMap)
        {
            Formular info = pair.Value;
            if (ModManager.CurModID != 0)
            {
                if (info.ModID == 0)
                {
                    
                    if (!showGameData)
                    {
                        continue;
                    }
                }
                else if (info.ModID != ModManager.CurModID)
                {
                    continue;
                }
            }
            
            TreeNode<ITreeViewCustomItem> catalog;
            string key = info.Catalog;
            if (pair.Value.ModID == 0)
            {
                if (!CatalogMap.TryGetValue(key, out int index))
                {
                    CatalogMap[key] = Nodes.Count;
                    
                    catalog = GetCatalogNode(new TreeViewCustomCatalog(TreeViewCustomItemType.Formula, key, false, false));
                    catalog.Nodes.BeginUpdate();
                    Nodes.Add(catalog);
                }
                else
                {
                    catalog = Nodes[index];
                }
            }
            else
            {
                if (!ModCatalogMap.TryGetValue(key, out int index))
                {
                    ModCatalogMap[key] = Nodes.Count;
                    
                    catalog = GetCatalogNode(new TreeViewCustomCatalog(TreeViewCustomItemType.Formula, key, false, true));
                    catalog.Nodes.BeginUpdate();
                    Nodes.Add(catalog);
                }
                else
                {
                    catalog = Nodes[index];
                }
            }
            
            TreeNode<ITreeViewCustomItem> node = GetSubNode(new TreeViewCustomItem(TreeViewCustomItemType.Formula, pair.Value.ModID, pair.Key, 
                pair.Value.Name));

            catalog.Nodes.Add(node);
            if (pair.Key == selectID)
            {
                newSelectNode = node;
            }
        }

        return newSelectNode;
    }
    
    /// <summary>
    /// Recipes use the same filter and grouping, but the label is the product name from
    /// GetProductName.
    /// </summary>
    private TreeNode<ITreeViewCustomItem> UpdateRecipeData(string selectID, bool showGameData)
    {
        TreeNode<ITreeViewCustomItem> newSelectNode = null;
        Dictionary<string, RecipeInfo> recipeInfoMap = SingletonMonoBehaviour<RecipeModel>.Instance.RecipeInfoMap;
        foreach (KeyValuePair<string, RecipeInfo> pair in recipeInfoMap)
        {
            RecipeInfo info = pair.Value;
            if (ModManager.CurModID != 0)
            {
                if (info.ModID == 0)
                {
                    if (!showGameData)
                    {
                        continue;
                    }
                }
                else if (info.ModID != ModManager.CurModID)
                {
                    continue;
                }
            }
            
            TreeNode<ITreeViewCustomItem> catalog;
            string key = info.Catalog;
            if (pair.Value.ModID == 0)
            {
                if (!CatalogMap.TryGetValue(key, out int index))
                {
                    CatalogMap[key] = Nodes.Count;
                    
                    catalog = GetCatalogNode(new TreeViewCustomCatalog(TreeViewCustomItemType.Recipe, key, false, false));
                    catalog.Nodes.BeginUpdate();
                    Nodes.Add(catalog);
                }
                else
                {
                    catalog = Nodes[index];
                }
            }
            else
            {
                if (!ModCatalogMap.TryGetValue(key, out int index))
                {
                    ModCatalogMap[key] = Nodes.Count;
                    
                    catalog = GetCatalogNode(new TreeViewCustomCatalog(TreeViewCustomItemType.Recipe, key, false, true));
                    catalog.Nodes.BeginUpdate();
                    Nodes.Add(catalog);
                }
                else
                {
                    catalog = Nodes[index];
                }
            }
            
            TreeNode<ITreeViewCustomItem> node = GetSubNode(new TreeViewCustomItem(TreeViewCustomItemType.Recipe, pair.Value.ModID, pair.Key, pair.Value.GetProductName()));
            catalog.Nodes.Add(node);
            if (pair.Key == selectID)
            {
                newSelectNode = node;
            }
        }

        return newSelectNode;
    }
    
    /// <summary>
    /// Lists the collected recipes of one recipe type, grouped by the name of their item's
    /// sub-type. There is no mod filtering: every node is created with ModID 0, and its catalog
    /// goes through CatalogMap with the mod flag false. No entry is matched for selection, so this
    /// returns null and UpdateData selects the first root node.
    /// </summary>
    private TreeNode<ITreeViewCustomItem> UpdateCollectedRecipeData(int recipeType)
    {
        // A null list means nothing is collected for this type, and the tree then holds only the
        // default catalog if one was requested.
        List<string> recipeList = SingletonMonoBehaviour<RecipeModel>.Instance.GetCollectedRecipeList(recipeType);
        if (recipeList == null)
        {
            return null;
        }

        foreach (string RecipeID in recipeList)
        {
            // A recipe ID with no RecipeInfo yields null here. The ?. below then passes a null
            // item ID, and a failed item lookup skips that recipe.
            RecipeInfo recipeInfo = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeInfoByID(RecipeID);
            
            // 获取目录, 不存在则不添加
            if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(recipeInfo?.ItemInfoID, out ItemInfo info))
            {
                continue;
            }

            // The catalog key is the localized sub-type name, so two sub-types that share a name
            // share one catalog.
            SubItemTypeInfo typeInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetSubItemTypeInfo((info.SubType));
            
            TreeNode<ITreeViewCustomItem> catalog;
            string key = typeInfo.GetName();
            if (!CatalogMap.TryGetValue(key, out int index))
            {
                CatalogMap[key] = Nodes.Count;
                
                catalog = GetCatalogNode(new TreeViewCustomCatalog(TreeViewCustomItemType.CollectedRecipe, key, false, false));
                catalog.Nodes.BeginUpdate();
                Nodes.Add(catalog);
            }
            else
            {
                catalog = Nodes[index];
            }
            
            // The node's ID is the recipe ID from the collected list, and its label is the product
            // name.
            TreeNode<ITreeViewCustomItem> node = GetSubNode(new TreeViewCustomItem(TreeViewCustomItemType.CollectedRecipe, 0, RecipeID, recipeInfo.GetProductName()));
            catalog.Nodes.Add(node);
        }

        return null;
    }

    /// <summary>
    /// Special map interactions use the same filter and grouping, labeled by their Name field.
    /// </summary>
    private TreeNode<ITreeViewCustomItem> UpdateInteractionData(string selectID, bool showGameData)
    {
        TreeNode<ITreeViewCustomItem> newSelectNode = null;
        Dictionary<string, SpecialInteraction> interactionMap = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetAllSpecialInteractions();
        foreach (KeyValuePair<string, SpecialInteraction> pair in interactionMap)
        {
            SpecialInteraction info = pair.Value;
            if (ModManager.CurModID != 0)
            {
                if (info.ModID == 0)
                {
                    if (!showGameData)
                    {
                        continue;
                    }
                }
                else if (info.ModID != ModManager.CurModID)
                {
                    continue;
                }
            }
            
            TreeNode<ITreeViewCustomItem> catalog;
            string key = info.Catalog;
            if (pair.Value.ModID == 0)
            {
                if (!CatalogMap.TryGetValue(key, out int index))
                {
                    CatalogMap[key] = Nodes.Count;
                    
                    catalog = GetCatalogNode(new TreeViewCustomCatalog(TreeViewCustomItemType.MapInteraction, key, false, false));
                    catalog.Nodes.BeginUpdate();
                    Nodes.Add(catalog);
                }
                else
                {
                    catalog = Nodes[index];
                }
            }
            else
            {
                if (!ModCatalogMap.TryGetValue(key, out int index))
                {
                    ModCatalogMap[key] = Nodes.Count;
                    
                    catalog = GetCatalogNode(new TreeViewCustomCatalog(TreeViewCustomItemType.MapInteraction, key, false, true));
                    catalog.Nodes.BeginUpdate();
                    Nodes.Add(catalog);
                }
                else
                {
                    catalog = Nodes[index];
                }
            }
            
            TreeNode<ITreeViewCustomItem> node = GetSubNode(new TreeViewCustomItem(TreeViewCustomItemType.MapInteraction, pair.Value.ModID, pair.Key, pair.Value.Name));

            catalog.Nodes.Add(node);
            if (pair.Key == selectID)
            {
                newSelectNode = node;
            }
        }

        return newSelectNode;
    }

    /// <summary>
    /// Crops are gathered into one CompoundKey-keyed dictionary before any node is built, because
    /// game crops and the current mod's crops come from separate int-keyed maps. Here showGameData
    /// alone decides whether game crops appear, even when no mod is active. Only the current mod's
    /// crops are added, so with CurModID 0 and showGameData false the tree gets no crop entries.
    /// </summary>
    private TreeNode<ITreeViewCustomItem> UpdateCropData(CompoundKey selectID, bool showGameData)
    {
        TreeNode<ITreeViewCustomItem> newSelectNode = null;
        
        // The value returned by Block is disposed when the using scope ends, and the dictionary is
        // used only inside it.
        using (DictionaryPool<CompoundKey, CropInfo>.Block(out var cropInfoMap))
        {
            // 统计数据
            if (showGameData)
            {
                // Game crops get mod ID 0 in their key and mod crops get CurModID, so a game crop
                // and a mod crop with the same int ID do not collide in Add.
                foreach (KeyValuePair<int, CropInfo> pair in SingletonMonoBehaviour<FarmModel>.Instance.mGameData.CropInfoMap)
                {
                    cropInfoMap.Add(new CompoundKey(0, pair.Key), pair.Value);
                }
            }
            
            if (ModManager.CurModID != 0)
            {
                FarmModGameData modGameData = SingletonMonoBehaviour<FarmModel>.Instance.GetModGameData(ModManager.CurModID);
                // A mod with no farm data contributes no crops.
                if (modGameData != null)
                {
                    foreach (KeyValuePair<int, CropInfo> pair in modGameData.CropInfoMap)
                    {
                        cropInfoMap.Add(new CompoundKey(ModManager.CurModID, pair.Key), pair.Value);
                    }
                }
            }
            
            // 加入treeView
            foreach (KeyValuePair<CompoundKey, CropInfo> pair in cropInfoMap)
            {
                CropInfo info = pair.Value;
                TreeNode<ITreeViewCustomItem> catalog;
                string key = info.Catalog;
                // The catalog side is chosen from the CropInfo's own ModID, not from the key built
                // above, and the node's ModID also comes from the CropInfo.
                if (pair.Value.ModID == 0)
                {
                    if (!CatalogMap.TryGetValue(key, out int index))
                    {
                        CatalogMap[key] = Nodes.Count;
                    
                        catalog = GetCatalogNode(new TreeViewCustomCatalog(TreeViewCustomItemType.Crop, key, false, false));
                        catalog.Nodes.BeginUpdate();
                        Nodes.Add(catalog);
                    }
                    else
                    {
                        catalog = Nodes[index];
                    }
                }
                else
                {
                    if (!ModCatalogMap.TryGetValue(key, out int index))
                    {
                        ModCatalogMap[key] = Nodes.Count;
                    
                        catalog = GetCatalogNode(new TreeViewCustomCatalog(TreeViewCustomItemType.Crop, key, false, true));
                        catalog.Nodes.BeginUpdate();
                        Nodes.Add(catalog);
                    }
                    else
                    {
                        catalog = Nodes[index];
                    }
                }
            
                // Only the int part of the key becomes the item ID, so a game crop and a mod crop
                // can share an ID and differ only by ModID.
                TreeNode<ITreeViewCustomItem> node = GetSubNode(new TreeViewCustomItem(TreeViewCustomItemType.Crop, pair.Value.ModID, pair.Key.ID, pair.Value.GetName()));

                catalog.Nodes.Add(node);
                // Selection uses CompoundKey.Equals on the whole key rather than on the ID alone.
                if (pair.Key.Equals(selectID))
                {
                    newSelectNode = node;
                }
            }
        }

        return newSelectNode;
    }
    
    /// <summary>
    /// Gathers terrain effect templates from every entry of the battle model's ulong-keyed map into
    /// one dictionary keyed by each template's own CompoundKey ID. Unlike the other builders, this
    /// ignores ModManager.CurModID. Only the entry under key 0 is dropped, and only when
    /// showGameData is false.
    /// </summary>
    private TreeNode<ITreeViewCustomItem> UpdateTerrainEffectData(CompoundKey selectID, bool showGameData)
    {
        TreeNode<ITreeViewCustomItem> newSelectNode = null;
        using (DictionaryPool<CompoundKey, TerrainEffectTemplate>.Block(out var terrainEffectTemplateMap))
        {
            // 统计数据
            foreach (KeyValuePair<ulong, TerrainEffectTemplateData> kv in SingletonMonoBehaviour<BattleModel>.Instance.TerrainEffectTemplateDataMap)
            {
                if (kv.Key == 0 && !showGameData)
                {
                    continue;
                }

                foreach (KeyValuePair<int,TerrainEffectTemplate> kv2 in kv.Value.TemplateMap)
                {
                    // Uses indexer assignment rather than Add, so a later template with the same
                    // ID replaces the earlier one instead of throwing.
                    terrainEffectTemplateMap[kv2.Value.ID] = kv2.Value;
                }
            }
            
            // 显示
            foreach (KeyValuePair<CompoundKey, TerrainEffectTemplate> pair in terrainEffectTemplateMap)
            {
                TerrainEffectTemplate info = pair.Value;
                // Validation runs on every template that ends up in the tree.
                info.ValidateTriggers();
                
                TreeNode<ITreeViewCustomItem> catalog;
                string key = info.Catalog;
                // The catalog side, and the node's ModID and ID, all come from the template's
                // CompoundKey.
                if (pair.Value.ID.ModID == 0)
                {
                    if (!CatalogMap.TryGetValue(key, out int index))
                    {
                        CatalogMap[key] = Nodes.Count;
                        
                        catalog = GetCatalogNode(new TreeViewCustomCatalog(TreeViewCustomItemType.TerrainEffect, key, false, false));
                        catalog.Nodes.BeginUpdate();
                        Nodes.Add(catalog);
                    }
                    else
                    {
                        catalog = Nodes[index];
                    }
                }
                else
                {
                    if (!ModCatalogMap.TryGetValue(key, out int index))
                    {
                        ModCatalogMap[key] = Nodes.Count;
                        
                        catalog = GetCatalogNode(new TreeViewCustomCatalog(TreeViewCustomItemType.TerrainEffect, key, false, true));
                        catalog.Nodes.BeginUpdate();
                        Nodes.Add(catalog);
                    }
                    else
                    {
                        catalog = Nodes[index];
                    }
                }
            
                TreeNode<ITreeViewCustomItem> node = GetSubNode(new TreeViewCustomItem(TreeViewCustomItemType.TerrainEffect, pair.Value.ID.ModID, pair.Value.ID.ID, pair.Value.GetName()));

                catalog.Nodes.Add(node);
                if (pair.Key.Equals(selectID))
                {
                    newSelectNode = node;
                }
            }
        }

        return newSelectNode;
    }

    /// <summary>
    /// Returns every node to the pools and empties the tree. Each catalog's children go onto
    /// SubNodePool, and its child list is emptied before the catalog goes onto CatalogNodePool, so
    /// a pooled catalog carries no old entries into its next use. Before the first UpdateData there
    /// is nothing to clear.
    /// </summary>
    public void Clear()
    {
        if (TreeView.Nodes == null)
        {
            return;
        }
        
        TreeView.Nodes.BeginUpdate();
        
        foreach (TreeNode<ITreeViewCustomItem> catalog in Nodes)
        {
            foreach (TreeNode<ITreeViewCustomItem> node in catalog.Nodes)
            {
                SubNodePool.Push(node);
            }
            catalog.Nodes.Clear();
            CatalogNodePool.Push(catalog);
        }
        
        // TreeView.Clear runs inside the root batch, after every node has been pooled.
        TreeView.Clear();

        TreeView.Nodes.EndUpdate();
        
        // Resetting the filter text is skipped when no filter input is assigned.
        if (TreeView.FilterInput != null)
        {
            TreeView.FilterInput.text = string.Empty;
        }
    }

    /// <summary>
    /// Returns a catalog node for the item, preferring a pooled one. A reused node already owns a
    /// child list with a comparison, so only its item, visibility and expansion are reset, and it
    /// comes back collapsed. A new node gets an empty child list sorted by TreeView's current
    /// comparison. The pools exist only after the first UpdateData.
    /// </summary>
    public TreeNode<ITreeViewCustomItem> GetCatalogNode(ITreeViewCustomItem item)
    {
        TreeNode<ITreeViewCustomItem> node;
        if (CatalogNodePool.Count > 0)
        {
            node = CatalogNodePool.Pop();
            // PauseObservation brackets the resets so that the reassigned item and flags are not
            // observed one property at a time.
            node.PauseObservation = true;
            node.Item = item;
            node.IsVisible = true;
            node.IsExpanded = false;
            node.PauseObservation = false;
        }
        else
        {
            node = new TreeNode<ITreeViewCustomItem>(item);
            node.Nodes = new ObservableList<TreeNode<ITreeViewCustomItem>>();
            node.Nodes.Comparison = TreeView.GetComparison();
        }

        return node;
    }

    /// <summary>
    /// Returns an entry node for the item, preferring one from SubNodePool. On reuse, only the item
    /// and visibility are reset, inside the same PauseObservation bracket as catalogs. No child
    /// list is created here for new entry nodes.
    /// </summary>
    public TreeNode<ITreeViewCustomItem> GetSubNode(ITreeViewCustomItem item)
    {
        if (SubNodePool.Count > 0)
        {
            TreeNode<ITreeViewCustomItem> node = SubNodePool.Pop();
            node.PauseObservation = true;
            node.Item = item;
            node.IsVisible = true;
            node.PauseObservation = false;
            return node;
        }
        else
        {
            TreeNode<ITreeViewCustomItem> node = new TreeNode<ITreeViewCustomItem>(item);
            return node;
        }
    }

    /// <summary>
    /// Only pushes the node onto the pool; it does not remove the node from any catalog's child
    /// list.
    /// </summary>
    public void RecycleSubNode(TreeNode<ITreeViewCustomItem> node)
    {
        SubNodePool.Push(node);
    }
}
