/*
 * Pre-battle panel that lists player and enemy characters and lets each school member be given one
 * battle medicine before the fight starts. Show takes pooled lists and maps that Hide disposes and
 * recycles, so every Show must be matched by a Hide. MedicineUsedCountMap counts how many units of
 * each item are reserved across characters, while ChrUsedMedicineMap holds each character's chosen
 * item. Other characters may get the first battle medicine from their own backpack automatically.
 * The battle button consumes every assigned medicine, then enters battle behind a fade.
 */
using System;
using System.Collections.Generic;
using Custom;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PanelBattlePrepare : PanelBase
{
	public ItemList ChrList;
	public Transform PlayerRoot;
	public Transform EnemyRoot;

	/// <summary>
	/// Player IDs followed by enemy IDs in display order; handed whole to the character detail
	/// panel.
	/// </summary>
	private List<int> ChrIDList;
	//已使用药材的个数
	private Dictionary<int, int> MedicineUsedCountMap;
	//key角色id value 药材id
	private Dictionary<int, int> ChrUsedMedicineMap;
	//角色图片集合，为了释放资源
	private List<CharacterImageItem> ChrImageItemList;
	//是否正在关闭
	private bool IsClosing;

	public override void Init(params object[] args)
	{
		mContainer["PrepareDoneBtn"].SetButtonOnClick(OnBattleBtnClick);
		mContainer["FormationBtn"].SetButtonOnClick(delegate
		{
			UIManager.Instance.OpenUnique(PanelEnum.FormationSetting);
		});
		mContainer["PrepareRoot/bg/CharacterBtn"].SetButtonOnClick(() =>
		{
			// Detail opens on the first ID, which is the first player character because players
			// are added first.
			UIManager.Instance.OpenUnique(PanelEnum.CharacterDetailWithList, ChrIDList, ChrIDList[0], UIAccess.BattlePrepare);
		});
		mContainer["PrepareRoot/bg/Toggle"].SetToggleOnValueChanged(delegate(bool isOn)
		{
			// The toggle writes straight to BattleManager; Show sets it without notify, so loading
			// the value never writes back.
			BattleManager.Instance.mAutoBattle = isOn;
		});
		ChrList.Init();
	}
	public override void UnInit()
	{
		
	}

	public override void Show(params object[] args)
	{
		// Cleared on each Show so the battle button works again after a previous close.
		IsClosing = false; 
		//标题：什么战斗
		//我方列表
		//对手列表
		//按钮，退出战斗/开始战斗
		MapModel.Instance.AddState(MapPlayerState.Attacked);
		// Pooled containers taken here are released in Hide.
		ChrIDList = ListPool<int>.Get();
		ChrImageItemList = ListPool<CharacterImageItem>.Get();
		MedicineUsedCountMap = DictionaryPool<int, int>.Get();
		ChrUsedMedicineMap = DictionaryPool<int, int>.Get();
		//关闭交互弹出界面（除了菜单可用界面
		UIManager.Instance.CloseAllPopUpExceptFor((int)PanelEnum.MapPopMenu);
		// Calls the private parameterless overload that builds the UI.
		Show();
	}
	
	public override void Refresh(params object[] args)
	{
		
	}
	
	public override void Hide()
	{
		MapModel.Instance.RemoveState(MapPlayerState.Attacked);
		// Character images are disposed before their list is recycled, releasing their resources.
		foreach (var item in ChrImageItemList)
		{
			item.Dispose();
		}
		ListPool<int>.Recycle(ChrIDList);
		ListPool<CharacterImageItem>.Recycle(ChrImageItemList);
		DictionaryPool<int, int>.Recycle(MedicineUsedCountMap);
		DictionaryPool<int, int>.Recycle(ChrUsedMedicineMap);
	}

	private void Show()
	{
		// The battle type's numeric value indexes BattleTypeTexts to pick the localization key.
		mContainer["PrepareRoot/bg/Title/Text"].TextMeshProUGUI.text =
			Singleton<LocalizationManager>.Instance.GetText(BattleModel.Instance.mGameData
				.BattleTypeTexts[(int)BattleManager.Instance.GetBattleType()]);
		mContainer["PrepareRoot/bg/Toggle"].Toggle.SetIsOnWithoutNotify(BattleManager.Instance.mAutoBattle);
		ChrList.Clear();
		ShowChrList();
	}
	
	private void ShowChrList()
	{
		//扫描玩家可用的角色清单
		List<int> chrIDList = BattleManager.Instance.GetBattlePlayers();
		// Player rows go under PlayerRoot and enemy rows under EnemyRoot, both created from the
		// same ItemList.
		foreach (int chrID in chrIDList)
		{
			ChrIDList.Add(chrID);
			TransformContainer item = mContainer[ChrList.InstantiateItem()];
			item.transform.SetParent(PlayerRoot);
			SetChrItem(item, chrID, false);
		}

		//扫描AI中的角色清单
		List<int>enemyChrIDList = BattleManager.Instance.GetBattleEnemies();
		foreach (int chrID in enemyChrIDList)
		{
			ChrIDList.Add(chrID);
			TransformContainer item = mContainer[ChrList.InstantiateItem()];
			item.transform.SetParent(EnemyRoot);
			SetChrItem(item, chrID, true);
		}

		//重置滑动列表到初始位置
		//玩家滚动列表重置到初始位置
		var scrollRect = mContainer["PrepareRoot/bg/Scroll View"].ScrollRect;
		// Stop inertia first so scrolling does not move the content again after the reset.
		scrollRect.StopMovement();
		scrollRect.content.anchoredPosition = Vector2.zero;
		//敌人滚动列表重置到初始位置
		scrollRect = mContainer["PrepareRoot/bg/Scroll View2"].ScrollRect;
		scrollRect.StopMovement();
		scrollRect.content.anchoredPosition = Vector2.zero;
	}

	/// <summary>
	/// 更新角色药水信息
	/// </summary>
	/// <param name="container"></param>
	/// <param name="chrID"></param>
	private void UpdateChrMedicine(TransformContainer container, int chrID)
	{
		int medicineID;
		// With a chosen medicine its name replaces the icon; without one the name is emptied and
		// the icon is shown.
		if (ChrUsedMedicineMap.TryGetValue(chrID, out medicineID))
		{
			ItemData medicine = ItemModel.Instance.GetItemDataByID(medicineID);
			container["PillName"].TextMeshProUGUI.text = medicine.GetName();
			container["PillName/Icon"].Active = false;
		}
		else
		{
			container["PillName"].TextMeshProUGUI.text = string.Empty;
			container["PillName/Icon"].Active = true;
		}
	}
	
	/// <summary>
	/// 给角色状态UI赋值
	/// </summary>
	/// <param name="chr"></param>
	private void SetChrItem(TransformContainer container, int chrID, bool isEnemy)
	{
		Character chr = CharacterModel.Instance.GetChrByID(chrID);
		container["NameText"].TextMeshProUGUI.text = chr.GetName();
		if (!isEnemy)
		{
			// Player names are drawn in teal and enemy names in red.
			container["NameText"].TextMeshProUGUI.color = new Color(0f, 0.7843137f, 0.7843137f);
		}
		else
		{
			container["NameText"].TextMeshProUGUI.color = new Color(1f, 0f, 0f);
		}
		//设置角色头像
		CharacterImageItem item = CharacterImageItem.Get(container["ImageItem"].transform, 0.32f);
		item.SetCharacterImageSet(chr);
		ChrImageItemList.Add(item);
		// School members pick medicine by hand; every other character is handled in the else
		// branch.
		if (chr.IsJoinedSchool())
		{
			//对本门派人物
			container["MedicineBtn"].Button.interactable = true;
			//更新角色辅助战斗药品
			UpdateChrMedicine(container, chrID);
			// Tooltip content is built each time it opens, so it reflects the current choice.
			Func<PanelBase> panelBase = delegate
			{
				int medicineID;
				PanelBase panel;
				if (ChrUsedMedicineMap.TryGetValue(chrID, out medicineID))
				{
					ItemData medicine = ItemModel.Instance.GetItemDataByID(medicineID);
					ItemDetailUIArgs args = ItemDetailUIArgs.Get();
					
					args.Item = medicine;
					panel = UIManager.Instance.OpenUnique(PanelEnum.ItemDetail, args);
				}
				else
				{
					panel = UIManager.Instance.OpenUnique(PanelEnum.ToolTip, "选择辅助战斗药品");
				}
				return panel;
			};
			container["MedicineBtn"].ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, panelBase);
			container["MedicineBtn"].SetButtonOnClick(delegate
			{
				using (ListPool<KeyValuePair<int, int>>.Block(out List<KeyValuePair<int, int>> availableMedicineList))
				{
					// Invade battles draw from the vault and all others from the backpack,
					// matching where OnBattleBtnClick consumes.
					InventoryType invType
						= (BattleManager.Instance.GetBattleType() ==
						   BattleType.Invade) ? InventoryType.Vault : InventoryType.Backpack;
					InventoryList inventoryList = ItemModel.Instance.Inventory[invType].GetInventoryList(
						(int)ItemType.Medicine);
					//搜集可选择药材列表
					foreach (int instID in inventoryList)
					{
						ItemData itemData = ItemModel.Instance.GetItemDataByID(instID);
						//判断是不是药材
						ItemInfo itemInfo;
						// Items without info, or not of the battle-medicine subtype, are skipped.
						if (!ItemModel.Instance.TryGetItemInfo(itemData?.InfoID, out itemInfo))
						{
							continue;
						}

						//判断是不是辅助战斗药材
						if (itemInfo.SubType != (int)ItemSubType.BattleMedicine)
						{
							continue;
						}

						//加入没被使用的
						int usedCount;
						MedicineUsedCountMap.TryGetValue(itemData.ID, out usedCount);
						// Only stock left after reservations is offered. For example, Amount 3
						// with 2 reserved lists 1 remaining, and a fully reserved item is left
						// out.
						if (itemData.Amount - usedCount > 0)
						{
							availableMedicineList.Add(new KeyValuePair<int, int>(itemData.ID,itemData.Amount - usedCount));
						}
					}

					//药品选择委托
					Action<int> medicineSelectAction = delegate(int medicineID)
					{
						// An ID of -1 from the selection panel means clear this character's
						// choice.
						if (medicineID != -1)
						{
							//增加选取的药品已使用数量
							int usedCount;
							MedicineUsedCountMap.TryGetValue(medicineID, out usedCount);
							// Reserves the new item, then releases the old one. Picking the same
							// item again adds 1 and subtracts 1, leaving its count unchanged.
							MedicineUsedCountMap[medicineID] = usedCount + 1; 
							//判断当前角色是不是已经有药材了，如果有的话取消已使用药材数量的记录
							int currentMedicineID;
							if (ChrUsedMedicineMap.TryGetValue(chrID, out currentMedicineID))
							{
								MedicineUsedCountMap.TryGetValue(currentMedicineID, out usedCount);
								MedicineUsedCountMap[currentMedicineID] = usedCount - 1;
							}
							ChrUsedMedicineMap[chrID] = medicineID;
						}
						else
						{
							//取消选择，归还当前药材的已使用数量
							int currentMedicineID;
							if (ChrUsedMedicineMap.TryGetValue(chrID, out currentMedicineID))
							{
								int usedCount;
								MedicineUsedCountMap.TryGetValue(currentMedicineID, out usedCount);
								MedicineUsedCountMap[currentMedicineID] = usedCount - 1;
								// Only a character who already has a choice has a reservation to
								// release.
								ChrUsedMedicineMap.Remove(chrID);
							}
						}
						// This row is refreshed after either branch.
						UpdateChrMedicine(container, chrID);
					};
					UIManager.Instance.OpenUnique(PanelEnum.SelectMedicine, availableMedicineList, medicineSelectAction);
				}
			});
		}
		else
		{
			ItemData medicine = null;
			// Other characters get a medicine only when they are not random-quest entities and the
			// battle is not Compete. The first battle medicine in their own backpack is recorded
			// as their choice.
			string entityID = MapEntityModel.Instance.GetEntityIDByChrID(chr.ID);
			//Ai战且不是随机任务
			if (!RandomQuestModel.Instance.IsQuestEntity(entityID) && BattleManager.Instance.GetBattleType() != BattleType.Compete)
			{
				//检测是否携带辅助战斗药材
				if(chr.Backpack != null)
				{
					foreach (int instID in chr.Backpack)
					{
						ItemData itemData = ItemModel.Instance.GetItemDataByID(instID);
						//判断是不是药材
						ItemInfo itemInfo;
						if (!ItemModel.Instance.TryGetItemInfo(itemData?.InfoID, out itemInfo))
						{
							continue;
						}

						//判断是不是辅助战斗药材
						if (itemInfo.SubType != (int)ItemSubType.BattleMedicine)
						{
							continue;
						}

						medicine = itemData;
						ChrUsedMedicineMap[chrID] = instID;
						break;
					}
				}
			}
			//防止覆盖
			container["MedicineBtn"].Button.interactable = false;
			// These rows are read-only, so the button is disabled and the icon hidden either way.
			container["PillName/Icon"].Active = false;
			if (medicine != null)
			{
				container["PillName"].TextMeshProUGUI.text = medicine.GetName();
				Func<PanelBase> panelBase = delegate
				{
					ItemDetailUIArgs args = ItemDetailUIArgs.Get();
					args.Item = medicine;
					PanelBase panel;
					panel = UIManager.Instance.OpenUnique(PanelEnum.ItemDetail, args);
					return panel;
				};
				container["MedicineBtn"].ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, panelBase);
			}
			else
			{
				// With no medicine the row shows fixed placeholder text and its tooltip is
				// removed.
				container["PillName"].TextMeshProUGUI.text = "无";
				container["MedicineBtn"].ToolTip.UnInit();
			}
		}
	}

	//战斗按钮点击
	public void OnBattleBtnClick()
	{
		// IsClosing is set before anything is consumed, so repeated clicks or confirm input cannot
		// consume medicine twice.
		if (IsClosing)
		{
			return;
		}

		//提前锁定关闭操作
		IsClosing = true;
		//正式进入战斗逻辑
		//判断要不要消耗辅助战斗医材
		//ai战
		foreach (var chrMedicine in ChrUsedMedicineMap)
		{
			// Each assigned medicine applies its effect once to its character.
			Character chr = CharacterModel.Instance.GetChrByID(chrMedicine.Key);
			chr.ApplyItemEffect(ItemModel.Instance.GetItemDataByID(chrMedicine.Value), 1 ,false);
			//门派成员药材
			if (chr.IsJoinedSchool())
			{
				// School members use up one unit from the vault in Invade battles and from the
				// backpack otherwise.
				if (BattleManager.Instance.GetBattleType() == BattleType.Invade)
				{
					//入侵深入药材存仓中
					ItemModel.Instance.Inventory.ConsumeItemByDataID(InventoryType.Vault, chrMedicine.Value, 1, MsgShowType.None);
				}
				else
				{
					ItemModel.Instance.Inventory.ConsumeItemByDataID(InventoryType.Backpack, chrMedicine.Value, 1, MsgShowType.None);
				}
			}
			//AI药材
			else
			{
				ItemData medicine = ItemModel.Instance.GetItemDataByID(chrMedicine.Value);
				// Other characters' medicine is decremented on the item itself. At zero it is
				// removed from the character's backpack and deleted.
				medicine.Amount -= 1;
				if (medicine.Amount <= 0)
				{
					chr.Backpack?.Remove(medicine.ID);
					ItemModel.Instance.DeleteItem(medicine, ItemStorageType.PersonalBackpack);
				}
			}
		}
		//播放一个淡入动画，再关闭
		UIManager.Instance.AddFadeBlocker(10, 0.5f, () =>
		{
			// Entering battle and closing this panel both happen inside the fade callback.
			BattleManager.Instance.EnterBattle();
			UIManager.Instance.Close(this);
		});

	}
	
	public override void OnConfirm()
	{
		//确定
		OnBattleBtnClick();
	}
	/// <summary>
	/// Cancel does nothing on this panel.
	/// </summary>
	public override void OnCancel()
	{
		//取消
	}
}
