/*
 * Describes one save archive: its identity fields, its manual and automatic slot lists, and a
 * counter for handing out automatic slot IDs. Fix upgrades older archive data by running each
 * pending fix ID from ArchiveModel. GetNextAutoSlotID and SetMaxAutoSlotID share MaxAutoSlotID.
 * ArchiveSlotData describes a single save and checks whether its mods are available.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ArchiveData
{
	public string ID;
	public string SchoolName;
	public string LeaderName;
	public bool IronmanMode;
    public bool NewbieMode;
	public int FixVersion;
    public GameDifficulty Difficulty;
	private List<ArchiveSlotData> mManualSlots;
	private List<ArchiveSlotData> mAutoSlots;
	private int MaxAutoSlotID;

    /// <summary>
    /// Returns true when at least one fix ran, so the caller knows the data changed.
    /// </summary>
    public bool Fix()
    {
        bool modified = false;

        int[] fixIdList = ArchiveModel.Instance.ArchiveDataFixIDs;
        // Fixes run in list order. An ID smaller than one already applied in this pass is skipped:
        // with [2,1] and FixVersion 0, only 2 runs.
        foreach (var fixID in fixIdList)
        {
            if (fixID > FixVersion)
            {
                modified = true;
                FixVersion = fixID;

                switch (fixID)
                {
                    // Fix 1 sets Difficulty from the older flags. Ironman gives Master, otherwise
                    // Newbie gives Easy, otherwise Normal.
                    case 1:
                        if (IronmanMode)
                        {
                            Difficulty = GameDifficulty.Master;
                        }
                        else if (NewbieMode)
                        {
                            Difficulty = GameDifficulty.Easy;
                        }
                        else
                        {
                            Difficulty = GameDifficulty.Normal;
                        }
                        break;
                }
            }
        }

        return modified;
    }

    public List<ArchiveSlotData> GetManualSlots()
    {
		return mManualSlots;
    }

	public void SetManualSlots(List<ArchiveSlotData> list)
    {
		mManualSlots = list;
    }

	public List<ArchiveSlotData> GetAutoSlots()
    {
		return mAutoSlots;
    }

	public void SetAutoSlots(List<ArchiveSlotData> list)
    {
		mAutoSlots = list;
    }

	/// <summary>
	/// The counter is pre-incremented, so after SetMaxAutoSlotID(4) the next ID is 5.
	/// </summary>
	public int GetNextAutoSlotID()
	{
		return ++MaxAutoSlotID;
	}

	public void SetMaxAutoSlotID(int maxID)
	{
		MaxAutoSlotID = maxID;
	}

	/// <summary>
	/// Matches on the slot's Index field, not its list position, and skips null entries. On
	/// duplicate indexes the first match wins. Returns null when the list is null or has no match.
	/// </summary>
	public ArchiveSlotData GetSlotData(bool auto, int index)
    {
        if(auto)
        {
            if(mAutoSlots != null)
            {
                for (int i = 0; i < mAutoSlots.Count; i++)
                {
                    ArchiveSlotData archiveSlotData = mAutoSlots[i];
                    if (archiveSlotData != null && archiveSlotData.Index == index)
                    {
                        return archiveSlotData;
                    }
                }
            }
        }
        else
        {
            if (mManualSlots != null)
            {
                for (int i = 0; i < mManualSlots.Count; i++)
                {
                    ArchiveSlotData archiveSlotData = mManualSlots[i];
                    if (archiveSlotData != null && archiveSlotData.Index == index)
                    {
                        return archiveSlotData;
                    }
                }
            }
        }

        return null;
    }

	public void Reset()
    {
		// Setting -1 makes the next GetNextAutoSlotID return 0.
		MaxAutoSlotID = -1;
		mManualSlots.Clear();
		mAutoSlots.Clear();
    }
}

public class ArchiveSlotData
{
    public int Index;
    public bool IsAutoSave;
    public string SchoolName;
    public string LeaderName;
    public string SaveTime;
    public string GameTime;
    public int MainVersion;
    public int FunctionVersion;
    public int FixVersion;
    public string Comment;
    public List<ulong> ModList;

    /// <summary>
    /// A null or empty ModList counts as installed. Any unknown or downloading mod fails the check.
    /// </summary>
    public bool AllModsInstalled()
    {
        if (ModList == null)
            return true;

        bool installed = true;
        foreach (ulong modID in ModList)
        {
            Custom.Distribution.ModInfo modInfo = Custom.Distribution.ModManager.GetModInfo(modID);
            if (modInfo == null)
            {
                installed = false;
                break;
            }

            // Local UGC mods count as installed once their ModInfo is found.
            if (!modInfo.IsLocalUGC)
            {
                if (modInfo.Item.IsDownloading)
                {
                    installed = false;
                    break;
                }

                // A mod that needs an update is still counted as installed.
                if (modInfo.Item.NeedsUpdate)
                {
                    continue;
                }

                if (!Custom.Distribution.ModManager.IsModExist(modInfo) || (!modInfo.IsLocal && !modInfo.Item.IsInstalled))
                {
                    installed = false;
                    break;
                }
            }
        }

        return installed;
    }

    public string GetName()
    {
        // A non-empty Comment takes precedence over the generated name.
        if (!string.IsNullOrEmpty(Comment))
        {
            return Comment;
        }

		// Otherwise the localized "AutoSave{0}" or "Save{0}" key is formatted with Index, so
		// manual slot 3 uses "Save{0}" with 3.
		if(IsAutoSave)
        {
			return Singleton<LocalizationManager>.Instance.Format("AutoSave{0}", Index);
        }
        else
        {
			return Singleton<LocalizationManager>.Instance.Format("Save{0}", Index);
        }
    }
}
