/*
 * Shows ten manual save slots for the current archive and lets the player save into, overwrite,
 * delete or rename each one. Init builds the slot rows once and wires their buttons. Show redraws
 * every slot and subscribes UpdateSlotUI to the slot update event, which Hide removes, so each
 * Show needs a matching Hide. Saving runs as an ArchiveModel coroutine, and overwrite and delete
 * both wait for a Yes/No prompt.
 */
using System;
using System.Collections.Generic;
using TMPro;

public class PanelSaveArchive : PanelBase
{
    public ItemList SlotItemList;
    
    public override void Init(params object[] args)
    {
        InitSlots();
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
    }

    public override void UnInit()
    {

    }

    public override void Show(params object[] args)
    {
        ShowArchieves();
        EventDispatcher.AddListener<int>("SaveArchive.UpdateArchiveUI", UpdateSlotUI);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        EventDispatcher.RemoveListener<int>("SaveArchive.UpdateArchiveUI", UpdateSlotUI);
    }

    private void InitSlots()
    {
        SlotItemList.Init(null);
        
        // This slot count must match the one in ShowArchieves, since both address slots by the
        // same index.
        for (int i = 0; i < 10; i++)
        {
            // Each lambda needs its own copy of the index; capturing i directly would give every
            // button the loop's final value of 10.
            var index = i;
            var container = mContainer[SlotItemList.InstantiateItem(-1, true)];
            // Shown numbers run from 1 to 10, while the slot index runs from 0.
            container["Index"].TextMeshProUGUI.SetText("{0}", index + 1);
            container.SetButtonOnClick(()=> OnSaveBtn(index));
            container["DeleteBtn"].SetButtonOnClick(()=> OnDeleteBtn(index));
            container["EditBtn"].SetButtonOnClick(()=>
            {
                // The archive is read at click time, so a rename applies to whichever archive is
                // current then.
                var archive = ArchiveModel.Instance.CurArchiveData;
                Action<string> callback = value =>
                {
                    // On submit, the slot is fetched again and its comment replaced. The row's
                    // name is refreshed from it, and the slot is saved.
                    var slotData = archive.GetSlotData(false, index);
                    slotData.Comment = value;
                    container["Name"].TextMeshProUGUI.text = slotData.GetName();
                    ArchiveModel.Instance.SaveSlotData(archive.ID, slotData, false);
                };
                UIManager.Instance.OpenUniqueInLayer(PanelEnum.EditString, RuntimeLayer, new EditStringArgs("存档名字", archive.GetSlotData(false, index).GetName(), 10, TMP_InputField.LineType.MultiLineSubmit, callback));
            });
        }
    }

    private void UpdateSlotUI(int index)
    {
        var slotUI = mContainer[SlotItemList.GetItem(index)];
        var archive = ArchiveModel.Instance.CurArchiveData;
        var slot = archive.GetSlotData(false, index);
        // An empty slot shows only the empty root; a filled one shows its times, name and version.
        if (slot == null)
        {
            slotUI["NormalRoot"].Active = false;
            slotUI["EmptyRoot"].Active = true;
        }
        else
        {
            slotUI["NormalRoot"].Active = true;
            slotUI["EmptyRoot"].Active = false;
            slotUI["GameTime"].TextMeshProUGUI.text = slot.GameTime;
            slotUI["SaveTime"].TextMeshProUGUI.text = slot.SaveTime;
            slotUI["Name"].TextMeshProUGUI.text = slot.GetName();
            slotUI["Version"].TextMeshProUGUI.SetText("v{0}.{1}.{2}", slot.MainVersion, slot.FunctionVersion, slot.FixVersion);
        }
    }

    private void ShowArchieves()
    {
        for (int i = 0; i < 10; i++)
        {
            UpdateSlotUI(i);
        }
    }

    public void OnSaveBtn(int index)
    {
        Action<bool> callback = confirm =>
        {
            if (confirm)
            {
                StartCoroutine(ArchiveModel.Instance.SaveData(index));
            }
        };
        var archive = ArchiveModel.Instance.CurArchiveData;
        List<ArchiveSlotData> saveSlots = archive.GetManualSlots();
        // The manual slot list is padded with nulls so index is in range before the check.
        // Example: with 2 slots and index 5, nulls are added at positions 2 through 5.
        for (int i = saveSlots.Count; i <= index; i++)
        {
            saveSlots.Add(null);
        }
        // An occupied slot asks before overwriting, while an empty one is saved straight away.
        if (saveSlots[index] != null)
        {
            UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
            {
                Content = LocalizationManager.Instance.Format("是否覆盖存档[{0}]？", saveSlots[index].GetName()),
                Callback = callback,
                Buttons = PromptButton.Yes | PromptButton.No
            });
        }
        else
        {
            StartCoroutine(ArchiveModel.Instance.SaveData(index));
        }
    }
    
    public void OnDeleteBtn(int index)
    {
        var archive = ArchiveModel.Instance.CurArchiveData;
        // The slot is read before the prompt so its name can be shown in the message.
        var slotData = archive.GetSlotData(false, index);
        Action<bool> callback = confirm =>
        {
            if (confirm)
            {
                ArchiveModel.Instance.DeleteManualSlot(archive.ID, index);
                // The row is redrawn right after deletion so it shows the empty state.
                UpdateSlotUI(index);
            }
        };
        UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
        {
            Content = LocalizationManager.Instance.Format("是否删除存档[{0}]？", slotData.GetName()),
            Callback = callback,
            Buttons = PromptButton.Yes | PromptButton.No
        });
    }
}
