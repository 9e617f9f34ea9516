/*
 * Edits map interaction records held by MapInteractionModel, browsed through a catalog tree. Init
 * wires every control once, and must run before Show. Each handler looks up the record for mCurID
 * and writes the edit straight into that in-memory object, so changes persist only after a save
 * button calls the model. Selecting a tree item sets mCurID, and UpdateInteractionInfo then
 * refills the controls, mostly with SetIsOnWithoutNotify so a refresh does not write values back.
 * When no mod is being edited, new IDs come from a GlobalManager counter; otherwise the user types
 * them.
 */
using Custom.Distribution;
using System;
using System.Collections.Generic;
using TMPro;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;

public class PanelEditMapInteraction : PanelBase
{
	public TreeViewCustom CatalogTree;

	public TreeViewCustomData TreeViewData;

	public EditorPanel EditorPanel;

	public InfoButtonUI AudioBtn;

	/// <summary>
	/// ID of the record being edited. It is empty when a catalog node or nothing is selected, and
	/// null after Hide. Every handler resolves the record through it, and a lookup that finds
	/// nothing turns most handlers into no-ops.
	/// </summary>
	private string mCurID;

	/// <summary>
	/// Holds one toggle per EntityState value, in the order of Enum.GetValues.
	/// UpdateInteractionInfo finds each toggle by that same index, so the order must not change.
	/// </summary>
	public ItemList StateList;

	/// <summary>
	/// Rows are destroyed and rebuilt by UpdateDelayTexts whenever the record's DelayTexts list
	/// changes.
	/// </summary>
	public ItemList DelayTextList;

	/// <summary>
	/// Holds one toggle per InteractionGlobalAttachType value, indexed in enum order like
	/// StateList.
	/// </summary>
	public ItemList AttachTypeList;

	/// <summary>
	/// Mod ID taken from Show's first argument. Creating, renaming and save-all use it, while
	/// duplicating uses ModManager.CurModID instead.
	/// </summary>
	private ulong mModID;

	public InputField StaminaCostInput;

	public override void Init(params object[] args)
	{
		// The five created buttons cover new, duplicate, save current, save all and delete, and
		// the cancel action goes to OnCancel.
		EditorPanel.Init(new UnityEngine.Events.UnityAction(OnCancel));
		EditorPanel.CreateButton("新的互动", new UnityEngine.Events.UnityAction(OnAddActionBtnClick));
		EditorPanel.CreateButton("复制互动", new UnityEngine.Events.UnityAction(OnDuplicateBtn));
		EditorPanel.CreateButton("保存当前", new UnityEngine.Events.UnityAction(OnSaveBtn));
		EditorPanel.CreateButton("全部保存", new UnityEngine.Events.UnityAction(OnSaveAllBtn));
		EditorPanel.CreateButton("删除互动", new UnityEngine.Events.UnityAction(OnDeleteInteractionBtnClick));
		// The lists are initialised before InitStateList and InitAttachTypeList instantiate items
		// into them.
		StateList.Init(null);
		DelayTextList.Init(null);
		AttachTypeList.Init(null);
		InitStateList();
		InitAttachTypeList();
		base.mContainer["IDRoot"]["EditBtn"].SetButtonOnClick(OnEditIDBtnClick);
		base.mContainer["NameRoot"]["EditBtn"].SetButtonOnClick(OnEditNameBtnClick);
		base.mContainer["TooltipRoot"]["EditBtn"].SetButtonOnClick(OnEditTooltipBtnClick);
		base.mContainer["TriggerBtn"].SetButtonOnClick(OnTriggerBtn);
		base.mContainer["ConditionTriggerBtn"].SetButtonOnClick(OnConditionTriggerBtn);
		base.mContainer["ShowTriggerBtn"].SetButtonOnClick(OnShowTriggerBtn);
		base.mContainer["CharacterTriggerBtn"].SetButtonOnClick(OnCharacterTriggerBtn);
		base.mContainer["ClearCharacterTriggerBtn"].SetButtonOnClick(OnClearCharacterTriggerBtn);
		base.mContainer["ClearShowTriggerBtn"].SetButtonOnClick(OnClearShowTriggerBtn);
		base.mContainer["ClearConditionTriggerBtn"].SetButtonOnClick(OnClearConditionTriggerBtn);
		base.mContainer["ClearTriggerBtn"].SetButtonOnClick(OnClearTriggerBtn);
		AudioBtn.SetOnEditBtn(OnAudioBtn);
		AudioBtn.SetOnClearBtn(OnClearAudioBtn);
		// A failed parse leaves 0, and negative values are raised to 0, so "abc" and "-3" both
		// give 0 while "2.5" stays 2.5. The field is rewritten with the result even when no record
		// is selected.
		base.mContainer["Duration"]["InputField"].SetInputFieldOnEndEdit(delegate(string value)
		{
			float.TryParse(value, out var result);
			if (result < 0f)
			{
				result = 0f;
			}
			SpecialInteraction specialInteraction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(mCurID);
			if (specialInteraction != null)
			{
				specialInteraction.Delay = result;
			}
			base.mContainer["Duration"]["InputField"].InputField.text = result.ToString();
		});
		// Creates the DelayTexts list on first use, appends a fixed default string, then rebuilds
		// the rows.
		base.mContainer["AddTextBtn"].SetButtonOnClick(delegate
		{
			SpecialInteraction specialInteraction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(mCurID);
			if (specialInteraction != null)
			{
				if (specialInteraction.DelayTexts == null)
				{
					specialInteraction.DelayTexts = new List<string>();
				}
				specialInteraction.DelayTexts.Add("默认文本");
				UpdateDelayTexts();
			}
		});
		// Hidden, though UpdateInteractionInfo still fills its text from the record.
		base.mContainer["FunctionName"].Active = false;
		// An unparseable value stores 0 as the switch flag.
		base.mContainer["Flag"]["InputField"].InputField.onEndEdit.AddListener(delegate(string value)
		{
			SpecialInteraction specialInteraction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(mCurID);
			if (specialInteraction != null)
			{
				int.TryParse(value, out var result);
				specialInteraction.AvailableSwitchFlag = result;
			}
		});
		// Clamps to 0 through the Stamina property's maxValue. With a max of 100, "150" becomes
		// 100, "-5" becomes 0 and "abc" becomes 0. The echoed text always shows the clamped value.
		StaminaCostInput.onEndEdit.AddListener(delegate(string text)
		{
			int.TryParse(text, out var result);
			result = Mathf.Clamp(result, 0, SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(CharacterPropertyType.Stamina).maxValue);
			SpecialInteraction specialInteraction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(mCurID);
			if (specialInteraction != null)
			{
				specialInteraction.StaminaCost = result;
			}
			StaminaCostInput.text = result.ToString();
		});
		// Besides storing the flag, this shows or hides both character-selection sub-panels, but
		// only when a record is selected.
		base.mContainer["SelectChrToggle"].SetToggleOnValueChanged(delegate(bool isOn)
		{
			SpecialInteraction specialInteraction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(mCurID);
			if (specialInteraction != null)
			{
				specialInteraction.SelectChr = isOn;
				base.mContainer["InfoRoot/SelectCharacterRoot"].Active = isOn;
				base.mContainer["InfoRoot/SelectCharacterConditionRoot"].Active = isOn;
			}
		});
		base.mContainer["SelectBackpackToggle"].SetToggleOnValueChanged(delegate(bool isOn)
		{
			SpecialInteraction specialInteraction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(mCurID);
			if (specialInteraction != null)
			{
				specialInteraction.SelectBackpack = isOn;
			}
		});
		// These three toggles map to SelectChrFlag 0, 1 and 2. Only the switched-on event writes,
		// so turning a toggle off leaves the previous flag in place.
		base.mContainer["InfoRoot/SelectCharacterRoot/SelectToggle1"].SetToggleOnValueChanged(delegate(bool isOn)
		{
			if (isOn)
			{
				SpecialInteraction specialInteraction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(mCurID);
				if (specialInteraction != null)
				{
					specialInteraction.SelectChrFlag = 0;
				}
			}
		});
		base.mContainer["InfoRoot/SelectCharacterRoot/SelectToggle2"].SetToggleOnValueChanged(delegate(bool isOn)
		{
			if (isOn)
			{
				SpecialInteraction specialInteraction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(mCurID);
				if (specialInteraction != null)
				{
					specialInteraction.SelectChrFlag = 1;
				}
			}
		});
		base.mContainer["InfoRoot/SelectCharacterRoot/SelectToggle3"].SetToggleOnValueChanged(delegate(bool isOn)
		{
			if (isOn)
			{
				SpecialInteraction specialInteraction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(mCurID);
				if (specialInteraction != null)
				{
					specialInteraction.SelectChrFlag = 2;
				}
			}
		});
		base.mContainer["ClosePanelToggle"].SetToggleOnValueChanged(delegate(bool isOn)
		{
			SpecialInteraction specialInteraction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(mCurID);
			if (specialInteraction != null)
			{
				specialInteraction.ClosePanel = isOn;
			}
		});
		// When IsExpanded is false at the moment the toggle event fires, the node is also
		// selected, which routes through the NodeSelected handler below.
		CatalogTree.NodeToggle.AddListener(delegate(TreeNode<ITreeViewCustomItem> node)
		{
			if (!node.IsExpanded)
			{
				CatalogTree.SelectNode(node);
			}
		});
		// Only leaf items carry a record ID. Selecting a catalog node hides the info area and
		// empties mCurID, so the record handlers find nothing.
		CatalogTree.NodeSelected.AddListener(delegate(TreeNode<ITreeViewCustomItem> selectedNode)
		{
			if (selectedNode.Item is TreeViewCustomItem treeViewCustomItem)
			{
				base.mContainer["InfoRoot"].Active = true;
				mCurID = treeViewCustomItem.StringID;
				UpdateInteractionInfo();
			}
			else
			{
				base.mContainer["InfoRoot"].Active = false;
				mCurID = string.Empty;
			}
		});
		// A canceled edit sets GameTempValue.CanCancel to false. A non-empty, changed value
		// becomes the record's catalog, and its tree node moves under the catalog node found by
		// name, searching mod catalogs when ModID is nonzero. Otherwise the field reverts to the
		// stored catalog.
		base.mContainer["CatalogInputField"].SetInputFieldOnEndEdit(delegate(string value)
		{
			SpecialInteraction specialInteraction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(mCurID);
			if (base.mContainer["CatalogInputField"].InputField.wasCanceled)
			{
				GameTempValue.CanCancel = false;
			}
			if (value.Length > 0 && specialInteraction.Catalog != value)
			{
				specialInteraction.Catalog = value;
				TreeNode<ITreeViewCustomItem> parent = CatalogTree.FindCatalogNode(value, specialInteraction.ModID != 0);
				CatalogTree.ChangeNodeParent(CatalogTree.SelectedNode, parent);
			}
			else
			{
				base.mContainer["CatalogInputField"].InputField.text = specialInteraction.Catalog;
			}
		});
	}

	public override void UnInit()
	{
	}

	/// <summary>
	/// args[0] must be a boxed ulong, or the unboxing cast throws InvalidCastException. mCurID is
	/// emptied first because UpdateCatalogList passes it to the tree data.
	/// </summary>
	public override void Show(params object[] args)
	{
		mCurID = string.Empty;
		mModID = (ulong)args[0];
		UpdateCatalogList();
	}

	public override void Refresh(params object[] args)
	{
	}

	public override void Hide()
	{
		// Null rather than empty, unlike Show and catalog selection.
		mCurID = null;
		TreeViewData.Clear();
	}

	private void UpdateCatalogList()
	{
		// The third argument is true only when no mod is being edited.
		TreeViewData.UpdateData(TreeViewCustomItemType.MapInteraction, mCurID, ModManager.CurModID == 0, true);
	}

	/// <summary>
	/// Builds one labelled toggle per EntityState value. Each toggle adds its value to
	/// AvailableState with OR when checked and removes it with AND-NOT when cleared. If
	/// AvailableState holds A|B, unchecking B leaves A.
	/// </summary>
	private void InitStateList()
	{
		Array values = Enum.GetValues(typeof(EntityState));
		foreach (EntityState item2 in values)
		{
			// Copies the loop value into a local so that each closure captures its own enum value.
			EntityState item = item2;
			TransformContainer transformContainer = base.mContainer[StateList.InstantiateItem(-1, true)];
			transformContainer["Label"].Text.text = item.ToChinese();
			transformContainer.SetToggleOnValueChanged(delegate(bool isToggle)
			{
				SpecialInteraction specialInteraction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(mCurID);
				if (specialInteraction != null)
				{
					if (isToggle)
					{
						specialInteraction.AvailableState |= item;
					}
					else
					{
						specialInteraction.AvailableState &= ~item;
					}
				}
			});
		}
	}

	/// <summary>
	/// Does the same bit-flag toggling as InitStateList, but for the AttachType field and the
	/// InteractionGlobalAttachType values.
	/// </summary>
	private void InitAttachTypeList()
	{
		Array values = Enum.GetValues(typeof(InteractionGlobalAttachType));
		foreach (InteractionGlobalAttachType item2 in values)
		{
			InteractionGlobalAttachType item = item2;
			TransformContainer transformContainer = base.mContainer[AttachTypeList.InstantiateItem(-1, true)];
			transformContainer["Label"].Text.text = item.ToChinese();
			transformContainer.SetToggleOnValueChanged(delegate(bool isToggle)
			{
				SpecialInteraction specialInteraction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(mCurID);
				if (specialInteraction != null)
				{
					if (isToggle)
					{
						specialInteraction.AttachType |= item;
					}
					else
					{
						specialInteraction.AttachType &= ~item;
					}
				}
			});
		}
	}

	/// <summary>
	/// Copies every field of the selected record into the controls. It does nothing when mCurID
	/// resolves to no record.
	/// </summary>
	public void UpdateInteractionInfo()
	{
		SpecialInteraction specialInteraction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(mCurID);
		if (specialInteraction != null)
		{
			base.mContainer["CatalogInputField"].InputField.text = specialInteraction.Catalog;
			base.mContainer["IDText"].Text.text = specialInteraction.ID;
			base.mContainer["NameText"].Text.text = specialInteraction.Name;
			base.mContainer["TooltipText"].Text.text = specialInteraction.Tooltip;
			// A trigger ID that resolves to nothing yields null through the ?. operator, which
			// leaves the button label empty.
			base.mContainer["TriggerBtn"]["Text"].Text.text = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(specialInteraction.TriggerID)?.TriggerName;
			base.mContainer["ConditionTriggerBtn"]["Text"].Text.text = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(specialInteraction.ConditionTrigger)?.TriggerName;
			base.mContainer["ShowTriggerBtn"]["Text"].Text.text = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(specialInteraction.ShowTrigger)?.TriggerName;
			base.mContainer["CharacterTriggerBtn"]["Text"].Text.text = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(specialInteraction.CharacterFilterTrigger)?.TriggerName;
			base.mContainer["SelectChrToggle"].Toggle.SetIsOnWithoutNotify(specialInteraction.SelectChr);
			base.mContainer["InfoRoot/SelectCharacterRoot"].Active = specialInteraction.SelectChr;
			base.mContainer["InfoRoot/SelectCharacterConditionRoot"].Active = specialInteraction.SelectChr;
			base.mContainer["InfoRoot/SelectCharacterRoot/SelectToggle1"].Toggle.SetIsOnWithoutNotify(specialInteraction.SelectChrFlag == 0);
			base.mContainer["InfoRoot/SelectCharacterRoot/SelectToggle2"].Toggle.SetIsOnWithoutNotify(specialInteraction.SelectChrFlag == 1);
			base.mContainer["InfoRoot/SelectCharacterRoot/SelectToggle3"].Toggle.SetIsOnWithoutNotify(specialInteraction.SelectChrFlag == 2);
			base.mContainer["SelectBackpackToggle"].Toggle.SetIsOnWithoutNotify(specialInteraction.SelectBackpack);
			// Uses isOn rather than SetIsOnWithoutNotify, so a change fires the ClosePanelToggle
			// handler, which writes the same value back to the record.
			base.mContainer["ClosePanelToggle"].Toggle.isOn = specialInteraction.ClosePanel;
			base.mContainer["FunctionName"]["InputField"].InputField.text = specialInteraction.FunctionName;
			base.mContainer["Flag"]["InputField"].InputField.text = specialInteraction.AvailableSwitchFlag.ToString();
			base.mContainer["Duration"]["InputField"].InputField.text = specialInteraction.Delay.ToString();
			StaminaCostInput.text = specialInteraction.StaminaCost.ToString();
			AudioBtn.SetText(specialInteraction.AudioName);
			Array values = Enum.GetValues(typeof(EntityState));
			int num = 0;
			foreach (EntityState item in values)
			{
				TransformContainer transformContainer = base.mContainer[StateList.GetItem(num++)];
				// A toggle is on only when all bits of its enum value are set. A value of 0 always
				// passes this test, because x & 0 == 0.
				transformContainer.Toggle.SetIsOnWithoutNotify((specialInteraction.AvailableState & item) == item);
			}
			Array values2 = Enum.GetValues(typeof(InteractionGlobalAttachType));
			num = 0;
			foreach (InteractionGlobalAttachType item2 in values2)
			{
				TransformContainer transformContainer2 = base.mContainer[AttachTypeList.GetItem(num++)];
				transformContainer2.Toggle.SetIsOnWithoutNotify((specialInteraction.AttachType & item2) == item2);
			}
			UpdateDelayTexts();
		}
	}

	/// <summary>
	/// Adds a new record under the selected node's catalog. When nothing is selected, it uses the
	/// first root node whose catalog is marked default.
	/// </summary>
	public void OnAddActionBtnClick()
	{
		TreeNode<ITreeViewCustomItem> tn = CatalogTree.SelectedNode;
		if (tn == null)
		{
			foreach (TreeNode<ITreeViewCustomItem> node in CatalogTree.Nodes)
			{
				if ((node.Item as TreeViewCustomCatalog).IsDefault)
				{
					tn = node;
					break;
				}
			}
		}
		Action<string> action = delegate(string newID)
		{
			if (!string.IsNullOrEmpty(newID))
			{
				// CheckInfoID adjusts the entered ID for mModID before the existence check, so the
				// check and the add use the same final ID.
				newID = Custom.Util.CheckInfoID(newID, mModID);
				if (SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(newID) == null)
				{
					SpecialInteraction specialInteraction = SingletonMonoBehaviour<MapInteractionModel>.Instance.AddSpecialInteraction(newID, mModID);
					// A selected item uses its parent catalog. A selected root catalog has no
					// parent and is used directly.
					TreeNode<ITreeViewCustomItem> treeNode = tn.Parent ?? tn;
					// A mod record placed in a non-mod catalog is moved to the mod catalog with
					// the same name, so mod and base entries stay in separate branches.
					if (specialInteraction.ModID > 0 && !treeNode.Item.IsModCatalog())
					{
						treeNode = CatalogTree.FindCatalogNode(treeNode.Item.GetName(), isMod: true);
					}
					specialInteraction.Catalog = treeNode.Item.GetName();
					CatalogTree.CreateNode(TreeViewCustomItemType.MapInteraction, specialInteraction.ModID, specialInteraction.ID, specialInteraction.Name, treeNode);
					// Saved right away, so the new record exists on disk even if the user never
					// presses save.
					SingletonMonoBehaviour<MapInteractionModel>.Instance.SaveSpecialInteracion(specialInteraction);
				}
				else
				{
					SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
					{
						Content = "此ID已存在，请重新设置ID",
						YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
						Buttons = PromptButton.Yes
					});
				}
			}
		};
		// When no mod is being edited, the ID is the next value of the "Interaction" counter and
		// no prompt is shown. Otherwise the user enters the ID in a string editor.
		if (ModManager.CurModID == 0)
		{
			string obj = SingletonMonoBehaviour<GlobalManager>.Instance.GetNextID("Interaction").ToString();
			action(obj);
		}
		else
		{
			SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", string.Empty, TMP_InputField.LineType.MultiLineSubmit, action));
		}
	}

	/// <summary>
	/// Clones the selected record under a new ID into the catalog of the selected node's parent.
	/// CloneSpecialInteraction returning null is treated as an ID clash and shown as a prompt.
	/// </summary>
	private void OnDuplicateBtn()
	{
		SpecialInteraction interaction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(mCurID);
		if (interaction == null)
		{
			return;
		}
		Action<string> action = delegate(string newID)
		{
			if (!string.IsNullOrEmpty(newID))
			{
				// Uses ModManager.CurModID, not mModID, for both the ID check and the clone's mod.
				newID = Custom.Util.CheckInfoID(newID, ModManager.CurModID);
				SpecialInteraction specialInteraction = SingletonMonoBehaviour<MapInteractionModel>.Instance.CloneSpecialInteraction(interaction, newID, ModManager.CurModID);
				if (specialInteraction != null)
				{
					TreeNode<ITreeViewCustomItem> treeNode = CatalogTree.SelectedNode.Parent;
					if (specialInteraction.ModID > 0 && !treeNode.Item.IsModCatalog())
					{
						treeNode = CatalogTree.FindCatalogNode(treeNode.Item.GetName(), isMod: true);
					}
					specialInteraction.Catalog = treeNode.Item.GetName();
					CatalogTree.CreateNode(TreeViewCustomItemType.MapInteraction, specialInteraction.ModID, specialInteraction.ID, specialInteraction.Name, treeNode);
					SingletonMonoBehaviour<MapInteractionModel>.Instance.SaveSpecialInteracion(specialInteraction);
				}
				else
				{
					SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
					{
						Content = "已存在相同ID的效果",
						YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
						Buttons = PromptButton.Yes
					});
				}
			}
		};
		if (ModManager.CurModID == 0)
		{
			string obj = SingletonMonoBehaviour<GlobalManager>.Instance.GetNextID("Interaction").ToString();
			action(obj);
		}
		else
		{
			// In mod mode, the editor opens prefilled with the current ID as a starting point for
			// the copy's ID.
			SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", mCurID, TMP_InputField.LineType.MultiLineSubmit, action));
		}
	}

	/// <summary>
	/// Persists only the selected record. Other edited records stay unsaved in memory.
	/// </summary>
	private void OnSaveBtn()
	{
		SpecialInteraction specialInteraction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(mCurID);
		if (specialInteraction != null)
		{
			SingletonMonoBehaviour<MapInteractionModel>.Instance.SaveSpecialInteracion(specialInteraction);
		}
	}

	private void OnSaveAllBtn()
	{
		// Saves every record belonging to the mod passed to Show.
		SingletonMonoBehaviour<MapInteractionModel>.Instance.SaveAllSpecialInteracion(mModID);
	}

	/// <summary>
	/// Renames the selected record. The model's SetMapInteractionID decides whether the rename
	/// succeeds, and on false nothing in the panel changes.
	/// </summary>
	public void OnEditIDBtnClick()
	{
		if (string.IsNullOrEmpty(mCurID))
		{
			return;
		}
		Action<string> action = delegate(string newID)
		{
			if (!string.IsNullOrEmpty(newID))
			{
				newID = Custom.Util.CheckInfoID(newID, mModID);
				if (SingletonMonoBehaviour<MapInteractionModel>.Instance.SetMapInteractionID(mCurID, newID, mModID))
				{
					// mCurID must follow the rename, or every later handler would look up the old
					// ID.
					mCurID = newID;
					base.mContainer["IDText"].Text.text = newID;
					if (CatalogTree.SelectedNode.Item is TreeViewCustomItem treeViewCustomItem)
					{
						treeViewCustomItem.StringID = newID;
					}
					// Re-sorts the siblings with the tree's own comparison so the renamed entry
					// moves to its ordered place.
					CatalogTree.SelectedNode.Parent.Nodes.Sort(CatalogTree.GetComparison());
				}
			}
		};
		SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("输入ID", mCurID, TMP_InputField.LineType.MultiLineSubmit, action));
	}

	/// <summary>
	/// Asks for confirmation, then deletes the record from the model and removes its node from the
	/// parent's children. The prompt text is formatted with the ID.
	/// </summary>
	private void OnDeleteInteractionBtnClick()
	{
		if (!string.IsNullOrEmpty(mCurID))
		{
			Action<bool> callback = delegate(bool confirm)
			{
				if (confirm)
				{
					SingletonMonoBehaviour<MapInteractionModel>.Instance.DeleteInteraction(mCurID);
					TreeNode<ITreeViewCustomItem> parent = CatalogTree.SelectedNode.Parent;
					parent.Nodes.Remove(CatalogTree.SelectedNode);
				}
			};
			string content = Singleton<LocalizationManager>.Instance.Format("删除后将无法恢复，是否确实要删除{0}？", mCurID);
			SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
			{
				Content = content,
				Callback = callback,
				Buttons = (PromptButton.Yes | PromptButton.No)
			});
		}
	}

	/// <summary>
	/// Renames the display name. The edit updates the record, the label and the tree item's name,
	/// so the tree shows the new name.
	/// </summary>
	public void OnEditNameBtnClick()
	{
		SpecialInteraction interaction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(mCurID);
		if (interaction != null)
		{
			Action<string> action = delegate(string newName)
			{
				interaction.Name = newName;
				base.mContainer["NameText"].Text.text = newName;
				if (CatalogTree.SelectedNode.Item is TreeViewCustomItem treeViewCustomItem)
				{
					treeViewCustomItem.Name = interaction.Name;
				}
			};
			// The first argument of the editor is empty, unlike the ID editors, which pass a title
			// string.
			SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(string.Empty, interaction.Name, TMP_InputField.LineType.MultiLineSubmit, action));
		}
	}

	/// <summary>
	/// The tooltip editor uses MultiLineNewline, so Enter inserts a line break instead of
	/// submitting, unlike the other string editors here.
	/// </summary>
	public void OnEditTooltipBtnClick()
	{
		SpecialInteraction interaction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(mCurID);
		if (interaction != null)
		{
			Action<string> action = delegate(string value)
			{
				interaction.Tooltip = value;
				base.mContainer["TooltipText"].Text.text = value;
			};
			SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(string.Empty, interaction.Tooltip, TMP_InputField.LineType.MultiLineNewline, action));
		}
	}

	/// <summary>
	/// Clears every delay-text row, then rebuilds one row per string, each with edit and remove
	/// buttons. It is rebuilt in full after every change, because each row captures its list index
	/// and RemoveAt shifts later entries.
	/// </summary>
	private void UpdateDelayTexts()
	{
		DelayTextList.Clear(true);
		SpecialInteraction interaction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(mCurID);
		if (interaction == null || interaction.DelayTexts == null)
		{
			return;
		}
		for (int j = 0; j < interaction.DelayTexts.Count; j++)
		{
			// Captured per row. With two texts, removing index 0 moves the second text to index 0,
			// and the rebuild binds it to 0.
			int index = j;
			string item = interaction.DelayTexts[j];
			TransformContainer transformContainer = base.mContainer[DelayTextList.InstantiateItem(-1, true)];
			transformContainer["Text"].Text.text = item;
			transformContainer["Button"].SetButtonOnClick(delegate
			{
				Action<string> action = delegate(string text)
				{
					interaction.DelayTexts[index] = text;
					UpdateDelayTexts();
				};
				SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(item, action, TMP_InputField.LineType.MultiLineSubmit));
			});
			transformContainer["RemoveBtn"].SetButtonOnClick(delegate
			{
				interaction.DelayTexts.RemoveAt(index);
				if (interaction.DelayTexts.Count == 0)
				{
					// An emptied list is reset to null, which the null check above and the
					// AddTextBtn handler both handle.
					interaction.DelayTexts = null;
				}
				UpdateDelayTexts();
			});
		}
	}

	/// <summary>
	/// Opens the trigger editor for the mod being edited, or 0 when there is none, with the current
	/// trigger preselected. The callback stores the chosen ID and shows its name, or nothing when
	/// the ID does not resolve.
	/// </summary>
	private void OnTriggerBtn()
	{
		SpecialInteraction interaction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(mCurID);
		if (interaction != null)
		{
			Action<string> callback = delegate(string selectedTriggerID)
			{
				interaction.TriggerID = selectedTriggerID;
				Trigger trigger2 = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(selectedTriggerID);
				base.mContainer["TriggerBtn"]["Text"].Text.text = ((trigger2 != null) ? trigger2.TriggerName : null);
			};
			SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.TriggerEditor, (ulong)(Custom.Distribution.ModManager.CurInEditMod?.Id ?? 0), interaction.TriggerID, callback);
		}
	}

	/// <summary>
	/// Does the same as OnTriggerBtn, but for ConditionTrigger.
	/// </summary>
	private void OnConditionTriggerBtn()
	{
		SpecialInteraction interaction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(mCurID);
		if (interaction != null)
		{
			Action<string> callback = delegate(string selectedTriggerID)
			{
				interaction.ConditionTrigger = selectedTriggerID;
				Trigger trigger2 = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(selectedTriggerID);
				base.mContainer["ConditionTriggerBtn"]["Text"].Text.text = ((trigger2 != null) ? trigger2.TriggerName : null);
			};
			SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.TriggerEditor, (ulong)(Custom.Distribution.ModManager.CurInEditMod?.Id ?? 0), interaction.ConditionTrigger, callback);
		}
	}

	/// <summary>
	/// Does the same as OnTriggerBtn, but for CharacterFilterTrigger, which is shown only while
	/// SelectChr is on.
	/// </summary>
	private void OnCharacterTriggerBtn()
	{
		SpecialInteraction interaction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(mCurID);
		if (interaction != null)
		{
			Action<string> callback = delegate(string selectedTriggerID)
			{
				interaction.CharacterFilterTrigger = selectedTriggerID;
				Trigger trigger2 = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(selectedTriggerID);
				base.mContainer["CharacterTriggerBtn"]["Text"].Text.text = ((trigger2 != null) ? trigger2.TriggerName : null);
			};
			SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.TriggerEditor, (ulong)(Custom.Distribution.ModManager.CurInEditMod?.Id ?? 0), interaction.CharacterFilterTrigger, callback);
		}
	}

	/// <summary>
	/// Clearing sets the field to null rather than an empty string, and blanks the label.
	/// </summary>
	private void OnClearCharacterTriggerBtn()
	{
		SpecialInteraction specialInteraction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(mCurID);
		if (specialInteraction != null)
		{
			specialInteraction.CharacterFilterTrigger = null;
			base.mContainer["CharacterTriggerBtn"]["Text"].Text.text = string.Empty;
		}
	}

	/// <summary>
	/// Does the same as OnTriggerBtn, but for ShowTrigger.
	/// </summary>
	private void OnShowTriggerBtn()
	{
		SpecialInteraction interaction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(mCurID);
		if (interaction != null)
		{
			Action<string> callback = delegate(string selectedTriggerID)
			{
				interaction.ShowTrigger = selectedTriggerID;
				Trigger trigger2 = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(selectedTriggerID);
				base.mContainer["ShowTriggerBtn"]["Text"].Text.text = ((trigger2 != null) ? trigger2.TriggerName : null);
			};
			SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.TriggerEditor, (ulong)(Custom.Distribution.ModManager.CurInEditMod?.Id ?? 0), interaction.ShowTrigger, callback);
		}
	}

	private void OnClearTriggerBtn()
	{
		SpecialInteraction specialInteraction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(mCurID);
		if (specialInteraction != null)
		{
			specialInteraction.TriggerID = null;
			base.mContainer["TriggerBtn"]["Text"].Text.text = string.Empty;
		}
	}

	private void OnClearShowTriggerBtn()
	{
		SpecialInteraction specialInteraction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(mCurID);
		if (specialInteraction != null)
		{
			specialInteraction.ShowTrigger = null;
			base.mContainer["ShowTriggerBtn"]["Text"].Text.text = string.Empty;
		}
	}

	private void OnClearConditionTriggerBtn()
	{
		SpecialInteraction specialInteraction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(mCurID);
		if (specialInteraction != null)
		{
			specialInteraction.ConditionTrigger = null;
			base.mContainer["ConditionTriggerBtn"]["Text"].Text.text = string.Empty;
		}
	}

	/// <summary>
	/// Looks up the current audio asset so the picker can preselect it. The callback stores the
	/// picked asset's LongName, which UpdateInteractionInfo later shows on the button.
	/// </summary>
	private void OnAudioBtn()
	{
		SpecialInteraction interaction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(mCurID);
		if (interaction != null)
		{
			AnimAudio animAudio = EditableAssetsManager.GetAudio(interaction.AudioName);
			Action<IEditableAsset> callback = delegate(IEditableAsset o)
			{
				interaction.AudioName = o.LongName;
				AudioBtn.SetText(interaction.AudioName);
			};
			SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditableAssetPicker, EditableAssetType.Audio, animAudio, callback);
		}
	}

	/// <summary>
	/// Resets AudioName to null and blanks the button text.
	/// </summary>
	private void OnClearAudioBtn()
	{
		SpecialInteraction specialInteraction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(mCurID);
		if (specialInteraction != null)
		{
			specialInteraction.AudioName = null;
			AudioBtn.SetText(string.Empty);
		}
	}
}
