/*
 * Shows the end-of-battle result panel. Show reads the result from BattleManager, sets the title
 * and fills MsgList with one row per player character. On a win or loss, SetExp both applies
 * experience and potential to characters and shows the amounts; the other outcomes show zero rows.
 * A switch button toggles the result block. Close requests are ignored until a quarter second of
 * unscaled time has passed since Show, and closing exits the battle.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine;
using Custom;
using TMPro;
using Object = UnityEngine.Object;

public class PanelBattleOver : PanelBase
{
	//战斗结果信息
	public ItemList MsgList;

	//标题
	public TextMeshProUGUI TitleText;
	
	/// <summary>
	/// Unscaled seconds since Show, advanced by Update; OnCloseBtnClick refuses to close until this
	/// reaches 0.25.
	/// </summary>
	private float Duration;

	public override void Init(params object[] args)
	{
		MsgList.Init();
		//初始化确定按钮
		mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtnClick);
		mContainer["SwitchBtn"].SetButtonOnClick(OnSwitchBtn);
	}
	public override void UnInit()
	{
		
	}
	
	public override void Show(params object[] args)
	{
		// Reset the timer and clear old rows before SetResult adds new ones, so reopening never
		// keeps the previous battle's list.
		Duration = 0f;
		MsgList.Clear();
		// SetResult must run before the setting check, because the hidden branch passes on the
		// title text it writes.
		SetResult(BattleManager.Instance.GetBattleResult());
		//关闭合成/分解界面
		UIManager.Instance.CloseUnique(PanelEnum.CharacterDetailWithList);
		if (GlobalUserSettingManager.Setting.AutoHidePanelBattleOver)
		{
			mContainer["ResultRoot"].Active = false;
			mContainer["root/Buttons/SwitchBtn/Text"].TextMeshProUGUI.text = "显示结算";
			RecordModel.Instance.AddFloatText(TitleText.text);
		}
		else
		{
			mContainer["ResultRoot"].Active = true;
			mContainer["root/Buttons/SwitchBtn/Text"].TextMeshProUGUI.text = "隐藏结算";
		}
	}
	
	public override void Refresh(params object[] args)
	{
		
	}
	public override void Hide()
	{
	}

	/// <summary>
	/// 设置战斗结果
	/// </summary>
	/// <param name="battleResult"></param>
	private void SetResult(BattleResult battleResult)
	{
		// Each outcome picks a localized title. Only win and lose go through SetExp; halt, escape
		// and surrender fill zero rows, and any other value leaves the list empty after Clear.
		switch (battleResult)
		{
			case BattleResult.PlayerWin:
				//战斗胜利
				TitleText.text = Singleton<LocalizationManager>.Instance.GetText("1383");
				SetExp(true);
				break;
			case BattleResult.PlayerLose:
				//战斗失败
				if (BattleManager.Instance.IsTimeout)
				{
					// A lost battle that ended by timeout gets its own title instead of the plain
					// loss title.
					TitleText.text = Singleton<LocalizationManager>.Instance.GetText("1536");
				}
				else
				{
					TitleText.text = Singleton<LocalizationManager>.Instance.GetText("1384");
				}
			
				SetExp(false);
				break;
			case BattleResult.Halt:
				//停止战斗
				TitleText.text = Singleton<LocalizationManager>.Instance.GetText("1385");
				ShowDefaultList();
				break;
			case BattleResult.PlayerEscape:
				//逃跑
				TitleText.text = Singleton<LocalizationManager>.Instance.GetText("1386");
				ShowDefaultList();
				break;
			case BattleResult.Surrender:
				//投降
				TitleText.text = Singleton<LocalizationManager>.Instance.GetText("1474");
				ShowDefaultList();
				break;
		}
	}

	/// <summary>
	/// 显示经验
	/// </summary>
	private void SetExp(bool isWin)
	{
		//经验值表，key为自己方的chr
		Dictionary<int, int> playerExpMap = DictionaryPool<int, int>.Get();
		
		//潜力值表
		Dictionary<int, int> playerPotentialMap = DictionaryPool<int, int>.Get();
		
		//经验值表，key为对方的chr
		Dictionary<int, int> enemyExpMap = DictionaryPool<int, int>.Get();
		
		//对方的单位，这是给对方增加经验用的，获取一次减少一次运算量
		List<BattleEntity> enemies = ListPool<BattleEntity>.Get();
		// Enemy entities are fetched once and reused by the pairwise loop and by the head-count
		// comparison below.
		BattleManager.Instance.GetEntityList((int)BattleTeam.TEAM_ENEMY, enemies);
		
		//先算经验
		//玩家每一个人都和对方的每一个人进行动态数值计算，得到玩家每个人最终获取经验值列表和潜力值列表
		for (int i = 0; i < BattleManager.Instance.PlayerChrIDList.Count; i++)
		{
			Character playerChr =
				CharacterModel.Instance.GetChrByID(BattleManager.Instance.PlayerChrIDList[i]);
			// Every player character is paired with every enemy. The player sums experience times
			// ExpMultiple and potential times PotentialMultiple, and the enemy sums unmultiplied
			// experience. For example, 2 players and 3 enemies make 6 pairs: each player adds 3
			// gains and each enemy adds 2.
			for (int j = 0; j < enemies.Count; j++)
			{
				//当前获取经验的角色
				//对方当前角色
				BattleEntity enemyEntity = enemies[j];
				int playerGainExp = BattleManager.Instance.CalcGainExperience(playerChr, enemyEntity.Chr) * BattleManager.Instance.ExpMultiple;
				int enemyGainExp = BattleManager.Instance.CalcGainExperience(enemyEntity.Chr, playerChr);
				int playerGainPotential = BattleManager.Instance.CalcGainPotential(playerChr,enemyEntity.Chr) * BattleManager.Instance.PotentialMultiple;
				//给当前攻击玩家增加经验和潜力
				int currentPlayerExp;
				// TryGetValue yields 0 for a missing key, so the first pair starts each sum from
				// zero.
				playerExpMap.TryGetValue(playerChr.ID, out currentPlayerExp);
				playerExpMap[playerChr.ID] = currentPlayerExp + playerGainExp;
				int currentPotentialExp;
				playerPotentialMap.TryGetValue(playerChr.ID, out currentPotentialExp);
				playerPotentialMap[playerChr.ID] = playerGainPotential + currentPotentialExp;
				//给当前被攻击敌人增加经验
				int currentEnemyExp;
				enemyExpMap.TryGetValue(enemyEntity.Chr.ID, out currentEnemyExp);
				enemyExpMap[enemyEntity.Chr.ID] = currentEnemyExp + enemyGainExp;
			}
		}

		//给敌人增加经验
		foreach (var pair in enemyExpMap)
		{
			// Enemy experience is applied here; the factor computed next scales only player
			// potential, never experience.
			Character enemyChr = CharacterModel.Instance.GetChrByID(pair.Key);
			enemyChr.ChangeStatRawValue(CharacterPropertyType.Experience, pair.Value);
		}
		
		//系数设置档位，默认1f
		float currentFactor = 1f;
		//1.失败降级
		if (!isWin)
		{
			// Factor example: a loss gives 0.5 and a win gives 1.5, which becomes 1.3 with more
			// players than enemies or 1.7 with fewer. Block or Invade adds 0.1, so a 2-vs-3 win in
			// Block gives 1.8.
			currentFactor -= 0.5f;
		}
		else
		{
			//增加1+0.5f倍系数
			currentFactor += 0.5f;
			//人数比较
			int playerCount = BattleManager.Instance.PlayerChrIDList.Count;
			int enemyCount = enemies.Count;
			//比对方人数多，降低系数
			if (playerCount > enemyCount)
			{
				currentFactor -= 0.2f;
			}
			else if (playerCount < enemyCount)
			{
				currentFactor += 0.2f;
			}
		}
		//封锁/陷阱房间增加整体加成
		if (BattleManager.Instance.GetBattleType() == BattleType.Block || BattleManager.Instance.GetBattleType() == BattleType.Invade)
		{
			currentFactor += 0.1f;
		}
		//根据玩家每个角色，对每个人的潜力加成进行运算，一个战斗完毕后，增加潜力值
		for (int i = 0; i < BattleManager.Instance.PlayerChrIDList.Count; i++)
		{
			Character playerChr =
				CharacterModel.Instance.GetChrByID(BattleManager.Instance.PlayerChrIDList[i]);
			int gainExperience;
			playerExpMap.TryGetValue(playerChr.ID, out gainExperience);
			playerChr.ChangeStatRawValue(CharacterPropertyType.Experience, gainExperience);
			int gainPotential;
			playerPotentialMap.TryGetValue(playerChr.ID, out gainPotential);
			//(随机)潜力值增加的地方
			float talentBonus = playerChr.GetCurrentValue(CharacterPropertyType.PotentialFactor) * 0.01f;
			// Potential is scaled by a random 0.95–1.05, by the factor and by 1 plus
			// PotentialFactor percent, then rounded up. With base 10, factor 1.5 and no talent,
			// the result is 14.25–15.75, applied and shown as 15 or 16.
			gainPotential = Mathf.CeilToInt(gainPotential *
			                                UnityEngine.Random.Range(
				                                       0.95f,
				                                       1.05f) 
			                                       * currentFactor * (1 + talentBonus));
			playerChr.AddPotential(gainPotential);

			//信息
			TransformContainer trans = mContainer[MsgList.InstantiateItem()];
			trans["Name"].TextMeshProUGUI.text = playerChr.GetName();
			trans["ExpValue"].TextMeshProUGUI.SetText("{0}", gainExperience);
			trans["PotentialValue"].TextMeshProUGUI.SetText("{0}", gainPotential);
		}

		// Pooled containers go back only after every value has been written to characters and
		// rows.
		DictionaryPool<int, int>.Recycle(playerExpMap);
		DictionaryPool<int, int>.Recycle(playerPotentialMap);
		DictionaryPool<int, int>.Recycle(enemyExpMap);
		ListPool<BattleEntity>.Recycle(enemies);
	}

	private void ShowDefaultList()
	{
		// Used for outcomes without rewards: one row per player character, both values zero.
		for (int i = 0; i < BattleManager.Instance.PlayerChrIDList.Count; i++)
		{
			Character playerChr =
				CharacterModel.Instance.GetChrByID(BattleManager.Instance.PlayerChrIDList[i]);

			TransformContainer trans = mContainer[MsgList.InstantiateItem()];
			trans["Name"].TextMeshProUGUI.text = playerChr.GetName();
			trans["ExpValue"].TextMeshProUGUI.SetText("0");
			trans["PotentialValue"].TextMeshProUGUI.SetText("0");
		}
	}

	/// <summary>
	/// 收起按钮点击
	/// </summary>
	public void OnCloseBtnClick()
	{
		// Ignores close, confirm and cancel during the first 0.25 unscaled seconds after Show.
		if (Duration < 0.25f)
		{
			return;
		}
		// Closes the character detail panel, then this panel, then exits the battle, in that
		// order.
		UIManager.Instance.CloseUnique(PanelEnum.CharacterDetailWithList);
		UIManager.Instance.Close(this);
		BattleManager.Instance.Exit();
	}
	
	/// <summary>
	/// Confirm and cancel input both go through the same guarded close.
	/// </summary>
	public override void OnConfirm()
	{
		//确定
		OnCloseBtnClick();
	}
	public override void OnCancel()
	{
		//取消
		OnCloseBtnClick();
	}
	/// <summary>
	/// Flips the result block and sets the button label to the same pair of texts Show uses.
	/// </summary>
	private void OnSwitchBtn()
	{
		//切换显示结算和隐藏结算
		if(mContainer["ResultRoot"].Active)
		{
			mContainer["ResultRoot"].Active = false;
			mContainer["root/Buttons/SwitchBtn/Text"].TextMeshProUGUI.text = "显示结算";
		}
		else
		{
			mContainer["ResultRoot"].Active = true;
			mContainer["root/Buttons/SwitchBtn/Text"].TextMeshProUGUI.text = "隐藏结算";
		}
	}

	// Update is called once per frame
	private void Update()
	{
		// Unscaled delta keeps the guard timer running even when time scale is zero.
		Duration += Time.unscaledDeltaTime;
	}
}
