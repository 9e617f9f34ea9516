/*
 * Builds a detail panel for one martial skill, as seen by a given character, out of pooled list
 * items and named children of a TransformContainer. Init stores the container and initialises
 * every ItemList, and it must run before ShowInfo. The public ShowInfo resolves the character, the
 * character's learned data and its chokepoint level, then calls the private ShowInfo. That method
 * clears all lists and rebuilds every section: flags, names, feature, knowledge, distances,
 * requirements, chokepoints, property factors, effects and moves. SetMoveUI and SetChildMoveUI
 * fill one move entry each, reading the same stored character, skill and chokepoint level.
 */
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MartialDetailUI : MonoBehaviour
{
	/// <summary>
	/// Item pools for each repeating section: property factor rows, passive moves, per-type attack
	/// distances, loose text lines, effect and child-move entries, and active move entries. Extra
	/// text lines from every section are drawn from TextList and then reparented under their
	/// section.
	/// </summary>
	public ItemList mFactorList;
	public ItemList mPassiveMovesList;
	public ItemList mCounterDistanceList;
	public ItemList TextList;
	public ItemList InfoItemList;
	public ItemList MoveItemList;
	public TextMeshProUGUI FeatureText;
	public TextMeshProUGUI MartialNameText;
	public TextMeshProUGUI MartialDescText;
	public TextMeshProUGUI MartialGradeText;
	public TextMeshProUGUI MartialTypeText;
	public TextMeshProUGUI ModNameText;
	/// <summary>
	/// Parents for effect entries and for active move entries. Their active state is set at the end
	/// of ShowInfo from whether anything was added under them.
	/// </summary>
	public Transform EffectRoot;
	public Transform MoveRoot;
	public GameObject CollectFlag;
	public GameObject SummaryFlag;
	public GameObject ForbidWrite;

	/// <summary>
	/// State set by the public ShowInfo and read by every later step. Chr may be null, and
	/// m_MartialData is null when the character has not learned the skill.
	/// </summary>
	private Character Chr;
	private MartialSkillInfo m_MartialInfo;
	private MartialSkillData m_MartialData;
	/// <summary>
	/// Chokepoint level of the learned skill, or 0 when it is not learned. Effects and moves are
	/// shown unlocked only when this is at least their required level.
	/// </summary>
	private int m_MartialChokeLevel;
	private TransformContainer mContainer;

	/// <summary>
	/// Background and name colours that mark entries as unlocked or locked.
	/// </summary>
	[SerializeField] private Color m_ItemNormalColor;
	[SerializeField] private Color m_ItemLockedColor;
	[SerializeField] private Color m_NameNormalColor;
	[SerializeField] private Color m_NameLockedColor;

	/// <summary>
	/// Must run before ShowInfo, which reads mContainer and instantiates items from all six lists.
	/// </summary>
	public void Init(TransformContainer container)
	{
		mContainer = container;
		TextList.Init();
		InfoItemList.Init();
		MoveItemList.Init();
		mFactorList.Init();
		mPassiveMovesList.Init();
		mCounterDistanceList.Init();
	}

	/// <summary>
	/// When no character has the ID, the leader is used instead, except in editor mode. There Chr
	/// stays null and the panel falls back to the raw values with no character.
	/// </summary>
	public void ShowInfo(int chrID, MartialSkillInfo martialInfo)
	{
		m_MartialInfo = martialInfo;
		Chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
		if (Chr == null && !GameTempValue.EditorMode)
		{
			Chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
		}

		m_MartialChokeLevel = 0;
		// With a null Chr the null-conditional leaves m_MartialData null, so the chokepoint level
		// stays at the 0 set just above.
		m_MartialData = Chr?.GetMartialSkillDataByID(m_MartialInfo.ID);
		if (m_MartialData != null)
		{
			m_MartialChokeLevel = m_MartialData.Chokepoint;
		}

		ShowInfo();
	}

	/// <summary>
	/// Rebuilds the whole panel from the stored state. Every list is cleared first, so repeated
	/// calls do not stack old entries.
	/// </summary>
	private void ShowInfo()
	{
		// 显示时滚动视图置顶
		ScrollRect tmp7 = mContainer["Scroll View"].ScrollRect;
		// When the scroll view has a vertical scrollbar, its value is set to 1. Otherwise the
		// normalized position is set directly. Either way the view shows the top.
		if (tmp7.verticalScrollbar)
		{
			tmp7.verticalScrollbar.value = 1f;
		}
		else
		{
			tmp7.verticalNormalizedPosition = 1f;
		}

		// All six pools are emptied before anything is instantiated. Items reparented under other
		// roots come from these same pools.
		InfoItemList.Clear();
		MoveItemList.Clear();
		TextList.Clear();
		mFactorList.Clear();
		mPassiveMovesList.Clear();
		mCounterDistanceList.Clear();
		// 禁止记录 写入标签
		ForbidWrite.SetActive(m_MartialInfo.ForbidWrite);
		// 首次收录任务 收录完成标签
		CollectFlag.SetActive(SingletonMonoBehaviour<MartialSkillModel>.Instance.HasCollectMartial(m_MartialInfo.ID));
		// 总结完成标签
		SummaryFlag.SetActive(!GameTempValue.EditorMode
		                      && SingletonMonoBehaviour<TrainingRoomModel>.Instance.ContainsSummary(m_MartialInfo.ID));
		// 总标签
		mContainer["FlagRoot"].Active = ForbidWrite.activeSelf || CollectFlag.activeSelf || SummaryFlag.activeSelf;

		// One shared builder serves the type names and each factor row name. It is cleared before
		// each reuse.
		StringBuilder tmp = Custom.Util.GetStringBuilder();

		// 武功名
		MartialNameText.text = m_MartialInfo.GetColorName();
		// 武功描述
		MartialDescText.text = m_MartialInfo.GetDesc();
		// 品级
		MartialGradeText.text = m_MartialInfo.GetGradeName();
		// 特征
		if (m_MartialInfo.ModID != 0)
		{
			// A missing mod entry falls back to the localized unknown text instead of hiding the
			// label.
			var mod = Custom.Distribution.ModManager.GetModInfo(m_MartialInfo.ModID);
			string modName = mod != null ? mod.GetName() : Singleton<LocalizationManager>.Instance.GetText(ConstText.Unknown);
			ModNameText.text = Singleton<LocalizationManager>.Instance.FormatTextID("1938", modName);
			ModNameText.gameObject.SetActive(true);
		}
		else
		{
			ModNameText.gameObject.SetActive(false);
		}

		// 类别
		for (int i = 0; i < (m_MartialInfo.TypeList.Count); i++)
		{
			MartialSkillTypeInfo tmp3 =
				SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(m_MartialInfo.TypeList[i]);
			tmp.Append(Singleton<LocalizationManager>.Instance.GetText(tmp3.NameID));

			if (i != m_MartialInfo.TypeList.Count - 1)
			{
				tmp.Append("、");
			}
		}

		MartialTypeText.text = tmp.ToString();
		tmp.Clear();
		// The feature index from the skill is used directly as a list index into
		// MartialFeatureList.
		MartialFeature tmp4 =
			SingletonMonoBehaviour<MartialSkillModel>.Instance.mGameData.MartialFeatureList[m_MartialInfo.Feature];

		// 武功性质 增伤规则
		string tmp5 = Singleton<LocalizationManager>.Instance.GetText(tmp4.NameID);
		// Features with damage factors show their name together with a counter and a countered
		// feature, which are looked up by index. Features without damage factors show only their
		// name.
		if (tmp4.DamageFactorMap.Count > 0)
		{
			// Feature ID 6 skips both index lookups and fills the two slots with the same
			// localized text.
			if (tmp4.ID == 6)
			{
				FeatureText.text = Singleton<LocalizationManager>.Instance.FormatTextID(
					ConstText.MartialFeatureText,
					tmp5,
					Singleton<LocalizationManager>.Instance.GetText("1413"),
					Singleton<LocalizationManager>.Instance.GetText("1413"));
			}
			else
			{
				MartialFeature tmp6 =
					SingletonMonoBehaviour<MartialSkillModel>.Instance.mGameData.MartialFeatureList[
						tmp4.CounterFeature];
				string counterName = Singleton<LocalizationManager>.Instance.GetText(tmp6.NameID);

				tmp6 = SingletonMonoBehaviour<MartialSkillModel>.Instance.mGameData.MartialFeatureList[
					tmp4.BeCounterFeature];
				string tmp8 = Singleton<LocalizationManager>.Instance.GetText(tmp6.NameID);

				FeatureText.text = Singleton<LocalizationManager>.Instance.FormatTextID(
					ConstText.MartialFeatureText,
					tmp5, counterName, tmp8);
			}
		}
		else
		{
			FeatureText.text = Singleton<LocalizationManager>.Instance.GetText(tmp4.NameID);
		}

		// 熟练度转化率
		mContainer["Scroll View/Viewport/Content/InfoRoot/TypeRoot/PracticeFactor/Text"].TextMeshProUGUI
			.SetText("{0}", m_MartialInfo.ConversionFactor);


		// 相关武学
		if ((m_MartialInfo.ImpactKnowledge != null))
		{
			// 获得知识武学信息
			KnowledgeSkillInfo tmp9 =
				SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(m_MartialInfo.ImpactKnowledge
					.KnowledgeID);
			// The knowledge section needs both an ImpactKnowledge entry and a resolvable knowledge
			// info. Otherwise the root is hidden.
			if (tmp9 != null)
			{
				mContainer["KnowledgeRoot"].Active = true;

				// The first line names the knowledge and its minimum level. The second line shows
				// the character's factor as a percentage.
				TransformContainer tmp6 = mContainer[TextList.InstantiateItem()];
				tmp6.TextMeshProUGUI.SetText(Singleton<LocalizationManager>.Instance.FormatTextID("943", tmp9.GetName(), m_MartialInfo.ImpactKnowledge.MinLvl.ToString()));
				tmp6.transform.SetParent(mContainer["KnowledgeRoot"].transform);


				tmp6 = mContainer[TextList.InstantiateItem()];
				tmp6.transform.SetParent(mContainer["KnowledgeRoot"].transform);
				float tmp8 = m_MartialInfo.GetKnowledgeFactor(Chr);
				// The factor picks the text: 1.25 or more uses one template and shows 125, while
				// 0.8 uses the other and shows 80.
				if (tmp8 >= 1f)
				{
					tmp6.TextMeshProUGUI.SetText(Singleton<LocalizationManager>.Instance.GetText("944"), tmp8 * 100f);
				}
				else
				{
					tmp6.TextMeshProUGUI.SetText(Singleton<LocalizationManager>.Instance.GetText("945"), tmp8 * 100f);
				}
			}
			else
			{
				mContainer["KnowledgeRoot"].Active = false;
			}
		}
		else
		{
			mContainer["KnowledgeRoot"].Active = false;
		}

		// Checks type IDs 0 through 7. Only attack types that have at least one normal move get a
		// distance row.
		if (m_MartialInfo.NormalMovesListMap != null && m_MartialInfo.NormalMovesListMap.Count > 0)
		{
			for (int i = 0; i < 8; i++)
			{
				bool tmp32 = m_MartialInfo.NormalMovesListMap.TryGetValue(i, out var tmp33);
				if (tmp32 && tmp33.Count > 0)
				{
					MartialSkillTypeInfo tmp6 =
						SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(i);
					if (tmp6.IsAttackType)
					{
						// 默认用第一个武技作为最终的攻击距离
						MartialMoveInfo tmp19 = m_MartialInfo.GetMoveInfo(tmp33[0]);
						TransformContainer tmp21 = mContainer[mCounterDistanceList.InstantiateItem()];
						tmp21["Label"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.FormatTextID(
							"1414", tmp6.GetName());

						// Properties 19 and 20 of the first move set the row. Equal values such as
						// 3 and 3 show "3", and 2 and 4 show "2~4".
						int tmp28 = tmp19.GetProperty(19);
						int tmp31 = tmp19.GetProperty(20);
						if (tmp28 == tmp31)
						{
							tmp21["Distance"].TextMeshProUGUI.SetText("{0}", tmp28);
						}
						else
						{
							tmp21["Distance"].TextMeshProUGUI.SetText("{0}~{1}", tmp28, tmp31);
						}
					}
				}
			}
		}

		// The distance list is hidden when no attack type produced a row.
		mCounterDistanceList.gameObject.SetActive(mCounterDistanceList.Count > 0);

		// 习得条件
		string tmp11 = m_MartialInfo.GetRequirementsText();
		// An empty requirements string hides the prerequisite section.
		if (tmp11.Length > 0)
		{
			TransformContainer tmp6 = mContainer[TextList.InstantiateItem()];
			tmp6.TextMeshProUGUI.text = tmp11;
			tmp6.transform.SetParent(mContainer["LearnPrerequisite"].transform);
			mContainer["LearnPrerequisite"].SetActive(true);
		}
		else
		{
			mContainer["LearnPrerequisite"].SetActive(false);
		}

		// 界限突破范围
		if ((m_MartialInfo.Grade > 0) && (m_MartialInfo.ChokepointInfos != null))
		{
			string tmp12 = m_MartialInfo.GetChokepointText();
			if (tmp12.Length > 0)
			{
				TransformContainer tmp6 = mContainer[TextList.InstantiateItem()];
				tmp6.TextMeshProUGUI.text = tmp12;
				tmp6.transform.SetParent(mContainer["Chokepoint"].transform);
				mContainer["Chokepoint"].Active = true;
			}
			else
			{
				mContainer["Chokepoint"].Active = false;
			}
		}
		else
		{
			mContainer["Chokepoint"].Active = false;
		}

		bool haveInfo = false;
		bool haveMove = false;
		// Basic skills skip factors, effects and moves entirely. Their lists stay empty, so the
		// final visibility checks hide those sections.
		if (!SingletonMonoBehaviour<MartialSkillModel>.Instance.IsBasicSkill(m_MartialInfo.ID))
		{
			// 武功属性
			if (Chr != null)
			{
				// Finds the attack type in which the character's basic skill level is highest. A
				// tie keeps the earlier type, and with no match type stays 0. The attack-side
				// calculations below receive this type.
				int value = 0;
				int type = 0;
				foreach (int id in m_MartialInfo.TypeList)
				{
					MartialSkillTypeInfo info =
						SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(id);
					if (info.IsAttackType)
					{
						MartialSkillData data =
							Chr.GetBasicMartialSkillByType(id);
						if (data != null && data.Lvl > value)
						{
							value = data.Lvl;
							type = id;
						}
					}
				}

				// Walks the property sort IDs from DefFactor up to but not including 12. Each one
				// is converted to its string key for the Properties lookup, and only values above
				// 0 get a row.
				for (MartialPropertySortID propertyID = MartialPropertySortID.DefFactor;
				     propertyID < (MartialPropertySortID)12;
				     propertyID = (MartialPropertySortID)((int)propertyID + 1))
				{
					string tmp8 = propertyID.FastToString((int)propertyID);
					if (m_MartialInfo.Properties.TryGetValue(tmp8, out int tmp9) && tmp9 > 0)
					{
						TransformContainer tmp16 = mContainer[mFactorList.InstantiateItem()];
						tmp.Clear();
						tmp.Append(
								SingletonMonoBehaviour<MartialSkillModel>.Instance.GetMartialPropertyName(tmp8))
							.Append("：");
						tmp16["Name"].TextMeshProUGUI.text = tmp.ToString();
						// 计算并显示武学属性防御、硬直防御、攻击、硬直攻击、命中、破招、穿透、闪避、招架、抵抗
						bool tmp17 = false;
						int tmp18 = 0;
						switch (propertyID)
						{
							case MartialPropertySortID.DefFactor:
								tmp18 = SingletonMonoBehaviour<CharacterStatUtility>.Instance.CalcDef(Chr, m_MartialData);
								break;
							case MartialPropertySortID.ForceDefFactor:
								tmp18 = SingletonMonoBehaviour<CharacterStatUtility>.Instance.CalcForceDef(Chr, m_MartialData);
								break;
							case MartialPropertySortID.HPFactor:
								tmp18 = SingletonMonoBehaviour<CharacterStatUtility>.Instance.CalcHP(Chr, m_MartialData);
								break;
							case MartialPropertySortID.MPFactor:
								tmp18 = SingletonMonoBehaviour<CharacterStatUtility>.Instance.CalcMP(Chr, m_MartialData);
								break;
							case MartialPropertySortID.AtkFactor:
								tmp18 = SingletonMonoBehaviour<CharacterStatUtility>.Instance.CalcAtk(Chr, type, m_MartialData);
								break;
							case MartialPropertySortID.ForceAtkFactor:
								tmp18 = SingletonMonoBehaviour<CharacterStatUtility>.Instance.CalcForceAtk(Chr, type, m_MartialData);
								break;
							case MartialPropertySortID.HitChanceFactor:
								tmp18 = SingletonMonoBehaviour<CharacterStatUtility>.Instance.CalcHitChance(Chr, type, m_MartialData);
								// The raw stat is divided by the property's ValueFactor in int
								// arithmetic. For example, 1537 with a factor of 100 shows as 15.
								tmp18 = tmp18 / SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(CharacterPropertyType.HitChance).ValueFactor;
								tmp17 = true;
								break;
							case MartialPropertySortID.PoZhaoFactor:
								tmp18 = SingletonMonoBehaviour<CharacterStatUtility>.Instance.CalcPoZhao(Chr, type, m_MartialData);
								tmp18 = tmp18 / SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(CharacterPropertyType.PoZhao).ValueFactor;
								tmp17 = true;
								break;
							case MartialPropertySortID.ForcePenetrationFactor:
								tmp18 = SingletonMonoBehaviour<CharacterStatUtility>.Instance.CalcForcePenetration(Chr, type, m_MartialData);
								tmp18 = tmp18 / SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(CharacterPropertyType.ForcePenetration).ValueFactor;
								tmp17 = true;
								break;
							case MartialPropertySortID.DodgeFactor:
								tmp18 = SingletonMonoBehaviour<CharacterStatUtility>.Instance.CalcDodgeChance(Chr, m_MartialData);
								tmp18 = tmp18 / SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(CharacterPropertyType.DodgeChance).ValueFactor;
								tmp17 = true;
								break;
							case MartialPropertySortID.ParryFactor:
								tmp18 = SingletonMonoBehaviour<CharacterStatUtility>.Instance.CalcParryChance(Chr, m_MartialData);
								tmp18 = tmp18 / SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(CharacterPropertyType.ParryChance).ValueFactor;
								tmp17 = true;
								break;
							case MartialPropertySortID.ForceResistanceFactor:
								tmp18 = SingletonMonoBehaviour<CharacterStatUtility>.Instance.CalcForceResistance(Chr, m_MartialData);
								tmp18 = tmp18 / SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(CharacterPropertyType.ForceResistance).ValueFactor;
								tmp17 = true;
								break;
						}

						// Rows show the skill's base factor, then the character's computed value
						// in green. For a chance stat, 12 and 15 give "12(15%)".
						if (tmp17)
						{
							tmp16["Value"].TextMeshProUGUI.SetText("{0}(<color=#80ff80>{1}%</color>)", tmp9, tmp18);
						}
						else
						{
							tmp16["Value"].TextMeshProUGUI.SetText("{0}(<color=#80ff80>{1}</color>)", tmp9, tmp18);
						}
					}
				}
			}
			else
			{
				// Without a character only the skill's base factor values are listed, with no
				// computed value.
				for (MartialPropertySortID i = MartialPropertySortID.DefFactor;
				     i < (MartialPropertySortID)12;
				     i = (MartialPropertySortID)((int)i + 1))
				{
					string propertyKey = i.FastToString((int)i);
					if (m_MartialInfo.Properties.TryGetValue(propertyKey, out var tmp21) && tmp21 > 0)
					{
						TransformContainer tmp24 = mContainer[mFactorList.InstantiateItem()];
						tmp.Clear();
						tmp.Append(
								SingletonMonoBehaviour<MartialSkillModel>.Instance.GetMartialPropertyName(propertyKey))
							.Append("：");
						tmp24["Name"].TextMeshProUGUI.text = tmp.ToString();
						tmp24["Value"].TextMeshProUGUI.SetText("{0}", tmp21);
					}
				}
			}

			// 战斗BUFF
			if (!string.IsNullOrEmpty(m_MartialInfo.BattleBuff))
			{
				// An unknown buff ID gives no entry and leaves haveInfo unchanged.
				ModifierInfo tmp21 = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(m_MartialInfo.BattleBuff);
				if (tmp21 != null)
				{
					haveInfo = true;
					
					TransformContainer tmp30 = mContainer[InfoItemList.InstantiateItem()];
					// The entry's sub-root, chokepoint, cooldown and extra text parts are hidden.
					// A battle buff is always shown unlocked with normal colours.
					tmp30["SubRoot"].Active = false;
					tmp30.transform.SetParent(EffectRoot);
					tmp30["Name"].TextMeshProUGUI.text = TextFormater.StripColorTags(tmp21.GetText("Name"));
					tmp30["Desc"].TextMeshProUGUI.text =
						TextFormater.FormatText(TextFormater.InputTextType.Normal,
							m_MartialInfo.GetBattleBuffDesc());
					tmp30["Name"].TextMeshProUGUI.color = m_NameNormalColor;
					tmp30["RequireChokeText"].Active = false;
					tmp30["CDRoot"].Active = false;
					tmp30["TextRoot"].Active = false;
					tmp30.Image.color = m_ItemNormalColor;
				}
			}

			// 攻击效果
			if ((m_MartialInfo.AttackEffectList != null))
			{
				foreach (AttackEffect tmp30 in m_MartialInfo.AttackEffectList)
				{
					// Effects with an empty name are skipped and do not set haveInfo.
					if (!string.IsNullOrEmpty(tmp30.Name))
					{
						using (ListPool<string>.Block(out var tmp32))
						{
							haveInfo = true;
							// Fills the pooled list with description lines for the current
							// chokepoint level. Element 0 is read below without a check, so at
							// least one line is expected.
							tmp30.GetDesc(m_MartialInfo, m_MartialChokeLevel, tmp32);

							// 效果名 = 削层原文 + 图标 + 颜色
							// 效果名 = 动态名称 + 图标 + 颜色
							TransformContainer tmp36 = mContainer[InfoItemList.InstantiateItem()];
							tmp36["SubRoot"].Active = false;
							tmp36.transform.SetParent(EffectRoot);
							string tmp37 = TextFormater.StripColorTags(tmp30.Name);
							// Unlocked when the chokepoint level reaches the required level. For
							// example, at level 2 with 3 required the name is grey and the
							// required-level text shows 3.
							if (m_MartialChokeLevel >= tmp30.RequiredLevel)
							{
								tmp36["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format(
									"<color=#ff0000>{0}</color><sprite=\"icon_sword_shield\" index=1 color=#ff0000>",
									tmp37);
								tmp36["RequireChokeText"].Active = false;
								tmp36.Image.color = m_ItemNormalColor;
							}
							else
							{
								tmp36["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format(
									"<color=#808080>{0}</color><sprite=\"icon_sword_shield\" index=1 color=#808080>",
									tmp37);
								tmp36["RequireChokeText"].TextMeshProUGUI.SetText(
									Singleton<LocalizationManager>.Instance.GetText("767"), tmp30.RequiredLevel);
								tmp36["RequireChokeText"].Active = true;
								tmp36.Image.color = m_ItemLockedColor;
							}

							// CD时间
							if (tmp30.CooldownType == EffectCooldownType.Round)
							{
								tmp36["CDRoot"].Active = true;
								if (tmp30.Cooldown > 0)
								{
									tmp36["Cooldown"].TextMeshProUGUI.SetText(
										Singleton<LocalizationManager>.Instance.GetText(ConstText.MoveCDText),
										tmp30.Cooldown);
								}
								else
								{
									tmp36["Cooldown"].TextMeshProUGUI.text =
										Singleton<LocalizationManager>.Instance.GetText("883");
								}
							}
							else
							{
								tmp36["CDRoot"].Active = false;
							}

							// The first line goes into the entry's description. Any further lines
							// become extra text items under TextRoot, which is shown only when
							// there are some.
							tmp36["Desc"].TextMeshProUGUI.text = tmp32[0];
							tmp36["TextRoot"].Active = tmp32.Count > 1;
							for (int i = 1; i < tmp32.Count; i++)
							{
								TransformContainer tmp6 = mContainer[TextList.InstantiateItem()];
								tmp6.transform.SetParent(tmp36["TextRoot"].transform);
								tmp6.TextMeshProUGUI.text = tmp32[i];
							}
						}
					}
				}
			}

			// 防御效果
			if ((m_MartialInfo.DefenceEffectList != null))
			{
				// Same layout as attack effects, but with the green name colour and sprite index
				// 0.
				foreach (DefenceEffect tmp30 in m_MartialInfo.DefenceEffectList)
				{
					if (!string.IsNullOrEmpty(tmp30.Name))
					{
						using (ListPool<string>.Block(out var tmp32))
						{
							haveInfo = true;
							tmp30.GetDesc(m_MartialInfo, m_MartialChokeLevel, tmp32);

							// 效果名 = 削层原文 + 图标 + 颜色
							// 效果名 = 动态名称 + 图标 + 颜色
							TransformContainer tmp36 = mContainer[InfoItemList.InstantiateItem()];
							tmp36["SubRoot"].Active = false;
							tmp36.transform.SetParent(EffectRoot);
							string tmp37 = TextFormater.StripColorTags(tmp30.Name);
							if (m_MartialChokeLevel >= tmp30.RequiredLevel)
							{
								tmp36["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format(
									"<color=#00ff00>{0}</color><sprite=\"icon_sword_shield\" index=0 color=#00ff00>",
									tmp37);
								tmp36["RequireChokeText"].Active = false;
								tmp36.Image.color = m_ItemNormalColor;
							}
							else
							{
								tmp36["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format(
									"<color=#808080>{0}</color><sprite=\"icon_sword_shield\" index=0 color=#808080>",
									tmp37);
								tmp36["RequireChokeText"].TextMeshProUGUI.SetText(
									Singleton<LocalizationManager>.Instance.GetText("767"), tmp30.RequiredLevel);
								tmp36["RequireChokeText"].Active = true;
								tmp36.Image.color = m_ItemLockedColor;
							}

							// CD时间
							if (tmp30.CooldownType == EffectCooldownType.Round)
							{
								tmp36["CDRoot"].Active = true;
								if (tmp30.Cooldown > 0)
								{
									tmp36["Cooldown"].TextMeshProUGUI.SetText(
										Singleton<LocalizationManager>.Instance.GetText(ConstText.MoveCDText),
										tmp30.Cooldown);
								}
								else
								{
									tmp36["Cooldown"].TextMeshProUGUI.text =
										Singleton<LocalizationManager>.Instance.GetText("883");
								}
							}
							else
							{
								tmp36["CDRoot"].Active = false;
							}

							tmp36["Desc"].TextMeshProUGUI.text = tmp32[0];
							tmp36["TextRoot"].Active = tmp32.Count > 1;
							for (int i = 1; i < tmp32.Count; i++)
							{
								TransformContainer tmp6 = mContainer[TextList.InstantiateItem()];
								tmp6.transform.SetParent(tmp36["TextRoot"].transform);
								tmp6.TextMeshProUGUI.text = tmp32[i];
							}
						}
					}
				}
			}

			// 主动武技
			for (int i = 0; i < 8; i++)
			{
				// For each type ID 0 through 7, lists every active move that is not marked
				// HideDetail. A moves list entry is built for each one.
				bool tmp28 = m_MartialInfo.ActiveMovesListMap.TryGetValue(i, out var tmp29);
				if (tmp28 && tmp29.Count > 0)
				{
					foreach (int i1 in tmp29)
					{
						// 隐藏详情的武技不显示
						MartialMoveInfo moveInfo = m_MartialInfo.GetMoveInfo(i1);
						if (moveInfo.HideDetail)
						{
							continue;
						}

						haveMove = true;
						TransformContainer tmp6 = mContainer[MoveItemList.InstantiateItem()];
						SetMoveUI(tmp6, MoveRoot, moveInfo);
						// 子武技
						bool hasChild = false;
						// Child moves that cannot be resolved or are not marked Show are skipped.
						// The others are built from the info pool under the parent move's SubRoot.
						if (moveInfo.ChildMoveList != null && (moveInfo.ChildMoveList.Count > 0))
						{
							foreach (ChildMove childMove in moveInfo.ChildMoveList)
							{
								MartialMoveInfo childMoveInfo = m_MartialInfo.GetMoveInfo(childMove.ID);
								if (childMoveInfo == null || (!childMove.Show))
								{
									continue;
								}

								hasChild = true;
								// 子武技不能进入列表，它只在信息面板里显示
								TransformContainer tmp9 = mContainer[InfoItemList.InstantiateItem()];
								tmp9["SubRoot"].Active = false;
								SetChildMoveUI(tmp9, tmp6["SubRoot"].transform, childMoveInfo);
							}
						}

						// SubRoot shows only if at least one child entry was added.
						tmp6["SubRoot"].Active = hasChild;
					}
				}

				// 被动武技
				if (m_MartialInfo.PassiveMovesListMap.TryGetValue(i, out tmp29) && tmp29.Count > 0)
				{
					MartialMoveInfo tmp6 = m_MartialInfo.GetMoveInfo(tmp29[0]);
					TransformContainer tmp30 = mContainer[mPassiveMovesList.InstantiateItem()];

					using (ListPool<string>.Block(out var tmp32))
					{
						tmp6.GetPassiveDesc(m_MartialInfo, Chr, tmp32);
						foreach (string tmp35 in tmp32)
						{
							TransformContainer tmp36 = mContainer[TextList.InstantiateItem()];
							tmp36.transform.SetParent(tmp30.transform);
							tmp36.TextMeshProUGUI.text = tmp35;
						}
					}
				}
			}
		}

		// Section visibility is decided after everything is built. An empty list or root stays
		// hidden.
		mFactorList.gameObject.SetActive(mFactorList.Count > 0);
		EffectRoot.gameObject.SetActive(haveInfo);
		MoveRoot.gameObject.SetActive(haveMove);
		mPassiveMovesList.gameObject.SetActive(mPassiveMovesList.Count > 0);
	}

	/// <summary>
	/// Fills one active move entry under the given parent. The name and colours show lock state,
	/// the cost and range block appears unless the move is hidden in battle, and the description
	/// lines come last.
	/// </summary>
	private void SetMoveUI(TransformContainer container, Transform parent, MartialMoveInfo moveInfo)
	{
		// 武技描述
		List<string> strList = ListPool<string>.Get();
		moveInfo.GetActiveDesc(m_MartialInfo, Chr, strList);
		bool isUnlocked = m_MartialChokeLevel >= moveInfo.RequiredChoke;
		// Looks up the move's localized data by its ID as a string.
		LanguageData data = m_MartialInfo.GetLanguageData()[moveInfo.ID.ToString()];

		container.transform.SetParent(parent);
		container["Name"].TextMeshProUGUI.text = TextFormater.StripColorTags(data.GetText("Name"));
		if (isUnlocked)
		{
			container["Name"].TextMeshProUGUI.color = m_NameNormalColor;
			container.Image.color = m_ItemNormalColor;
			container["RequireChokeText"].Active = false;
		}
		else
		{
			container["Name"].TextMeshProUGUI.color = m_NameLockedColor;
			container.Image.color = m_ItemLockedColor;
			container["RequireChokeText"].TextMeshProUGUI.SetText(
				Singleton<LocalizationManager>.Instance.GetText("767"),
				moveInfo.RequiredChoke);
			container["RequireChokeText"].Active = true;
		}

		if (!moveInfo.HideInBattle)
		{
			// 消耗MP
			if (Chr != null)
			{
				// During battle the entity gives the final MP cost. Outside battle it is computed
				// from the base mana cost, the character's MP cost modifier and the grade table.
				BattleEntity entity = BattleManager.Instance.GetEntityByChrID(Chr.ID);
				int tmp;
				if (entity != null)
				{
					tmp = entity.GetFinalMPCost(m_MartialInfo.ID, moveInfo);
				}
				else
				{
					int tmp15 = Chr.GetCurrentValue(CharacterPropertyType.BaseManaCost);
					float tmp16 = moveInfo.GetFloatProperty(MartialMoveProperty.MPCost) *
					              tmp15;
					float tmp17 = SingletonMonoBehaviour<MartialSkillModel>.Instance.mGameData
						.MPCostFactorTable[m_MartialInfo.Grade];
					// For example, MPCost 1.5 with base 20 gives 30. A modifier of 10 multiplies
					// it by 1.1 to give 33, and a table factor of 1.2 gives 39.6, which is
					// truncated to 39.
					tmp16 *= (1.0f + Chr.GetCurrentValue(CharacterPropertyType.MPCostFactor) * 0.01f) * tmp17;
					tmp = (int)tmp16;
				}

				// A cost of 0 or less shows the localized none text instead of a number.
				if (tmp > 0)
				{
					container["MP"].TextMeshProUGUI.SetText("{0}", tmp);
				}
				else
				{
					container["MP"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance
						.GetText(ConstText.NoneText);
				}
			}
			else
			{
				// With no character the cost cannot be scaled, so any positive cost shows as
				// "N/A".
				float tmp = moveInfo.GetFloatProperty(MartialMoveProperty.MPCost);
				if (tmp > 0)
				{
					container["MP"].TextMeshProUGUI.text = "N/A";
				}
				else
				{
					container["MP"].TextMeshProUGUI.text =
						Singleton<LocalizationManager>.Instance.GetText(ConstText.NoneText);
				}
			}

			// 消耗SP
			int tmp10 = moveInfo.GetProperty(MartialMoveProperty.SPCost);
			if (tmp10 > 0)
			{
				container["SP"].TextMeshProUGUI.SetText("{0}", tmp10);
			}
			else
			{
				container["SP"].TextMeshProUGUI.text =
					Singleton<LocalizationManager>.Instance.GetText(ConstText.NoneText);
			}

			// 冷却时间
			int tmp12 = moveInfo.GetProperty(MartialMoveProperty.CDTime);
			// The cooldown is shown as given, including 0, unlike the MP and SP costs.
			container["MoveCoolDown"].TextMeshProUGUI.SetText("{0}", tmp12);
			// 距离、范围
			moveInfo.SetCastAreaTexts(container["Target"].TextMeshProUGUI, container["Area"].TextMeshProUGUI,
				container["Distance"].TextMeshProUGUI);

			container["BaseDataRoot"].Active = true;
		}
		else
		{
			container["BaseDataRoot"].Active = false;
		}


		// 只可用一次标签
		container["OneTimeUseText"].Active = moveInfo.UseOnce;

		// 描述
		container["Desc"].TextMeshProUGUI.text = strList[0];
		for (int i = 1; i < strList.Count; i++)
		{
			TransformContainer container1 = mContainer[TextList.InstantiateItem()];
			container1.transform.SetParent(container["TextRoot"].transform);
			container1.TextMeshProUGUI.text = strList[i];
		}

		container["TextRoot"].Active = strList.Count > 1;
		ListPool<string>.Recycle(strList);
	}

	/// <summary>
	/// Fills a child move entry. It is always shown unlocked in normal colours, without a cooldown
	/// or required-level text, and its description is forced to white.
	/// </summary>
	private void SetChildMoveUI(TransformContainer container, Transform parent, MartialMoveInfo moveInfo)
	{
		// 武技描述
		List<string> strList = ListPool<string>.Get();
		moveInfo.GetActiveDesc(m_MartialInfo, Chr, strList);
		LanguageData data = m_MartialInfo.GetLanguageData()[moveInfo.ID.ToString()];

		container.transform.SetParent(parent);
		container["Name"].TextMeshProUGUI.text = TextFormater.StripColorTags(data.GetText("Name"));
		container["Name"].TextMeshProUGUI.color = m_NameNormalColor;
		container.Image.color = m_ItemNormalColor;
		// 只有主武技的冷却才显示上
		container["CDRoot"].Active = false;

		container["Desc"].TextMeshProUGUI.color = Color.white;
		// 描述
		container["Desc"].TextMeshProUGUI.text = strList[0];
		for (int i = 1; i < strList.Count; i++)
		{
			TransformContainer container1 = mContainer[TextList.InstantiateItem()];
			container1.transform.SetParent(container["TextRoot"].transform);
			container1.TextMeshProUGUI.text = strList[i];
		}

		container["RequireChokeText"].Active = false;
		container["TextRoot"].Active = strList.Count > 1;
		ListPool<string>.Recycle(strList);
	}
}
