/*
 * Edits character templates (CharacterInfo) in the editor. A catalog tree lists templates under
 * catalogs, and selecting a template node loads it into mChrInfo and redraws every tab from it.
 * Init runs once to build the fixed rows and bind every control, and each handler writes its edit
 * straight back into mChrInfo, so saving stores whatever the controls last wrote. A preview
 * Character, mChr, is rebuilt from the template by UpdateChrData so that derived stats and martial
 * rank can be shown. Show fills the alliance options and the tree for each opening, Hide clears
 * them, and UnInit returns the pooled collections taken in Init.
 */
using Custom;
using DG.Tweening;
using ExcelDataReader;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;
using Custom.Distribution;

/// <summary>
/// Most handlers read mChrInfo without a null check. When a catalog node rather than a template is
/// selected, mChrInfo is null and ContentRoot is hidden along with the tab contents under it.
/// </summary>
public class PanelEditorCharacter : PanelBase
{
	/// <summary>
	/// Hosts the cancel action and the five action buttons made in Init, bound in order to the new,
	/// duplicate, save current, save all and delete handlers.
	/// </summary>
	public EditorPanel EditorPanel;
	/// <summary>
	/// Tree of catalog nodes with template nodes under them. Its SelectedNode decides which
	/// template is shown, and new, duplicate, rename and delete all change its nodes directly.
	/// </summary>
	public TreeViewCustom CatalogTree;
	/// <summary>
	/// Data behind CatalogTree; Show fills it with character entries through UpdateCatalogList and
	/// Hide clears it.
	/// </summary>
	public TreeViewCustomData TreeViewData;
	/// <summary>
	/// Tab labels; entry i names the tab whose root is ContentRootTransNames[i], so both arrays
	/// must keep the same length and order.
	/// </summary>
	readonly string[] ContentRootNames = new string[]
	{
		"\u57fa\u7840","\u5f62\u8c61","\u6b66\u529f","\u77e5\u8b58","\u80cc\u666f","\u6a21\u677f\u6570\u636e"
	};
	/// <summary>
	/// Names of the roots under ContentTabGroup that Switch shows one at a time; the ChrImageRoot
	/// entry also runs UpdateImageSetting when its tab opens.
	/// </summary>
	readonly string[] ContentRootTransNames = new string[]
	{
		"BattleRoot","ChrImageRoot","MartialRoot","KnowledgeRoot","ChrSettingRoot","PresetRoot",
	};
	/// <summary>
	/// Template being edited, fetched from CharacterModel by the selected node's StringID. Edits
	/// change it in place, and it is null while a non-template node is selected.
	/// </summary>
	CharacterInfo mChrInfo;
	/// <summary>
	/// Holds one group row per property category, each with a nested ItemList of property rows
	/// built by InitPorpertyList.
	/// </summary>
	public ItemList mInitialPropertyList;
	/// <summary>
	/// One row per EquipmentPosition, built once by InitEquipList; UpdateEquipList reads row i as
	/// equipment position i.
	/// </summary>
	ItemList mEquipItemlist;
	/// <summary>
	/// Dynamic list whose rows are filled on demand by InitMartialItem from MartialInfoList.
	/// </summary>
	ItemList mMartialSkillItemList;
	/// <summary>
	/// Cleared and rebuilt from KnowledgeMap on every UpdateKnowledgeList call.
	/// </summary>
	ItemList KnowledgeItemList;
	/// <summary>
	/// Eight rows, one per martial type 0 to 7, each with a main slot and, except for parry, a
	/// second slot.
	/// </summary>
	ItemList mEquipMartialSkillItemList;
	/// <summary>
	/// Tab toggles, one per ContentRootNames entry, made in Init.
	/// </summary>
	ItemList mToggleList;
	/// <summary>
	/// Five rows of nature weights; row i edits the weight for nature i in Preset.NatureMap.
	/// </summary>
	public ItemList NatureList;
	/// <summary>
	/// Preset gender checkboxes; row i stands for gender i in Preset.Genders.
	/// </summary>
	public ItemList GenderList;
	/// <summary>
	/// Chooses which gender's cloth list ClothList shows; row i is gender i.
	/// </summary>
	public ItemList ClothGenderList;
	/// <summary>
	/// Cloth items of the gender chosen in ClothGenderList, drawn by UpdatePresetClothList.
	/// </summary>
	public ItemList ClothList;
	/// <summary>
	/// The weapon, armor and special lists are drawn from Preset.WeaponList, ArmorList and
	/// SpecialList by the matching UpdatePreset methods.
	/// </summary>
	public ItemList WeaponList;
	public ItemList ArmorList;
	public ItemList SpecialList;
	public ToolTip MartialLevelToolTip;
	public ToolTip KnowledgeLevelToolTip;
	public ToolTip GenerationToolTip;
	/// <summary>
	/// These inputs and the dropdowns below are looked up from mContainer in Init, and their
	/// handlers write into mChrInfo on end-edit or value change.
	/// </summary>
	InputField mAgeInputField;
	InputField mCommentInputField;
	InputField mCatalogInputField;
	InputField mGenerationInputField;
	Dropdown mGenderDropdown;
	Dropdown mAllianceDropdown;
	Dropdown mClassDropdown;
	Dropdown mNatureDropdown;
	/// <summary>
	/// Quality dropdowns of the preset equipment. Init fills each one with a random option followed
	/// by five quality options.
	/// </summary>
	public Dropdown[] EquipQualityDropdowns;
	/// <summary>
	/// These texts show the template's ID, names and description. Their edit buttons open input
	/// panels whose callbacks write back and refresh the text.
	/// </summary>
	Text mIDText;
	Text mTitleText;
	Text mNickNameText;
	Text mNameText;
	Text mDescText;
	[SerializeField]
	private InfoButtonUI m_ZhenfaBtn;
	/// <summary>
	/// Template flags. Each handler below copies isOn into the matching CharacterInfo field, and
	/// selection sets them without notify so that loading does not write back.
	/// </summary>
	public Toggle mRandomNameToggle;
	public Toggle EnrollToggle;
	public Toggle RandomChrSettingToggle;
	public Toggle HideTitleToggle;
	public Toggle ImmortalToggle;
	/// <summary>
	/// PresetToggle turns the random-generation preset on and off. Each toggle after it up to
	/// SpecialToggle shows or hides its own EditRoot and, when switched off, nulls its preset data
	/// or clears its Random flag.
	/// </summary>
	public Toggle PresetToggle;
	public Toggle NatureToggle;
	public Toggle PropertyToggle;
	public Toggle GenderToggle;
	public Toggle AgeToggle;
	public Toggle ExpToggle;
	public Toggle MoralToggle;
	public Toggle ClothToggle;
	public Toggle WeaponToggle;
	public Toggle ArmorToggle;
	public Toggle SpecialToggle;
	/// <summary>
	/// Turns the per-template character settings on or off; a null CharacterSettings means off.
	/// </summary>
	public Toggle EnableSettingToggle;

	// 角色形象相关
	public Toggle ShadowToggle;
	/// <summary>
	/// Image mode toggles used together with ShadowToggle. The mode is stored as the pair
	/// RandomImage and ImageSet, which UpdateImageSetting reads back.
	/// </summary>
	public Toggle RandomImageToggle;
	public Toggle EditImageToggle;
	public Toggle CustomImageToggle;
	/// <summary>
	/// Alliance list from AllianceModel, refreshed in Show; dropdown option i stands for
	/// mAllianceInfoList[i].
	/// </summary>
	List<AllianceInfo> mAllianceInfoList;
	/// <summary>
	/// Clipboard of cloned martial and knowledge entries. They live on the panel, not on the
	/// template, so a copy taken from one template can be pasted into another. Each stays null
	/// until the first copy.
	/// </summary>
	Dictionary<string, ChrInfoMartial> MartialMapCopy;
	Dictionary<string, ChrInfoKnowledge> KnowledgeMapCopy;
	/// <summary>
	/// Preview character, created on the first UpdateChrData call and reused for every later
	/// template. Its base stats and skills are reset from mChrInfo on each call.
	/// </summary>
	EditorCharacter mChr;
	/// <summary>
	/// Draws the template's portrait on the image tab; UnInit disposes it.
	/// </summary>
	CharacterImageItem mCharacterImageItem;
	public TextMeshProUGUI RankText;
	/// <summary>
	/// Mod ID passed to Show, 0 when editing the base data; used for new IDs, duplicates and save
	/// all.
	/// </summary>
	ulong mModID = 0;
	/// <summary>
	/// Maps a property row's transform instance ID to its CharacterPropertyType as an int, filled
	/// once by InitPorpertyList.
	/// </summary>
	Dictionary<int, int> PropertyUIMap;
	/// <summary>
	/// Maps a martial row's transform instance ID to the martial ID that row shows now.
	/// </summary>
	Dictionary<int, string> MartialUIMap;
	/// <summary>
	/// Sorted copy of the template's martial entries that backs the dynamic martial list; index i
	/// is row i.
	/// </summary>
	List<ChrInfoMartial> MartialInfoList;
	/// <summary>
	/// One reusable ItemData per equipment position, used to feed the equipment tooltips.
	/// </summary>
	List<ItemData> TempEquipItemList;

	/// <summary>
	/// Runs once for the panel. It creates the action buttons, takes pooled collections, builds
	/// every fixed row and binds every handler. Rows for tabs, natures, genders, properties,
	/// equipment and equipped martials are made here and only updated afterwards, so the Update
	/// methods expect them to exist already.
	/// </summary>
	public override void Init(params object[] args)
	{
		EditorPanel.Init(new UnityEngine.Events.UnityAction(OnCancel));
		EditorPanel.CreateButton("\u65b0\u5efa\u89d2\u8272", new UnityEngine.Events.UnityAction(this.OnNewChrInfoBtn));
		EditorPanel.CreateButton("\u590d\u5236\u89d2\u8272", new UnityEngine.Events.UnityAction(this.OnDuplicateChrInfoBtn));
		EditorPanel.CreateButton("\u4fdd\u5b58\u5f53\u524d", new UnityEngine.Events.UnityAction(this.OnSaveBtn));
		EditorPanel.CreateButton("\u5168\u90e8\u4fdd\u5b58", new UnityEngine.Events.UnityAction(this.OnSaveAllBtn));
		EditorPanel.CreateButton("\u5220\u9664\u89d2\u8272", new UnityEngine.Events.UnityAction(this.OnDeleteChrBtn));

		// These four pooled collections belong to the panel until UnInit hands the same instances
		// back.
		PropertyUIMap = DictionaryPool<int, int>.Get();
		MartialUIMap = DictionaryPool<int, string>.Get();
		MartialInfoList = ListPool<ChrInfoMartial>.Get();
		TempEquipItemList = ListPool<ItemData>.Get();
		// Each placeholder starts with ID -1, amount 1 and an empty property map; later only its
		// InfoID and property values change.
		for (int i = 0; i < (int)EquipmentPosition.Count; i++)
		{
			TempEquipItemList.Add(new ItemData
			{
				ID = -1,
				Amount = 1,
				PropertyMap = new Dictionary<int, int>(),
			});
		}

		// The three tooltips get fixed help text and open as ToolTip panels.
		MartialLevelToolTip.Init(PanelEnum.ToolTip, new object[] { "等级可设置范围，如果第二个值大于等于第一个值，游戏中生成角色时会按两个值的范围随机等级，否则取第一个值" });
		KnowledgeLevelToolTip.Init(PanelEnum.ToolTip, new object[] { "等级可设置范围，如果第二个值大于等于第一个值，游戏中生成角色时会按两个值的范围随机等级，否则取第一个值" });
		GenerationToolTip.Init(PanelEnum.ToolTip, new object[] { "·阵营的地位范围为0~8\n·<indent=1em>地位数值越大，地位越高，地位影响攻击NPC时降低的阵营关系值，NPC的地位会影响其武功造诣的加成" });
		mContainer["ContentRoot/ContentTabGroup/ChrImageRoot/CharacterImageItem"].Image.enabled = false;
		mContainer["ZhenfaRoot"].Active = false;

		// Each of the four image-mode handlers does its work only when switched on, so switching
		// off does nothing and the mode is set by whichever toggle turns on. Shadow means no image
		// set and no random image, with the preview and both edit button roots hidden.
		ShadowToggle.onValueChanged.AddListener((bool isOn) =>
		{
			if (isOn)
			{
				mChrInfo.ImageSet = null;
				mChrInfo.RandomImage = false;
				mContainer["CharacterImageItem"].Active = false;
				mContainer["EditCustomImageBtnRoot"].Active = false;
				mContainer["EditImageBtnRoot"].Active = false;
			}
		});
		// Random mode also drops the image set and hides the preview and both edit button roots in
		// the same way.
		RandomImageToggle.onValueChanged.AddListener((bool isOn) =>
		{
			if (isOn)
			{
				mChrInfo.RandomImage = true;
				mChrInfo.ImageSet = null;
				mContainer["CharacterImageItem"].Active = false;
				mContainer["EditCustomImageBtnRoot"].Active = false;
				mContainer["EditImageBtnRoot"].Active = false;
			}
		});
		CustomImageToggle.onValueChanged.AddListener((bool isOn) =>
		{
			if (isOn)
			{
				mChrInfo.RandomImage = false;
				// When switching to custom, a leftover part-based set is turned into a custom one
				// by clearing its parts; its picture falls back to shadow_m.png if missing,
				// unknown, or above 512×512.
				if (mChrInfo.ImageSet == null)
				{
					mChrInfo.ImageSet = new CharacterImageSet
					{
						CustomSP = "shadow_m.png",
						PartDict = null,
						IsShadow = false,
					};
				}
				else
				{
					mChrInfo.ImageSet.IsShadow = false;
					mChrInfo.ImageSet.PartDict = null;
					if (mChrInfo.ImageSet.CustomSP == null)
					{
						mChrInfo.ImageSet.CustomSP = "shadow_m.png";
					}
					else
					{
						AnimSprite sprite = EditableAssetsManager.GetSprite(mChrInfo.ImageSet.CustomSP);
						if (sprite == null || sprite.Sprite.rect.width > 512f || sprite.Sprite.rect.height > 512f)
						{
							mChrInfo.ImageSet.CustomSP = "shadow_m.png";
						}
					}
				}
				// The set takes the template's gender. The preview is drawn with null body
				// equipment, unlike the part-based mode.
				mChrInfo.ImageSet.Gender = mChrInfo.gender;
				mCharacterImageItem.SetCharacterImageSet(mChrInfo.ImageSet, null, mChrInfo.age, true);
				mContainer["CharacterImageItem"].Active = true;
				mContainer["EditCustomImageBtnRoot"].Active = true;
				mContainer["EditImageBtnRoot"].Active = false;
			}
		});
		EditImageToggle.onValueChanged.AddListener((bool isOn) =>
		{
			if (isOn)
			{
				mChrInfo.RandomImage = false;
				// A fresh random part set is made unless the current one is already a part set for
				// this gender, since shadow and custom sets have no usable parts.
				if (mChrInfo.ImageSet == null || mChrInfo.ImageSet.IsShadow || mChrInfo.ImageSet.CustomSP != null || mChrInfo.ImageSet.Gender != mChrInfo.gender)
				{
					mChrInfo.ImageSet = CharacterImageSet.GetRandom(mChrInfo.gender);
				}
				// Part-based previews pass the body slot's InfoID so that worn clothing is drawn;
				// an empty body slot gives null through the ?. operator.
				mCharacterImageItem.SetCharacterImageSet(mChrInfo.ImageSet, mChrInfo.GetEquipment(EquipmentPosition.Body)?.InfoID, mChrInfo.age, true);
				mContainer["CharacterImageItem"].Active = true;
				mContainer["EditCustomImageBtnRoot"].Active = false;
				mContainer["EditImageBtnRoot"].Active = true;
			}
		});
		// The config panel gets a CloneObject of the set and the age. The template's set is
		// replaced only when the panel's callback returns a set, and the preview is then redrawn
		// with the body equipment.
		mContainer["EditImageBtn"].SetButtonOnClick(new UnityEngine.Events.UnityAction(() =>
		{
			Action<CharacterImageSet> callback = (imageSet) =>
			{
				mChrInfo.ImageSet = imageSet;
				mCharacterImageItem.SetCharacterImageSet(imageSet, mChrInfo.GetEquipment(EquipmentPosition.Body)?.InfoID, mChrInfo.age, true);
			};
			SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.CharacterImageConfig, new object[]
			{
				mChrInfo.ImageSet.CloneObject(), callback, mChrInfo.age
			});
		}));
		mContainer["EditCustomImageBtn"].SetButtonOnClick(new UnityEngine.Events.UnityAction(() =>
		{
			// OnSelect is assigned on the picker after it opens. Each picked sprite is
			// size-checked before its name goes into CustomSP.
			var imagePicker = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ImagePicker) as PanelImagePicker;
			imagePicker.OnSelect = (AnimSprite s) =>
			{
				// Custom pictures are limited to 512×512; a larger pick is refused with a prompt
				// and the current picture stays.
				if (s.Sprite.rect.width > 512f || s.Sprite.rect.height > 512f)
				{
					SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
					{
						Buttons = PromptButton.Yes,
						Content = "选择的图片尺寸超过512×512，请重新选择",
						YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
					});
				}
				else
				{
					// Stored names always end in .png, so "hero" becomes "hero.png" and "hero.png"
					// is kept as it is.
					if (s.LongName.EndsWith(".png"))
					{
						mChrInfo.ImageSet.CustomSP = s.LongName;
					}
					else
					{
						mChrInfo.ImageSet.CustomSP = s.LongName + ".png";
					}
					mCharacterImageItem.SetCharacterImageSet(mChrInfo.ImageSet, null, mChrInfo.age, true);
				}
			};
		}));

		// Fills the equipped martial slots from the learned skills; see OnAutoEquipMartialBtn.
		mContainer["ContentRoot/ContentTabGroup/MartialRoot/AutoEquipButton"].SetButtonOnClick(OnAutoEquipMartialBtn);

		mInitialPropertyList.Init(null);
		mEquipItemlist = mContainer["EquipRoot"].ItemList;
		mEquipItemlist.Init(null);
		mMartialSkillItemList = mContainer["MartialSkillItemList"].ItemList;
		// Only the martial list gets an item callback, because it is a dynamic list that asks
		// InitMartialItem to fill rows as they appear. The other lists are filled directly by
		// their Update methods.
		mMartialSkillItemList.Init(InitMartialItem);
		KnowledgeItemList = mContainer["KnowledgeItemList"].ItemList;
		KnowledgeItemList.Init(null);
		mEquipMartialSkillItemList = mContainer["EquipMartialSkillItemList"].ItemList;
		mEquipMartialSkillItemList.Init(null);

		mToggleList = mContainer["ContentToggleGroup"].ItemList;
		mToggleList.Init(null);
		// idx copies i so each tab toggle's closure keeps its own index instead of the final loop
		// value.
		for (int i = 0; i < ContentRootNames.Length; i++)
		{
			int idx = i;
			TransformContainer container = mContainer[mToggleList.InstantiateItem()];
			container["Name"].Text.text = ContentRootNames[i];
			container.SetToggleOnValueChanged(delegate (bool isOn)
			{
				if (isOn)
				{
					mContainer["ContentTabGroup"].Switch(ContentRootTransNames[idx]);
					if (ContentRootTransNames[idx] == "ChrImageRoot")
					{
						UpdateImageSetting();
					}
				}
			});
		}
		// Setting isOn here raises onValueChanged, so the first tab, BattleRoot, is shown from the
		// start.
		mContainer[mToggleList.GetItem(0)].Toggle.isOn = true;
		NatureList.Init(null);
		for (int i = 0; i < 5; i++)
		{
			// type copies i for the closure and is the nature index used as the NatureMap key.
			var type = i;
			TransformContainer container = mContainer[NatureList.InstantiateItem()];
			container["Name"].TextMeshProUGUI.text = SingletonMonoBehaviour<CharacterModel>.Instance.GetCharacterNature(i).GetName();
			container["InputField"].InputField.onEndEdit.AddListener((string value) =>
			{
				int nature;
				int.TryParse(value, out nature);
				// Zero, negative or unparsable weights remove the nature from the map; an empty
				// map becomes null, so null means no nature preset at all.
				if (nature > 0)
				{
					if (mChrInfo.Preset.NatureMap == null)
					{
						mChrInfo.Preset.NatureMap = new Dictionary<int, int>();
					}
					mChrInfo.Preset.NatureMap[type] = nature;
				}
				else
				{
					nature = 0;
					if (mChrInfo.Preset.NatureMap != null)
					{
						mChrInfo.Preset.NatureMap.Remove(type);
						if (mChrInfo.Preset.NatureMap.Count == 0)
						{
							mChrInfo.Preset.NatureMap = null;
						}
					}
					// Only the removal path rewrites the field, showing 0 for any rejected entry;
					// a positive weight keeps the text as typed.
					container["InputField"].InputField.text = nature.ToString();
				}
			});
		}
		ClothList.Init(null);
		GenderList.Init(null);
		ClothGenderList.Init(null);
		// Each gender gets one preset gender checkbox and one cloth gender tab, and gender copies
		// i for both closures.
		for (int i = 0; i < (int)GenderType.Count; i++)
		{
			var gender = i;
			TransformContainer container = mContainer[GenderList.InstantiateItem()];
			container["Label"].Text.text = SingletonMonoBehaviour<CharacterModel>.Instance.GetGenderTypeInfo(i).GetName();
			container.Toggle.onValueChanged.AddListener((bool isOn) =>
			{
				if (isOn)
				{
					// Genders is kept null when nothing is chosen, the same null means off rule as
					// the other preset lists.
					if (mChrInfo.Preset.Genders == null)
					{
						mChrInfo.Preset.Genders = new List<int>();
					}
					mChrInfo.Preset.Genders.Add(gender);
				}
				else
				{
					mChrInfo.Preset.Genders.Remove(gender);
					if (mChrInfo.Preset.Genders.Count == 0)
					{
						mChrInfo.Preset.Genders = null;
					}
				}
			});
			// Rows start unticked; UpdatePreset sets them from Preset.Genders when a template
			// loads.
			container.Toggle.SetIsOnWithoutNotify(false);
			// Switch-off is allowed so no cloth gender is selected until ClothToggle turns one on.
			mContainer[ClothGenderList.transform].GetComponent<CustomToggleGroup>().allowSwitchOff = true;// 服装性别默认都不选中
			container = mContainer[ClothGenderList.InstantiateItem()];
			container["Name"].Text.text = SingletonMonoBehaviour<CharacterModel>.Instance.GetGenderTypeInfo(i).GetName();
			container.CustomToggle.onValueChanged.AddListener((bool isOn) =>
			{
				// This refreshes on both selection and deselection and always shows the list for
				// this row's gender.
				UpdatePresetClothList(gender);
			});
			container.CustomToggle.SetIsOnWithoutNotify(false);
		}
		WeaponList.Init(null);
		// The add buttons ask ItemModel for equipment of one position: 0 here, 3 for armor, 2 for
		// special, and 1 with a gender for cloth. The same 50 is passed to the picker for all four
		// preset lists, while the wear button passes 1.
		mContainer["AddWeaponBtn"].SetButtonOnClick(() =>
		{
			// Picked IDs are merged into the preset list, and any ID already present is skipped,
			// so picking an item twice keeps one entry. The list is created on first use.
			Action<List<string>> callback = (infoIDList) =>
			{
				if (mChrInfo.Preset.WeaponList == null)
				{
					mChrInfo.Preset.WeaponList = new List<string>();
				}
				foreach (var id in infoIDList)
				{
					if (!mChrInfo.Preset.WeaponList.Contains(id))
					{
						mChrInfo.Preset.WeaponList.Add(id);
					}
				}
				UpdatePresetWeaponList();
			};
			SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectItemList, 
				SingletonMonoBehaviour<ItemModel>.Instance.GetEquipInfoListByPos(0), 50, callback);
		});
		ArmorList.Init(null);
		mContainer["AddArmorBtn"].SetButtonOnClick(() =>
		{
			Action<List<string>> callback = (infoIDList) =>
			{
				if (mChrInfo.Preset.ArmorList == null)
				{
					mChrInfo.Preset.ArmorList = new List<string>();
				}
				foreach (var id in infoIDList)
				{
					if (!mChrInfo.Preset.ArmorList.Contains(id))
					{
						mChrInfo.Preset.ArmorList.Add(id);
					}
				}
				UpdatePresetArmorList();
			};
			SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectItemList,
				SingletonMonoBehaviour<ItemModel>.Instance.GetEquipInfoListByPos(3), 50, callback);
		});
		SpecialList.Init(null);
		mContainer["AddSpecialBtn"].SetButtonOnClick(() =>
		{
			Action<List<string>> callback = (infoIDList) =>
			{
				if (mChrInfo.Preset.SpecialList == null)
				{
					mChrInfo.Preset.SpecialList = new List<string>();
				}
				foreach (var id in infoIDList)
				{
					if (!mChrInfo.Preset.SpecialList.Contains(id))
					{
						mChrInfo.Preset.SpecialList.Add(id);
					}
				}
				UpdatePresetSpecialList();
			};
			SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectItemList,
				SingletonMonoBehaviour<ItemModel>.Instance.GetEquipInfoListByPos(2), 50, callback);
		});
		// Age edits are ignored while no template is loaded.
		mAgeInputField = mContainer["AgeRoot"]["InputField"].InputField;
		mAgeInputField.onEndEdit.AddListener((value) => {
			if (mChrInfo != null)
			{
				// Empty or below-1 age becomes 1. int.Parse is used, so text that is not a number
				// throws here instead of falling back.
				if (value.Length == 0 || int.Parse(value) < 1)
				{
					value = "1";
					mAgeInputField.text = value;
				}
				mChrInfo.age = int.Parse(value);
			}
		});
		mCommentInputField = mContainer["ContentRoot/InfoRoot/CommentRoot/InputField"].InputField;
		mCommentInputField.onEndEdit.AddListener((value) => {
			if (mChrInfo != null)
			{ 
				mChrInfo.Comment = value;
			}
		});
		mCatalogInputField = mContainer["CatalogRoot"]["InputField"].InputField;
		mCatalogInputField.onEndEdit.AddListener((value) => {
			// A cancelled edit clears GameTempValue.CanCancel, so the Escape that cancelled the
			// field is not also handled elsewhere.
			if (mCatalogInputField.wasCanceled)
			{
				GameTempValue.CanCancel = false;
			}
			// Only templates of the current mod can change catalog; an empty or unchanged name, or
			// a template from another mod, restores the old catalog text.
			if (mChrInfo.ModID == ModManager.CurModID && value.Length > 0 && mChrInfo.Catalog != value)
			{
				mChrInfo.Catalog = value;
				// The second argument asks for a mod catalog when the template belongs to a mod.
				// The selected template node is then moved under the catalog that was found.
				var newParentNode = CatalogTree.FindCatalogNode(value, mChrInfo.ModID != 0);
				CatalogTree.ChangeNodeParent(CatalogTree.SelectedNode, newParentNode);
			}
			else
			{
				mCatalogInputField.text = mChrInfo.Catalog;
			}
		});
		mGenerationInputField = mContainer["Generation"]["InputField"].InputField;
		mGenerationInputField.onEndEdit.AddListener((string value) => {
			// Generation is kept in 0 to MaxGenerationCount-1; with a max of 9, entering 12 stores
			// 8.
			if (value.Length == 0 || int.Parse(value) < 0) {
				value = "0";
				mGenerationInputField.text = value;
			}
			else if (int.Parse(value) >= SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.MaxGenerationCount)
			{
				value = (SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.MaxGenerationCount - 1).ToString();
				mGenerationInputField.text = value;
			}
			mChrInfo.Generation = int.Parse(value);
		});
		mContainer["PropertyRoot"]["EditRoot"]["Amount"]["InputField"].InputField.onEndEdit.AddListener((string value) => {
			int.TryParse(value, out var amount);
			// Property points: Amount is clamped to 4..400 and Min to 1..100, with Min*4 <=
			// Amount. Max is reset to ceil(Amount/4) when Max*4 < Amount or Max > Amount. For
			// Amount 10, Min is at most 2 and Max is reset to 3 if outside 3..10.
			amount = Mathf.Clamp(amount, 4, 400);
			mChrInfo.Preset.PropertyPoint.Amount = amount;
			if (mChrInfo.Preset.PropertyPoint.Min * 4 > amount)
			{
				mChrInfo.Preset.PropertyPoint.Min = amount / 4;
				mContainer["PropertyRoot"]["EditRoot"]["Min"]["InputField"].InputField.text = mChrInfo.Preset.PropertyPoint.Min.ToString();
			}
			if (mChrInfo.Preset.PropertyPoint.Max * 4 < amount || mChrInfo.Preset.PropertyPoint.Max > amount)
			{
				mChrInfo.Preset.PropertyPoint.Max = Mathf.CeilToInt(amount / 4f);
				mContainer["PropertyRoot"]["EditRoot"]["Max"]["InputField"].InputField.text = mChrInfo.Preset.PropertyPoint.Max.ToString();
			}
			mContainer["PropertyRoot"]["EditRoot"]["Amount"]["InputField"].InputField.text = amount.ToString();
		});
		mContainer["PropertyRoot"]["EditRoot"]["Min"]["InputField"].InputField.onEndEdit.AddListener((string value) => {
			int.TryParse(value, out var min);
			min = Mathf.Clamp(min, 1, 100);
			// Min*4 may not exceed Amount; with Amount 10, a Min of 5 becomes 10/4 = 2.
			if (min * 4 > mChrInfo.Preset.PropertyPoint.Amount)
			{
				min = mChrInfo.Preset.PropertyPoint.Amount / 4;
			}
			mChrInfo.Preset.PropertyPoint.Min = min;
			mContainer["PropertyRoot"]["EditRoot"]["Min"]["InputField"].InputField.text = min.ToString();
		});
		mContainer["PropertyRoot"]["EditRoot"]["Max"]["InputField"].InputField.onEndEdit.AddListener((string value) => {
			int.TryParse(value, out var max);
			max = Mathf.Clamp(max, 1, 100);
			// With Amount 10, Max must lie in 3..10; 2 or 11 becomes ceil(10/4) = 3.
			if (max * 4 < mChrInfo.Preset.PropertyPoint.Amount || max > mChrInfo.Preset.PropertyPoint.Amount)
			{
				max = Mathf.CeilToInt(mChrInfo.Preset.PropertyPoint.Amount / 4f);
			}
			mChrInfo.Preset.PropertyPoint.Max = max;
			mContainer["PropertyRoot"]["EditRoot"]["Max"]["InputField"].InputField.text = max.ToString();
		});
		mContainer["PresetAgeRoot"]["EditRoot"]["Min"]["InputField"].InputField.onEndEdit.AddListener((string value) => {
			int.TryParse(value, out var min);
			min = Mathf.Clamp(min, 1, 999999);
			// Min and max age pull each other along so min <= max always holds; a min above the
			// max raises the max to match.
			if (mChrInfo.Preset.MaxAge < min)
			{
				mChrInfo.Preset.MaxAge = min;
				mContainer["PresetAgeRoot"]["EditRoot"]["Max"]["InputField"].InputField.text = min.ToString();
			}
			mChrInfo.Preset.MinAge = min;
			mContainer["PresetAgeRoot"]["EditRoot"]["Min"]["InputField"].InputField.text = min.ToString();
		});
		mContainer["PresetAgeRoot"]["EditRoot"]["Max"]["InputField"].InputField.onEndEdit.AddListener((string value) => {
			int.TryParse(value, out var max);
			max = Mathf.Clamp(max, 1, 999999);
			if (mChrInfo.Preset.MinAge > max)
			{
				mChrInfo.Preset.MinAge = max;
				mContainer["PresetAgeRoot"]["EditRoot"]["Min"]["InputField"].InputField.text = max.ToString();
			}
			mChrInfo.Preset.MaxAge = max;
			mContainer["PresetAgeRoot"]["EditRoot"]["Max"]["InputField"].InputField.text = max.ToString();
		});
		mContainer["ExpRoot"]["EditRoot"]["Min"]["InputField"].InputField.onEndEdit.AddListener((string value) => {
			int.TryParse(value, out var min);
			var expProperty = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(CharacterPropertyType.Experience);
			// Experience is clamped between 0 and the property's maxValue, and moral between its
			// minValue and maxValue; the paired field follows the same way as age.
			min = Mathf.Clamp(min, 0, expProperty.maxValue);
			if (mChrInfo.Preset.ExperienceMax < min)
			{
				mChrInfo.Preset.ExperienceMax = min;
				mContainer["ExpRoot"]["EditRoot"]["Max"]["InputField"].InputField.text = min.ToString();
			}
			mChrInfo.Preset.ExperienceMin = min;
			mContainer["ExpRoot"]["EditRoot"]["Min"]["InputField"].InputField.text = min.ToString();
		});
		mContainer["ExpRoot"]["EditRoot"]["Max"]["InputField"].InputField.onEndEdit.AddListener((string value) => {
			int.TryParse(value, out var max);
			var expProperty = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(CharacterPropertyType.Experience);
			max = Mathf.Clamp(max, 0, expProperty.maxValue);
			if (mChrInfo.Preset.ExperienceMin > max)
			{
				mChrInfo.Preset.ExperienceMin = max;
				mContainer["ExpRoot"]["EditRoot"]["Min"]["InputField"].InputField.text = max.ToString();
			}
			mChrInfo.Preset.ExperienceMax = max;
			mContainer["ExpRoot"]["EditRoot"]["Max"]["InputField"].InputField.text = max.ToString();
		});
		mContainer["MoralRoot"]["EditRoot"]["Min"]["InputField"].InputField.onEndEdit.AddListener((string value) => {
			int.TryParse(value, out var min);
			var expProperty = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(CharacterPropertyType.Moral);
			min = Mathf.Clamp(min, expProperty.minValue, expProperty.maxValue);
			if (mChrInfo.Preset.MoralMax < min)
			{
				mChrInfo.Preset.MoralMax = min;
				mContainer["MoralRoot"]["EditRoot"]["Max"]["InputField"].InputField.text = min.ToString();
			}
			mChrInfo.Preset.MoralMin = min;
			mContainer["MoralRoot"]["EditRoot"]["Min"]["InputField"].InputField.text = min.ToString();
		});
		mContainer["MoralRoot"]["EditRoot"]["Max"]["InputField"].InputField.onEndEdit.AddListener((string value) => {
			int.TryParse(value, out var max);
			var expProperty = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(CharacterPropertyType.Moral);
			max = Mathf.Clamp(max, expProperty.minValue, expProperty.maxValue);
			if (mChrInfo.Preset.MoralMin > max)
			{
				mChrInfo.Preset.MoralMin = max;
				mContainer["MoralRoot"]["EditRoot"]["Min"]["InputField"].InputField.text = max.ToString();
			}
			mChrInfo.Preset.MoralMax = max;
			mContainer["MoralRoot"]["EditRoot"]["Max"]["InputField"].InputField.text = max.ToString();
		});
		// The five flag toggles below copy isOn into the loaded template and do nothing when none
		// is loaded.
		mRandomNameToggle.onValueChanged.AddListener((bool isOn) => {
			if (mChrInfo != null)
			{
				mChrInfo.NeedRandomName = isOn;
			}
		});
		EnrollToggle.onValueChanged.AddListener((bool isOn) => {
			if (mChrInfo != null)
			{
				mChrInfo.CanEnroll = isOn;
			}
		});
		RandomChrSettingToggle.onValueChanged.AddListener((bool isOn) => {
			if (mChrInfo != null)
			{
				mChrInfo.RandomChrSetting = isOn;
			}
		});
		HideTitleToggle.onValueChanged.AddListener((bool isOn) => {
			if (mChrInfo != null)
			{
				mChrInfo.HideTitle = isOn;
			}
		});
		ImmortalToggle.onValueChanged.AddListener((bool isOn) => {
			if (mChrInfo != null)
			{
				mChrInfo.Immortal = isOn;
			}
		});
		PresetToggle.onValueChanged.AddListener((bool isOn) =>
		{
			if (isOn)
			{
				// Turning the preset on always starts from a fresh CharacterPreset, so earlier
				// preset values are not kept after off and on again.
				mChrInfo.Preset = new CharacterPreset();
				UpdatePreset();
			}
			else
			{
				mChrInfo.Preset = null;
				// EditBlock covers the preset controls while there is no preset, so their
				// handlers, which read Preset, cannot run against null.
				mContainer["EditBlock"].Active = true;
			}
		});
		// While on, the nature weight rows are shown; switching off drops the whole nature map.
		NatureToggle.onValueChanged.AddListener((bool isOn) =>
		{
			mContainer["PresetNatureRoot"]["EditRoot"].Active = isOn;
			if (isOn)
			{
				// Turning a sub-option on only resets the fields; the preset map itself stays null
				// until a value is entered.
				for (int i = 0; i < NatureList.Count; i++)
				{
					TransformContainer container = mContainer[NatureList.GetItem(i)];
					container["InputField"].InputField.text = "0";
				}
			}
			else
			{
				mChrInfo.Preset.NatureMap = null;
			}
		});
		// RandomProperty follows the toggle directly, unlike the list-based options, whose on
		// state is their data being non-null.
		PropertyToggle.onValueChanged.AddListener((bool isOn) =>
		{
			mChrInfo.Preset.RandomProperty = isOn;
			mContainer["PropertyRoot"]["EditRoot"].Active = isOn;
			if (isOn)
			{
				// New range defaults: property points 1/1/1, age 1..100, experience and moral
				// 0..1, which all meet the clamps in the field handlers.
				mChrInfo.Preset.PropertyPoint.Amount = 1;
				mChrInfo.Preset.PropertyPoint.Max = 1;
				mChrInfo.Preset.PropertyPoint.Min = 1;
				mContainer["PropertyRoot"]["EditRoot"]["Amount"]["InputField"].InputField.text = "1";
				mContainer["PropertyRoot"]["EditRoot"]["Max"]["InputField"].InputField.text = "1";
				mContainer["PropertyRoot"]["EditRoot"]["Min"]["InputField"].InputField.text = "1";
			}
		});
		// Switching on only unticks every gender row, and Genders stays null until a row is
		// ticked; switching off nulls it.
		GenderToggle.onValueChanged.AddListener((bool isOn) =>
		{
			mContainer["PresetGenderRoot"]["EditRoot"].Active = isOn;
			if (isOn)
			{
				for (int i = 0; i < GenderList.Count; i++)
				{
					TransformContainer container = mContainer[GenderList.GetItem(i)];
					container.Toggle.SetIsOnWithoutNotify(false);
				}
			}
			else
			{
				mChrInfo.Preset.Genders = null;
			}
		});
		// RandomAge, RandomExp and RandomMoral each follow their toggle, and switching on writes
		// the defaults into both the preset and the fields.
		AgeToggle.onValueChanged.AddListener((bool isOn) =>
		{
			mChrInfo.Preset.RandomAge = isOn;
			mContainer["PresetAgeRoot"]["EditRoot"].Active = isOn;
			if (isOn)
			{
				mChrInfo.Preset.MinAge = 1;
				mChrInfo.Preset.MaxAge = 100;
				mContainer["PresetAgeRoot"]["EditRoot"]["Min"]["InputField"].InputField.text = "1";
				mContainer["PresetAgeRoot"]["EditRoot"]["Max"]["InputField"].InputField.text = "100";
			}
		});
		ExpToggle.onValueChanged.AddListener((bool isOn) =>
		{
			mChrInfo.Preset.RandomExp = isOn;
			mContainer["ExpRoot"]["EditRoot"].Active = isOn;
			if (isOn)
			{
				mChrInfo.Preset.ExperienceMin = 0;
				mChrInfo.Preset.ExperienceMax = 1;
				mContainer["ExpRoot"]["EditRoot"]["Min"]["InputField"].InputField.text = "0";
				mContainer["ExpRoot"]["EditRoot"]["Max"]["InputField"].InputField.text = "1";
			}
		});
		MoralToggle.onValueChanged.AddListener((bool isOn) =>
		{
			mChrInfo.Preset.RandomMoral = isOn;
			mContainer["MoralRoot"]["EditRoot"].Active = isOn;
			if (isOn)
			{
				mChrInfo.Preset.MoralMin = 0;
				mChrInfo.Preset.MoralMax = 1;
				mContainer["MoralRoot"]["EditRoot"]["Min"]["InputField"].InputField.text = "0";
				mContainer["MoralRoot"]["EditRoot"]["Max"]["InputField"].InputField.text = "1";
			}
		});
		ClothToggle.onValueChanged.AddListener((bool isOn) =>
		{
			mContainer["ClothRoot"]["EditRoot"].Active = isOn;
			if (isOn)
			{
				// The first cloth gender is selected without notify, and its list is refreshed
				// directly so the add button targets that gender.
				mContainer[ClothGenderList.GetItem(0)].CustomToggle.SetIsOnWithoutNotify(true);
				UpdatePresetClothList(0);
			}
			else
			{
				mChrInfo.Preset.ClothMap = null;
			}
		});
		// Switching on empties the shown rows but leaves WeaponList untouched, and it becomes
		// non-null only once items are added. Armor and special work the same way.
		WeaponToggle.onValueChanged.AddListener((bool isOn) =>
		{
			mContainer["WeaponRoot"]["EditRoot"].Active = isOn;
			if (isOn)
			{
				WeaponList.Clear(true);
			}
			else
			{
				mChrInfo.Preset.WeaponList = null;
			}
		});
		ArmorToggle.onValueChanged.AddListener((bool isOn) =>
		{
			mContainer["ArmorRoot"]["EditRoot"].Active = isOn;
			if (isOn)
			{
				ArmorList.Clear(true);
			}
			else
			{
				mChrInfo.Preset.ArmorList = null;
			}
		});
		SpecialToggle.onValueChanged.AddListener((bool isOn) =>
		{
			mContainer["SpecialRoot"]["EditRoot"].Active = isOn;
			if (isOn)
			{
				SpecialList.Clear(true);
			}
			else
			{
				mChrInfo.Preset.SpecialList = null;
			}
		});
		// 基础-战斗
		mContainer["ContentRoot/ContentTabGroup/BattleRoot/OptionRoot/AttainmentToggle"].SetToggleOnValueChanged(OnAttainmentToggle);
		EnableSettingToggle.onValueChanged.AddListener((bool isOn) =>
		{
			if (isOn)
			{
				// One entry is made per setting type from Family up to Count; the select buttons
				// below write slots 0 and 1, which assumes Family and Experience are the first two
				// types.
				mChrInfo.CharacterSettings = new List<CharacterSettingData>();
				for (ChrSettingType i = ChrSettingType.Family; i < ChrSettingType.Count; i++)
				{
					mChrInfo.CharacterSettings.Add(new CharacterSettingData
					{
						type = i,
						index = SingletonMonoBehaviour<CharacterModel>.Instance.GetRandomChrSettingID(i, mChrInfo.gender, ChrSettingUsage.Other),
					});
				}
			}
			else
			{
				mChrInfo.CharacterSettings = null;
			}
			UpdateChrSettingList(isOn);
		});

		// Wraps the image item under ChrImageRoot that the image handlers draw into.
		mCharacterImageItem = CharacterImageItem.Get(transform.Find("ContentRoot/ContentTabGroup/ChrImageRoot/CharacterImageItem"), 1);
		mIDText = mContainer["IDRoot"]["ID"].Text;
		mTitleText = mContainer["TitleRoot"]["Title"].Text;
		mNickNameText = mContainer["NickNameRoot"]["NickName"].Text;
		mNameText = mContainer["NameRoot"]["Name"].Text;
		mDescText = mContainer["DescRoot"]["Desc"].Text;
		// Each edit button opens an input panel. The ID button acts only for templates of the
		// current mod.
		mContainer["TitleRoot"]["EditBtn"].SetButtonOnClick(OnEditTitleBtn);
		mContainer["NickNameRoot"]["EditBtn"].SetButtonOnClick(OnEditNickNameBtn);
		mContainer["NameRoot"]["EditBtn"].SetButtonOnClick(OnEditNameBtn);
		mContainer["DescRoot"]["EditBtn"].SetButtonOnClick(OnEditDescBtn);
		mContainer["IDRoot"]["EditBtn"].SetButtonOnClick(OnIDBtnClick);
		m_ZhenfaBtn.SetOnEditBtn(OnEditZhenfaBtn);
		m_ZhenfaBtn.SetOnClearBtn(OnClearZhenfaBtn);
		mContainer["AddBasicSkillBtn"].SetButtonOnClick(OnAddBasicMartialBtn);
		mContainer["AddPrimarySkillBtn"].SetButtonOnClick(OnAddPrimaryMartialBtn);
		mContainer["SetAllMartialLevelBtn"].SetButtonOnClick(OnSetAllMartialLevelBtn);
		mContainer["SetAllMaxMartialLevelBtn"].SetButtonOnClick(OnSetAllMaxMartialLevelBtn);
		mContainer["SetAllKnowledgeLevelBtn"].SetButtonOnClick(OnSetAllKnowledgeLevelBtn);
		mContainer["CopySkillBtn"].SetButtonOnClick(OnCopySkillBtn);
		mContainer["CopyKnowledgeBtn"].SetButtonOnClick(OnCopyKnowledgeBtn);
		mContainer["PasteSkillBtn"].SetButtonOnClick(OnPasteSkillBtn);
		mContainer["PasteKnowledgeBtn"].SetButtonOnClick(OnPasteKnowledgeBtn);
		mContainer["AddSkillBtn"].SetButtonOnClick(OnAddMartialSkillBtn);
		mContainer["AddKnowledgeBtn"].SetButtonOnClick(OnAddKnowledgeBtn);
		// The select buttons open SelectChrSetting with 0 for family and 1 for experience. The
		// callback overwrites that slot with the chosen setting's ID and redraws the names.
		mContainer["FamilySetting"]["SelectBtn"].SetButtonOnClick(() =>
		{
			Action<CharacterSetting> callback = (setting) =>
			{
				mChrInfo.CharacterSettings[0] = new CharacterSettingData
				{
					type = ChrSettingType.Family,
					index = setting.ID,
				};
				UpdateChrSettingList(true);
			};
			SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectChrSetting, 0, callback);
		});
		mContainer["ExperienceSetting"]["SelectBtn"].SetButtonOnClick(() =>
		{
			Action<CharacterSetting> callback = (setting) =>
			{
				mChrInfo.CharacterSettings[1] = new CharacterSettingData
				{
					type = ChrSettingType.Experience,
					index = setting.ID,
				};
				UpdateChrSettingList(true);
			};
			SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectChrSetting, 1, callback);
		});

		// Option i is gender i, so the dropdown value is used as the gender directly.
		mGenderDropdown = mContainer["GenderRoot"]["Dropdown"].Dropdown;
		mGenderDropdown.ClearOptions();
		for (int i = 0; i < (int)GenderType.Count; i++)
		{
			GenderTypeInfo genderInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetGenderTypeInfo(i);
			string s = Singleton<LocalizationManager>.Instance.GetText(genderInfo.NameID);
			UnityEngine.UI.Dropdown.OptionData optionData = new UnityEngine.UI.Dropdown.OptionData(s);
			mGenderDropdown.options.Add(optionData);
		}
		mGenderDropdown.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<int>(OnGenderDropdownValueChanged));
		// Options come from mAllianceInfoList in Show; only the handler is bound here.
		mAllianceDropdown = mContainer["AllianceDropdown"].Dropdown;
		mAllianceDropdown.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<int>(OnAllianceDropdownValueChanged));
		mClassDropdown = mContainer["ClassRoot"]["Dropdown"].Dropdown;
		mClassDropdown.ClearOptions();
		// Options are added in enum order, and the dropdown value and (int)Class are used as the
		// same number in both directions.
		for (CharacterClass i = CharacterClass.Default; i < CharacterClass.Count; i++)
		{
			string s = i.ToChinese();
			UnityEngine.UI.Dropdown.OptionData optionData = new UnityEngine.UI.Dropdown.OptionData(s);
			mClassDropdown.options.Add(optionData);
		}
		mClassDropdown.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<int>(OnClassDropdownValueChanged));
		// Options follow CharacterNatureTable order, with color tags stripped. The change listener
		// is bound during selection, right after the stored nature is set.
		mNatureDropdown = mContainer["NatureRoot"]["Dropdown"].Dropdown;
		mNatureDropdown.ClearOptions();
		foreach (var characterNature in SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.CharacterNatureTable)
		{
			UnityEngine.UI.Dropdown.OptionData optionData = new UnityEngine.UI.Dropdown.OptionData(TextFormater.StripColorTags(Singleton<LocalizationManager>.Instance.GetText(characterNature.NameID)));
			mNatureDropdown.options.Add(optionData);
		}
		// The fixed rows are built last in Init, after the lists they fill have been initialised
		// above.
		InitPorpertyList();
		InitEquipList();
		InitEquipedMartialSkillList();
		// When a node's toggle leaves it collapsed, that node is also selected.
		CatalogTree.NodeToggle.AddListener((TreeNode<ITreeViewCustomItem> node) => {
			if (!node.IsExpanded)
			{
				CatalogTree.SelectNode(node);
			}
		});
		// Template nodes carry a TreeViewCustomItem. Other nodes, such as catalogs, fall to the
		// else branch, which clears mChrInfo and hides the content.
		CatalogTree.NodeSelected.AddListener((TreeNode<ITreeViewCustomItem> selectedNode) => {
			if (selectedNode.Item is TreeViewCustomItem nodeItem)
			{
				// Martial entries whose skill no longer exists are collected first and removed
				// afterwards, since removing keys while iterating the dictionary would throw.
				mChrInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrInfoByID(nodeItem.StringID);
				if (mChrInfo.MartialSkillMap != null)
				{
					using (ListPool<string>.Block(out var invalidIDs))
					{
						foreach (KeyValuePair<string, ChrInfoMartial> pair in mChrInfo.MartialSkillMap)
						{
							MartialSkillInfo skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(pair.Key);
							if (skillInfo == null)
							{
								invalidIDs.Add(pair.Key);
							}
						}

						foreach (var id in invalidIDs)
						{
							mChrInfo.MartialSkillMap.Remove(id);
						}
					}
				}
				// The fields below are set from the template, and the toggles use
				// SetIsOnWithoutNotify so loading does not write back through their handlers.
				mContainer["ContentRoot"].SetActive(true);
				mIDText.text = mChrInfo.ID.ToString();
				mNameText.text = mChrInfo.GetName();
				mNickNameText.text = mChrInfo.GetNickName();
				mTitleText.text = mChrInfo.GetTitle();
				// Setting the gender and class dropdowns may raise their handlers. The gender
				// handler compares against mChrInfo.gender first, and the class handler writes the
				// same value back.
				mGenderDropdown.value = mChrInfo.gender;
				mClassDropdown.value = (int)mChrInfo.Class;
				// Listeners are taken off while the stored nature is set, so loading a template
				// does not fire the change handler and rebuild the property list before mChr is
				// updated.
				mNatureDropdown.onValueChanged.RemoveAllListeners();
				mNatureDropdown.value = mChrInfo.nature;
				mNatureDropdown.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<int>(OnNatureDropdownValueChanged));
				mAgeInputField.text = mChrInfo.age.ToString();
				mCommentInputField.text = mChrInfo.Comment;
				mCatalogInputField.text = mChrInfo.Catalog;
				mDescText.text = mChrInfo.GetDesc();
				mRandomNameToggle.SetIsOnWithoutNotify(mChrInfo.NeedRandomName);
				HideTitleToggle.SetIsOnWithoutNotify(mChrInfo.HideTitle);
				ImmortalToggle.SetIsOnWithoutNotify(mChrInfo.Immortal);
				EnrollToggle.SetIsOnWithoutNotify(mChrInfo.CanEnroll);
				RandomChrSettingToggle.SetIsOnWithoutNotify(mChrInfo.RandomChrSetting);
				EnableSettingToggle.SetIsOnWithoutNotify(mChrInfo.CharacterSettings != null);
				// The attainment toggle shows on when CustomAttainment is false.
				mContainer["ContentRoot/ContentTabGroup/BattleRoot/OptionRoot/AttainmentToggle"].Toggle.SetIsOnWithoutNotify(!mChrInfo.CustomAttainment);
				UpdateZhenfaName();
				UpdateChrSettingList(EnableSettingToggle.isOn);
				// If the dropdown already shows the right alliance, setting its value would raise
				// no change event, so the handler is called directly to refresh the generation
				// field.
				var allianceInfo = mAllianceInfoList[mAllianceDropdown.value];
				if (allianceInfo.ID == mChrInfo.AllianceID)
				{
					OnAllianceDropdownValueChanged(mAllianceDropdown.value);
				}
				else
				{
					for (var i = 0; i < mAllianceInfoList.Count; i++)
					{
						var info = mAllianceInfoList[i];
						if (info.ID == mChrInfo.AllianceID)
						{
							// Changing the value raises onValueChanged, which runs
							// OnAllianceDropdownValueChanged; if the stored alliance ID is not in
							// the list, the dropdown keeps its old alliance.
							mAllianceDropdown.value = i;
							break;
						}
					}
				}
				// UpdateChrData runs before the lists so that mChr matches the new template when
				// the property list and UpdateRankText read it.
				UpdateChrData();
				UpdateEquipList();
				UpdateMartialSkillList(true);
				UpdateKnowledgeList();
				UpdateEquipedMartialSkillList();
				UpdateInitialPropertyList();
				UpdateRankText();
				UpdatePreset();
				// The image tab is only refreshed when visible; otherwise the tab toggle refreshes
				// it when the tab opens.
				if (mContainer["ChrImageRoot"].Active)
				{
					UpdateImageSetting();
				}
			}
			else
			{
				mChrInfo = null;
				mContainer["ContentRoot"].SetActive(false);
			}
		});
		
		// The quality dropdowns are emptied before the options below are added, so Init leaves
		// each with six options.
		foreach (var dropdown in EquipQualityDropdowns)
		{
			dropdown.options.Clear();
		}
		// Option index 0 is random and index i+1 is quality i, so a stored quality value is the
		// dropdown index with random at 0.
		for(var i = -1; i < 5; i++)
		{
			if(i == -1)
			{
				foreach (var dropdown in EquipQualityDropdowns)
				{
					dropdown.options.Add(new Dropdown.OptionData("随机"));
				}
			}
			else
			{
				foreach (var dropdown in EquipQualityDropdowns)
				{
					dropdown.options.Add(new Dropdown.OptionData(((ItemQuality)i).ToChinese()));
				}
			}
		}
		// RefreshShownValue updates each caption after its options were changed in code.
		foreach (var dropdown in EquipQualityDropdowns)
		{
			dropdown.RefreshShownValue();
		}
		// The three quality dropdowns map by array position to weapon, armor and jewelry in that
		// order.
		EquipQualityDropdowns[0].onValueChanged.AddListener(delegate (int value)
		{
			mChrInfo.Preset.WeaponQuality = value;
		});
		EquipQualityDropdowns[1].onValueChanged.AddListener(delegate (int value)
		{
			mChrInfo.Preset.ArmorQuality = value;
		});
		EquipQualityDropdowns[2].onValueChanged.AddListener(delegate (int value)
		{
			mChrInfo.Preset.JewelryQuality = value;
		});
	}

	/// <summary>
	/// Disposes the image item and returns to their pools the same four collections Init took.
	/// </summary>
	public override void UnInit()
	{
		mCharacterImageItem.Dispose();
		DictionaryPool<int, int>.Recycle(PropertyUIMap);
		DictionaryPool<int, string>.Recycle(MartialUIMap);
		ListPool<ChrInfoMartial>.Recycle(MartialInfoList);
		ListPool<ItemData>.Recycle(TempEquipItemList);
	}

	/// <summary>
	/// Called on each opening. args[0], when given, must be a boxed ulong mod ID, because the cast
	/// unboxes it.
	/// </summary>
	public override void Show(params object[] args)
	{
		if (args.Length > 0)
		{
			mModID = (ulong)args[0];
		}
		else
		{
			mModID = 0;
		}

		// Alliance options are rebuilt on each Show so that option i matches mAllianceInfoList[i]
		// for the current list.
		mAllianceInfoList = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfoList();
		mAllianceDropdown.ClearOptions();
		foreach (AllianceInfo allianceInfo in mAllianceInfoList)
		{
			UnityEngine.UI.Dropdown.OptionData optionData = new UnityEngine.UI.Dropdown.OptionData(allianceInfo.GetName());
			mAllianceDropdown.options.Add(optionData);
		}
		// Fills TreeViewData with character entries; the tree's selection then drives mChrInfo.
		UpdateCatalogList();
		mContainer[ClothGenderList.transform].GetComponent<CustomToggleGroup>().allowSwitchOff = true;// 服装性别默认都可以不选中
	}
	public override void Refresh(params object[] args)
	{

	}

	/// <summary>
	/// Empties the tree data and the dynamic martial list; Show rebuilds the tree on the next
	/// opening.
	/// </summary>
	public override void Hide()
	{
		TreeViewData.Clear();
		mMartialSkillItemList.SetDynamicTotalCount(0);
	}

	/// <summary>
	/// Redraws ClothList for one gender: one row per InfoID in ClothMap[gender], each with a remove
	/// button and, when the item is known, a tooltip. It then rebinds the add button for that
	/// gender. A missing preset, map or gender entry leaves the list empty.
	/// </summary>
	void UpdatePresetClothList(int gender)
	{
		ClothList.Clear(true);
		// Cloth choices are kept per gender; removing the last item drops that gender's entry and
		// then the whole map, so null again means no cloth preset.
		if (mChrInfo.Preset != null && mChrInfo.Preset.ClothMap != null && mChrInfo.Preset.ClothMap.TryGetValue(gender, out var clothList))
		{
			foreach (var infoID in clothList)
			{
				TransformContainer container;
				{
					container = mContainer[ClothList.InstantiateItem()];
					SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(infoID, out var itemInfo);

					// Unknown IDs keep their row, with the tooltip taken down and a null name, so
					// they can still be removed.
					if (itemInfo != null)
					{
						// getPanel runs when the tooltip opens and builds fresh ItemDetailUIArgs
						// each time.
						Func<PanelBase> getPanel = () =>
						{
							ItemDetailUIArgs args = ItemDetailUIArgs.Get();
							args.Info = itemInfo;
							args.EnableAltKey = true;
							PanelBase panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, args);
							return panel;
						};
						container.ToolTip.Init(PanelEnum.ItemDetail, getPanel);
					}
					else
					{
						container.ToolTip.UnInit();
					}
					container["Name"].TextMeshProUGUI.text = itemInfo?.GetText("Name");
				}
				// infoID and gender are captured, so the button removes this row's item from this
				// gender's list and then redraws.
				container["RemoveBtn"].SetButtonOnClick(() =>
				{
					mChrInfo.Preset.ClothMap[gender].Remove(infoID);
					if (mChrInfo.Preset.ClothMap[gender].Count == 0)
					{
						mChrInfo.Preset.ClothMap.Remove(gender);
						if (mChrInfo.Preset.ClothMap.Count == 0)
						{
							mChrInfo.Preset.ClothMap = null;
						}
					}
					UpdatePresetClothList(gender);
				});
			}
		}
		// The add button is rebound each refresh so new items go to the gender being shown.
		mContainer["AddClothBtn"].SetButtonOnClick(() =>
		{
			Action<List<string>> callback = (infoIDList) =>
			{
				if (mChrInfo.Preset.ClothMap == null)
				{
					mChrInfo.Preset.ClothMap = new Dictionary<int, List<string>>();
				}
				if (!mChrInfo.Preset.ClothMap.TryGetValue(gender, out var list))
				{
					list = new List<string>();
					mChrInfo.Preset.ClothMap[gender] = list;
				}
				foreach (var id in infoIDList)
				{
					if (!list.Contains(id))
					{
						list.Add(id);
					}
				}
				UpdatePresetClothList(gender);
			};
			SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectItemList,
				SingletonMonoBehaviour<ItemModel>.Instance.GetEquipInfoListByPosAndGender(1, gender), 50, callback);
		});
	}

	/// <summary>
	/// Same pattern as the cloth list, for Preset.WeaponList and without genders; a list left empty
	/// by a removal becomes null.
	/// </summary>
	void UpdatePresetWeaponList()
	{
		WeaponList.Clear(true);
		if (mChrInfo.Preset != null && mChrInfo.Preset.WeaponList != null)
		{
			foreach (var infoID in mChrInfo.Preset.WeaponList)
			{
				TransformContainer container;
				{
					container = mContainer[WeaponList.InstantiateItem()];
					SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(infoID, out var itemInfo);
					if (itemInfo != null)
					{
						Func<PanelBase> getPanel = () =>
						{
							ItemDetailUIArgs args = ItemDetailUIArgs.Get();
							args.Info = itemInfo;
							args.EnableAltKey = true;
							PanelBase panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, args);
							return panel;
						};
						container.ToolTip.Init(PanelEnum.ItemDetail, getPanel);
					}
					else
					{
						container.ToolTip.UnInit();
					}
					container["Name"].TextMeshProUGUI.text = itemInfo?.GetText("Name");
				}
				container["RemoveBtn"].SetButtonOnClick(() =>
				{
					mChrInfo.Preset.WeaponList.Remove(infoID);
					if (mChrInfo.Preset.WeaponList.Count == 0)
					{
						mChrInfo.Preset.WeaponList = null;
					}
					UpdatePresetWeaponList();
				});
			}
		}
	}
	/// <summary>
	/// Same pattern for Preset.ArmorList.
	/// </summary>
	void UpdatePresetArmorList()
	{
		ArmorList.Clear(true);
		if (mChrInfo.Preset != null && mChrInfo.Preset.ArmorList != null)
		{
			foreach (var infoID in mChrInfo.Preset.ArmorList)
			{
				TransformContainer container;
				{
					container = mContainer[ArmorList.InstantiateItem()];
					SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(infoID, out var itemInfo);

					if (itemInfo != null)
					{
						Func<PanelBase> getPanel = () =>
						{
							ItemDetailUIArgs args = ItemDetailUIArgs.Get();
							args.Info = itemInfo;
							args.EnableAltKey = true;
							PanelBase panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, args);
							return panel;
						};
						container.ToolTip.Init(PanelEnum.ItemDetail, getPanel);
					}
					else
					{
						container.ToolTip.UnInit();
					}
					container["Name"].TextMeshProUGUI.text = itemInfo?.GetText("Name");
				}
				container["RemoveBtn"].SetButtonOnClick(() =>
				{
					mChrInfo.Preset.ArmorList.Remove(infoID);
					if (mChrInfo.Preset.ArmorList.Count == 0)
					{
						mChrInfo.Preset.ArmorList = null;
					}
					UpdatePresetArmorList();
				});
			}
		}
	}
	/// <summary>
	/// Same pattern for Preset.SpecialList.
	/// </summary>
	void UpdatePresetSpecialList()
	{
		SpecialList.Clear(true);
		if (mChrInfo.Preset != null && mChrInfo.Preset.SpecialList != null)
		{
			foreach (var infoID in mChrInfo.Preset.SpecialList)
			{
				TransformContainer container;
				{
					container = mContainer[SpecialList.InstantiateItem()];
					SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(infoID, out var itemInfo);
					if (itemInfo != null)
					{
						Func<PanelBase> getPanel = () =>
						{
							ItemDetailUIArgs args = ItemDetailUIArgs.Get();
							args.Info = itemInfo;
							args.EnableAltKey = true;
							PanelBase panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, args);
							return panel;
						};
						container.ToolTip.Init(PanelEnum.ItemDetail, getPanel);
					}
					else
					{
						container.ToolTip.UnInit();
					}
					container["Name"].TextMeshProUGUI.text = itemInfo?.GetText("Name");
				}
				container["RemoveBtn"].SetButtonOnClick(() =>
				{
					mChrInfo.Preset.SpecialList.Remove(infoID);
					if (mChrInfo.Preset.SpecialList.Count == 0)
					{
						mChrInfo.Preset.SpecialList = null;
					}
					UpdatePresetSpecialList();
				});
			}
		}
	}

	void UpdateCatalogList()
	{
		TreeViewData.UpdateData(TreeViewCustomItemType.Character, null, true);
	}

	/// <summary>
	/// The option index is stored as the class directly.
	/// </summary>
	void OnClassDropdownValueChanged(int value)
	{
		if (mChrInfo != null)
		{
			mChrInfo.Class = (CharacterClass)value;
		}
	}
	/// <summary>
	/// After the nature is stored, the property list is rebuilt, which also reruns UpdateChrData
	/// for the preview.
	/// </summary>
	void OnNatureDropdownValueChanged(int value)
	{
		if (mChrInfo != null)
		{
			mChrInfo.nature = value;
			UpdateInitialPropertyList();
		}
	}
	/// <summary>
	/// Also called directly from selection when the dropdown already shows the template's alliance.
	/// Only the upper end of generation is clamped here, to MaxGenerationCount - 1, and the field
	/// is refreshed from the result.
	/// </summary>
	void OnAllianceDropdownValueChanged(int value)
	{
		// value indexes mAllianceInfoList, which has the same order as the dropdown options built
		// in Show.
		var allianceInfo = mAllianceInfoList[value];
		mChrInfo.AllianceID = allianceInfo.ID;
		if (mChrInfo.Generation >= SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.MaxGenerationCount)
		{
			mChrInfo.Generation = SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.MaxGenerationCount - 1;
		}
		mGenerationInputField.text = mChrInfo.Generation.ToString();
	}

	/// <summary>
	/// Builds one group per ChrPropertyCategory from 0 to Other. It then adds one row per property
	/// in SortedPropertyList order whose info has ShowInEditor, placing each in its category's
	/// group.
	/// </summary>
	void InitPorpertyList()
	{
		for (ChrPropertyCategory i = 0; i <= ChrPropertyCategory.Other; i++)
		{
			TransformContainer groupContainer = mContainer[mInitialPropertyList.InstantiateItem()];
			groupContainer.ItemList.Init(null);
			groupContainer["Type"].TextMeshProUGUI.text = i.ToChinese();

		}

		foreach (var property in SingletonMonoBehaviour<CharacterModel>.Instance.SortedPropertyList)
		{
			var propertyInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(property);
			if (propertyInfo.ShowInEditor)
			{
				// The group row is found by the category's numeric value, which only works because
				// InitPorpertyList made one group per category in enum order from 0 up to Others.
				ItemList propertGroup = mContainer[mInitialPropertyList.GetItem((int)propertyInfo.category)].ItemList;
				CharacterPropertyType type = propertyInfo.property;
				TransformContainer container = mContainer[propertGroup.InstantiateItem()];
				container["LabelText"].TextMeshProUGUI.text = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyName(type);
				// The row is keyed by instance ID because UpdateInitialPropertyList walks rows by
				// position and needs each row's property back.
				PropertyUIMap[container.transform.GetInstanceID()] = (int)property;
			}
		}
	}
	/// <summary>
	/// Recomputes the preview through UpdateChrData. For every property row it then shows the
	/// template's base value and, in the second field, the preview's max value for complex stats or
	/// current value otherwise. Handlers are rebound on each call. An edit writes both values and
	/// redraws the whole list, so a changed base value shows its effect on derived stats at once.
	/// </summary>
	void UpdateInitialPropertyList()
	{
		// chrInfo is captured here so each field's end-edit handler keeps writing to the template
		// that was shown when the handler was bound, even after the selection moves on.
		var chrInfo = mChrInfo;
		UpdateChrData();
		for (var groupIndex = 0; groupIndex < mInitialPropertyList.Count; groupIndex++)
		{
			ItemList propertyGroup = mContainer[mInitialPropertyList.GetItem(groupIndex)].ItemList;
			for (var i = 0; i < propertyGroup.Count; i++)
			{
				TransformContainer container = mContainer[propertyGroup.GetItem(i)];
				// PropertyUIMap is keyed by the row's transform instance ID, which is how each
				// reused row finds its property after InitPorpertyList filled it.
				var originID = PropertyUIMap[container.transform.GetInstanceID()];
				var propertyInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo((CharacterPropertyType)originID);
				container["ValueInputField"].InputField.text = chrInfo.GetBaseProperty(propertyInfo.property).ToString();
				if(propertyInfo.HasFlag(ChrPropertyFlags.ComplexStat))
				{
					container["ValueInputField2"].InputField.text = mChr.GetMaxValue(propertyInfo.property).ToString();
				}
				else
				{
					container["ValueInputField2"].InputField.text = mChr.GetCurrentValue(propertyInfo.property).ToString();
				}
				container["ValueInputField"].SetInputFieldOnEndEdit(delegate (string value)
				{
					// An empty entry is stored as 0, and the field shows 0.
					if (value.Length == 0)
					{
						value = "0";
						container["ValueInputField"].InputField.text = value;
					}
					// The value goes both to the saved template and to the preview stat; the list
					// is then redrawn so derived values in other rows follow.
					chrInfo.SetProperty((int)propertyInfo.property, int.Parse(value));
					mChr.GetStat(propertyInfo.property).SetBaseValue(int.Parse(value));
					this.UpdateInitialPropertyList();
				});
			}
		}
	}

	/// <summary>
	/// The toggle is the inverse of CustomAttainment, and the property list is redrawn afterwards.
	/// </summary>
	void OnAttainmentToggle(bool isOn)
	{
		mChrInfo.CustomAttainment = !isOn;
		UpdateInitialPropertyList();
	}

	/// <summary>
	/// Mirrors mChrInfo.Preset into the preset controls. Toggles and dropdowns are set without
	/// notify because their on-handlers write defaults, such as age 1 to 100, that would overwrite
	/// the stored values. Each option's EditRoot is shown when the option is in use, and its fields
	/// are filled only then.
	/// </summary>
	void UpdatePreset()
	{
		PresetToggle.SetIsOnWithoutNotify(mChrInfo.Preset != null);
		mContainer["EditBlock"].Active = mChrInfo.Preset == null;
		if (mChrInfo.Preset != null)
		{
			NatureToggle.SetIsOnWithoutNotify(mChrInfo.Preset.NatureMap != null);
			mContainer["PresetNatureRoot"]["EditRoot"].Active = mChrInfo.Preset.NatureMap != null;
			if (mChrInfo.Preset.NatureMap != null)
			{
				for (int i = 0; i < NatureList.Count; i++)
				{
					TransformContainer container = mContainer[NatureList.GetItem(i)];
					// A nature missing from the map shows 0 through TryGetValue's default.
					mChrInfo.Preset.NatureMap.TryGetValue(i, out var nature);
					container["InputField"].InputField.text = nature.ToString();
				}
			}
			PropertyToggle.SetIsOnWithoutNotify(mChrInfo.Preset.RandomProperty);
			mContainer["PropertyRoot"]["EditRoot"].Active = mChrInfo.Preset.RandomProperty;
			if (mChrInfo.Preset.RandomProperty)
			{
				mContainer["PropertyRoot"]["EditRoot"]["Amount"]["InputField"].InputField.text = mChrInfo.Preset.PropertyPoint.Amount.ToString();
				mContainer["PropertyRoot"]["EditRoot"]["Max"]["InputField"].InputField.text = mChrInfo.Preset.PropertyPoint.Max.ToString();
				mContainer["PropertyRoot"]["EditRoot"]["Min"]["InputField"].InputField.text = mChrInfo.Preset.PropertyPoint.Min.ToString();
			}
			GenderToggle.SetIsOnWithoutNotify(mChrInfo.Preset.Genders != null);
			mContainer["PresetGenderRoot"]["EditRoot"].Active = mChrInfo.Preset.Genders != null;
			if (mChrInfo.Preset.Genders != null)
			{
				for (int i = 0; i < GenderList.Count; i++)
				{
					TransformContainer container = mContainer[GenderList.GetItem(i)];
					container.Toggle.SetIsOnWithoutNotify(mChrInfo.Preset.Genders.Contains(i));
				}
			}
			AgeToggle.SetIsOnWithoutNotify(mChrInfo.Preset.RandomAge);
			mContainer["PresetAgeRoot"]["EditRoot"].Active = mChrInfo.Preset.RandomAge;
			if (mChrInfo.Preset.RandomAge)
			{
				mContainer["PresetAgeRoot"]["EditRoot"]["Max"]["InputField"].InputField.text = mChrInfo.Preset.MaxAge.ToString();
				mContainer["PresetAgeRoot"]["EditRoot"]["Min"]["InputField"].InputField.text = mChrInfo.Preset.MinAge.ToString();
			}
			ExpToggle.SetIsOnWithoutNotify(mChrInfo.Preset.RandomExp);
			mContainer["ExpRoot"]["EditRoot"].Active = mChrInfo.Preset.RandomExp;
			if (mChrInfo.Preset.RandomExp)
			{
				mContainer["ExpRoot"]["EditRoot"]["Max"]["InputField"].InputField.text = mChrInfo.Preset.ExperienceMax.ToString();
				mContainer["ExpRoot"]["EditRoot"]["Min"]["InputField"].InputField.text = mChrInfo.Preset.ExperienceMin.ToString();
			}
			MoralToggle.SetIsOnWithoutNotify(mChrInfo.Preset.RandomMoral);
			mContainer["MoralRoot"]["EditRoot"].Active = mChrInfo.Preset.RandomMoral;
			if (mChrInfo.Preset.RandomMoral)
			{
				mContainer["MoralRoot"]["EditRoot"]["Max"]["InputField"].InputField.text = mChrInfo.Preset.MoralMax.ToString();
				mContainer["MoralRoot"]["EditRoot"]["Min"]["InputField"].InputField.text = mChrInfo.Preset.MoralMin.ToString();
			}
			ClothToggle.SetIsOnWithoutNotify(mChrInfo.Preset.ClothMap != null);
			mContainer["ClothRoot"]["EditRoot"].Active = mChrInfo.Preset.ClothMap != null;
			if (mChrInfo.Preset.ClothMap != null)
			{
				// The cloth view opens on gender 0, as ClothToggle does.
				mContainer[ClothGenderList.GetItem(0)].CustomToggle.SetIsOnWithoutNotify(true);
				UpdatePresetClothList(0);
			}
			WeaponToggle.SetIsOnWithoutNotify(mChrInfo.Preset.WeaponList != null);
			mContainer["WeaponRoot"]["EditRoot"].Active = mChrInfo.Preset.WeaponList != null;
			// The stored quality is used as the dropdown index, with 0 as the random option.
			EquipQualityDropdowns[0].SetValueWithoutNotify(mChrInfo.Preset.WeaponQuality);
			if (mChrInfo.Preset.WeaponList != null)
			{
				UpdatePresetWeaponList();
			}
			ArmorToggle.SetIsOnWithoutNotify(mChrInfo.Preset.ArmorList != null);
			mContainer["ArmorRoot"]["EditRoot"].Active = mChrInfo.Preset.ArmorList != null;
			EquipQualityDropdowns[1].SetValueWithoutNotify(mChrInfo.Preset.ArmorQuality);
			if (mChrInfo.Preset.ArmorList != null)
			{
				UpdatePresetArmorList();
			}
			SpecialToggle.SetIsOnWithoutNotify(mChrInfo.Preset.SpecialList != null);
			mContainer["SpecialRoot"]["EditRoot"].Active = mChrInfo.Preset.SpecialList != null;
			EquipQualityDropdowns[2].SetValueWithoutNotify(mChrInfo.Preset.JewelryQuality);
			if (mChrInfo.Preset.SpecialList != null)
			{
				UpdatePresetSpecialList();
			}
		}
	}

	/// <summary>
	/// Hides the random and part-edit modes for the genders that cannot use them, then picks the
	/// image toggle that matches the template and runs its handler. Example: gender 1 with
	/// RandomImage false and an ImageSet whose CustomSP is set ends on CustomImageToggle.
	/// </summary>
	void UpdateImageSetting()
	{
		// Genders 2 and 4 cannot use the random or part-editing image modes; they only keep a
		// custom picture, else fall back to shadow.
		if (mChrInfo.gender == 2 || mChrInfo.gender == 4)
		{
			if (mChrInfo.ImageSet == null || mChrInfo.ImageSet.CustomSP == null)
			{
				mChrInfo.RandomImage = false;
				mChrInfo.ImageSet = null;
			}
			else//自定义图片
			{
				mChrInfo.RandomImage = false;
			}
			EditImageToggle.gameObject.SetActive(false);
			mContainer["ContentRoot/ContentTabGroup/ChrImageRoot/ImageToggleGroup/EditImageBtnRoot"].Active = false;
			RandomImageToggle.gameObject.SetActive(false);
		}
		else
		{
			EditImageToggle.gameObject.SetActive(true);
			mContainer["ContentRoot/ContentTabGroup/ChrImageRoot/ImageToggleGroup/EditImageBtnRoot"].Active = true;
			RandomImageToggle.gameObject.SetActive(true);
		}
		// Choosing a toggle without notify and then invoking its handler by hand means the handler
		// runs even if that toggle was already on, which onValueChanged alone would skip.
		if (!mChrInfo.RandomImage && mChrInfo.ImageSet == null)
		{
			ShadowToggle.SetIsOnWithoutNotify(true);
			ShadowToggle.onValueChanged.Invoke(true);
		}
		else if (mChrInfo.RandomImage)
		{
			RandomImageToggle.SetIsOnWithoutNotify(true);
			RandomImageToggle.onValueChanged.Invoke(true);
		}
		else if (mChrInfo.ImageSet.CustomSP != null)
		{
			CustomImageToggle.SetIsOnWithoutNotify(true);
			CustomImageToggle.onValueChanged.Invoke(true);
		}
		else
		{
			EditImageToggle.SetIsOnWithoutNotify(true);
			EditImageToggle.onValueChanged.Invoke(true);
		}
	}

	/// <summary>
	/// Builds one row per equipment position with its localized name and a quality dropdown whose
	/// option j is quality info j. UpdateEquipList uses the stored quality as that option index.
	/// </summary>
	void InitEquipList()
	{
		var itemQualityInfos = SingletonMonoBehaviour<ItemModel>.Instance.GetQualityInfos();
		for (var i = 0; i < (int)EquipmentPosition.Count; i++)
		{
			Transform t = mEquipItemlist.InstantiateItem();
			TransformContainer container = mContainer[t];
			EquipmentPositionInfo epi = SingletonMonoBehaviour<ItemModel>.Instance.GetEquipmentPositionInfo(i);
			container["EquipPosNameText"].Text.text = Singleton<LocalizationManager>.Instance.GetText(epi.NameID);
			container["EquipQualityDropdown"].Dropdown.ClearOptions();
			List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
			for (int j = 0; j < itemQualityInfos.Length; j++)
			{
				ItemQualityInfo info = itemQualityInfos[j];
				string s = Singleton<LocalizationManager>.Instance.GetText(info.NameID);
				var optionData = new Dropdown.OptionData(s);
				options.Add(optionData);
			}
			container["EquipQualityDropdown"].Dropdown.AddOptions(options);
		}
	}

	/// <summary>
	/// Brings mChr in line with mChrInfo. On first use it creates mChr with one stat object per
	/// property in ChrPropertyInfoMap. On every call it copies the identity fields, base stats and
	/// skills, then recomputes all stats.
	/// </summary>
	void UpdateChrData()
	{
		if(mChr == null)
		{
			// Simple or complex stat objects are picked by the ComplexStat flag so the max/current
			// split read later in the property list matches the stat kind.
			mChr = Character.ConstructInEditor(mChrInfo.ID);
			foreach (var pair in SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.ChrPropertyInfoMap)
			{
				CharacterProperty propertyInfo = pair.Value;
				int statID = (int)propertyInfo.property;
				// A property the template does not set starts at 0.
				mChrInfo.Properties.TryGetValue(statID, out var statValue);
				if(propertyInfo.HasFlag(ChrPropertyFlags.ComplexStat))
				{
					var stat = new ComplexCharacterStat(propertyInfo.property, statValue);
					mChr.Stats[statID] = stat;
				}
				else
				{
					var stat = new SimpleCharacterStat(propertyInfo.property, statValue);
					mChr.Stats[statID] = stat;
				}
			}
		}
		// mChr is reused across templates, so every field is reassigned here, InfoID included.
		mChr.InfoID = mChrInfo.ID;
		mChr.Alliance = mChrInfo.AllianceID;
		mChr.Age = mChrInfo.age;
		mChr.Gen = mChrInfo.Generation;
		mChr.Gender = mChrInfo.gender;
		mChr.Nature = mChrInfo.nature;
		// These assignments share the template's maps rather than copying them, so equip edits on
		// mChrInfo show up in mChr without another sync.
		mChr.EquipMartials = mChrInfo.EquipMartialSkillMap;
		mChr.SecondEquipMartials = mChrInfo.SecondEquipMartialSkillMap;
		foreach (var pair in SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.ChrPropertyInfoMap)
		{
			CharacterProperty propertyInfo = pair.Value;
			int statID = (int)propertyInfo.property;
			// Base values are reset for every property, so a stat left from an earlier template
			// goes back to this template's value or 0.
			mChrInfo.Properties.TryGetValue(statID, out var statValue);
			mChr.GetStat(propertyInfo.property).SetBaseValue(statValue);
		}
		// Martial and knowledge skills are rebuilt from scratch on every call, so a skill removed
		// from the template cannot linger in the preview character.
		mChr.MartialSkills.Clear();
		if (mChrInfo.MartialSkillMap != null)
		{
			foreach (KeyValuePair<string, ChrInfoMartial> martialInfo in mChrInfo.MartialSkillMap) {
				mChr.MartialSkills[martialInfo.Key] = new MartialSkillData
				{
					ID = martialInfo.Key,
					Lvl = martialInfo.Value.Lvl,
				};
			}
		}
		mChr.KnowledgeSkills?.Clear();
		if (mChrInfo.KnowledgeMap != null)
		{
			if(mChr.KnowledgeSkills == null)
			{
				mChr.KnowledgeSkills = new Dictionary<string, KnowledgeSkillData>();
			}
			foreach (KeyValuePair<string, ChrInfoKnowledge> knowledgeInfo in mChrInfo.KnowledgeMap)
			{
				mChr.KnowledgeSkills[knowledgeInfo.Key] = new KnowledgeSkillData
				{
					ID = knowledgeInfo.Key,
					Lvl = knowledgeInfo.Value.Lvl,
				};
			}
		}
		// Derived stats are recomputed last, after every base value and skill has been set,
		// because they read all of them.
		SingletonMonoBehaviour<CharacterStatUtility>.Instance.UpdateAllStatInEditor(mChr);
	}

	/// <summary>
	/// Redraws each equipment row. A filled slot shows name, tooltip, quality and random-property
	/// toggle plus a take-off button; an empty slot shows a wear button. curChrInfo is captured so
	/// the row handlers act on the template shown when they were bound.
	/// </summary>
	void UpdateEquipList()
	{
		var curChrInfo = this.mChrInfo;
		for (int i = 0; i < (int)EquipmentPosition.Count; i++)
		{
			Transform t = mEquipItemlist.GetItem(i);
			TransformContainer container = mContainer[t];
			if (curChrInfo.EquipMap.ContainsKey(i))
			{
				// Switch shows the DetailRoot child of the row; empty slots switch to EmptyRoot
				// below.
				container.Switch("DetailRoot");
				EditorEquipData equipItemData = curChrInfo.EquipMap[i];
				SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(equipItemData.InfoID, out var itemInfo);
				var equipName = itemInfo?.GetText("Name");

				// TempEquipItemList holds one preallocated item per slot, reused for the tooltip;
				// property values are overwritten, so a key present on an earlier item but not on
				// this one stays.
				var itemData = TempEquipItemList[i];
				itemData.InfoID = equipItemData.InfoID;
				foreach (var pair in equipItemData.PropertyMap)
				{
					itemData.PropertyMap[pair.Key] = pair.Value;
				}

				Func<PanelBase> getPanel = () =>
				{
					ItemDetailUIArgs args = ItemDetailUIArgs.Get();
					args.Item = itemData;
					PanelBase panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, args);
					return panel;
				};
				container["EquipNameText"].ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, getPanel);

				container["EquipNameText"].Text.text = equipName;
				// Quality is read from the equip data's property map and used as the dropdown
				// index, the same index InitEquipList gives each quality.
				var quality = equipItemData.GetProperty(ItemProperty.Quality);
				container["EquipQualityDropdown"].Dropdown.SetValueWithoutNotify(quality);
				// A quality change is stored, then both the equipment rows and the property list
				// are redrawn.
				container["EquipQualityDropdown"].SetDropdownOnValueChanged((quality) =>
				{
					equipItemData.SetProperty(ItemProperty.Quality, quality);
					UpdateEquipList();
					UpdateInitialPropertyList();
				});
				container["Toggle"].Toggle.SetIsOnWithoutNotify(!equipItemData.NoRandomProperty);
				// The toggle shows on when NoRandomProperty is false.
				container["Toggle"].SetToggleOnValueChanged((bool isOn) => { equipItemData.NoRandomProperty = !isOn; });
				// equipPosID copies i so each row's closures keep their own position.
				int equipPosID = i;
				container["GetOffBtn"].SetButtonOnClick(() =>
				{
					if (curChrInfo.EquipMap.ContainsKey(equipPosID))
					{
						curChrInfo.EquipMap.Remove(equipPosID);
						UpdateEquipList();
						UpdateInitialPropertyList();
					}
				});
			}
			else
			{
				container.Switch("EmptyRoot");
				int equipPosID = i;
				container["WearBtn"].SetButtonOnClick(() =>
				{
					// Only the first picked ID is worn, matching the count of 1 passed to the
					// picker.
					Action<List<string>> callback = (itemInfoIDs) =>
					{
						EditorEquipData equipData;
						equipData = new EditorEquipData
						{
							InfoID = itemInfoIDs[0],
							ID = -1,
							Amount = 1,
							PropertyMap = new Dictionary<int, int>()
						};
						// New equipment starts at quality 4 and its durability is set to match
						// before it is stored.
						equipData.PropertyMap[(int)ItemProperty.Quality] = 4;
						equipData.UpdateDurability();
						curChrInfo.EquipMap[equipPosID] = equipData;
						UpdateEquipList();
						UpdateInitialPropertyList();
					};
					SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectItemList,
						SingletonMonoBehaviour<ItemModel>.Instance.GetEquipInfoListByPos(equipPosID),
						1, callback);
				});
			}
		}
	}

	/// <summary>
	/// Rebuilds MartialInfoList from MartialSkillMap, sorts it and gives the dynamic list the new
	/// count; a missing map gives an empty list. Example: a basic skill comes first, then a grade 1
	/// skill, then two grade 2 skills ordered by ID.
	/// </summary>
	void UpdateMartialSkillList(bool reset)
	{
		MartialInfoList.Clear();
		if (mChrInfo.MartialSkillMap != null)
		{
			foreach (KeyValuePair<string, ChrInfoMartial> pair in mChrInfo.MartialSkillMap)
			{
				MartialInfoList.Add(pair.Value);
			}
			// Order: basic skills first, then by grade ascending, then by ID, so the list is
			// stable across refreshes.
			MartialInfoList.Sort((martial1, martial2) =>
			{
				var isbasicSkill1 = SingletonMonoBehaviour<MartialSkillModel>.Instance.IsBasicSkill(martial1.ID);
				var isbasicSkill2 = SingletonMonoBehaviour<MartialSkillModel>.Instance.IsBasicSkill(martial2.ID);
				if (isbasicSkill1 == isbasicSkill2)
				{
					var skillInfo1 = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martial1.ID);
					var skillInfo2 = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martial2.ID);
					if (skillInfo1.Grade != skillInfo2.Grade)
					{
						return skillInfo1.Grade.CompareTo(skillInfo2.Grade);
					}
					else
					{
						return skillInfo1.ID.CompareTo(skillInfo2.ID);
					}
				}
				else
				{
					if (isbasicSkill1)
						return -1;
					else
						return 1;
				}
			});
		}

		// reset is passed on to the list; selecting a new template resets it, while adds and
		// removals pass false.
		mMartialSkillItemList.SetDynamicTotalCount(MartialInfoList.Count, reset);
	}


	/// <summary>
	/// Fills a recycled row from MartialInfoList[index] with the colored name and ID, the current
	/// level and the max level. It binds the row's handlers the first time that row is seen.
	/// </summary>
	void InitMartialItem(Transform itemTransform, int index)
	{
		ChrInfoMartial martialSkillInfo = MartialInfoList[index];
		MartialSkillInfo martialData = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialSkillInfo.ID);
		var martialSkillUI = mContainer[itemTransform];
		string martialSkillName = martialData.GetColorName();
		martialSkillUI["SkillNameText"].Text.text = Singleton<LocalizationManager>.Instance.Format("{0}（{1}）", martialSkillName, martialData.ID.ToString());
		martialSkillUI["SkillLevelInputField"].InputField.text = martialSkillInfo.Lvl.ToString();
		martialSkillUI["MaxLevelInputField"].InputField.text = martialSkillInfo.MaxLvl.ToString();
		martialSkillUI["SkillRemoveBtn"].SetActive(true);
		var instanceID = itemTransform.GetInstanceID();
		// Rows in the dynamic list are recycled, so handlers are bound once per row transform; the
		// martial ID for that row is looked up from MartialUIMap when the handler fires, not
		// captured.
		if (!MartialUIMap.ContainsKey(instanceID))
		{
			Func<PanelBase> getPanel = () =>
			{
				if (MartialUIMap.TryGetValue(instanceID, out var martialSkillID))
				{
					MartialSkillInfo skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialSkillID);
					PanelBase panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.MartialDetail, skillInfo, null, true);
					return panel;
				}
				return null;
			};

			martialSkillUI["SkillNameText"].ToolTip.InitFixedPositionPanel(PanelEnum.MartialDetail, getPanel);
			martialSkillUI["SkillLevelInputField"].SetInputFieldOnEndEdit(content =>
			{
				if (MartialUIMap.TryGetValue(instanceID, out var infoID))
				{
					var martialSkill = mChrInfo.MartialSkillMap[infoID];
					// Text that is not a number gives 0 through TryParse, and the field is
					// rewritten with the stored number. A level change then redraws the equipped
					// slots, the property list and the rank, which all show levels.
					int.TryParse(content, out var levelValue);
					martialSkill.Lvl = levelValue;
					martialSkillUI["SkillLevelInputField"].InputField.text = levelValue.ToString();
					UpdateEquipedMartialSkillList();
					UpdateInitialPropertyList();
					UpdateRankText();
				}
			});
			martialSkillUI["MaxLevelInputField"].SetInputFieldOnEndEdit(content =>
			{
				if (MartialUIMap.TryGetValue(instanceID, out var infoID))
				{
					var martialSkill = mChrInfo.MartialSkillMap[infoID];
					int.TryParse(content, out var levelValue);
					martialSkill.MaxLvl = levelValue;
					martialSkillUI["MaxLevelInputField"].InputField.text = levelValue.ToString();
				}
			});
			martialSkillUI["SkillRemoveBtn"].SetButtonOnClick(() =>
			{
				if (MartialUIMap.TryGetValue(instanceID, out var infoID))
				{
					this.mChrInfo.RemoveMartialSkill(infoID);
					UpdateEquipedMartialSkillList();
					UpdateMartialSkillList(false);
					UpdateInitialPropertyList();
					UpdateRankText();
				}
			});
		}
		// This runs on every bind, even for a recycled row, so the row's handlers act on the skill
		// it shows now.
		MartialUIMap[instanceID] = martialData.ID;
	}

	/// <summary>
	/// Rebuilds every knowledge row from KnowledgeMap. Unlike the martial list, rows are recreated
	/// on each call, so the closures capture skillData and pair directly. The level inputs take
	/// TryParse's result, so text that is not a number stores 0.
	/// </summary>
	void UpdateKnowledgeList()
	{
		var curChrInfo = this.mChrInfo;
		KnowledgeItemList.Clear(true);
		if (curChrInfo.KnowledgeMap != null)
		{
			foreach (KeyValuePair<string, ChrInfoKnowledge> pair in curChrInfo.KnowledgeMap)
			{
				ChrInfoKnowledge skillData = pair.Value;
				KnowledgeSkillInfo skillInfo =
					SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(pair.Key);
				TransformContainer container = mContainer[KnowledgeItemList.InstantiateItem()];
				container["SkillNameText"].Text.text =
					Singleton<LocalizationManager>.Instance.Format("{0}（{1}）", skillInfo.GetName(),
						skillInfo.ID.ToString());
				container["SkillLevelInputField"].InputField.text = skillData.Lvl.ToString();
				container["SkillLevelInputField"].SetInputFieldOnEndEdit((content) =>
				{
					int.TryParse(content, out var levelValue);
					skillData.Lvl = levelValue;
					container["SkillLevelInputField"].InputField.text = skillData.Lvl.ToString();
				});
				container["MaxLevelInputField"].InputField.text = skillData.MaxLvl.ToString();
				container["MaxLevelInputField"].SetInputFieldOnEndEdit((content) =>
				{
					int.TryParse(content, out var levelValue);
					skillData.MaxLvl = levelValue;
					container["MaxLevelInputField"].InputField.text = skillData.MaxLvl.ToString();
				});
				container["SkillRemoveBtn"].SetActive(true);
				container["SkillRemoveBtn"].SetButtonOnClick(() =>
				{
					// Removing an entry redraws the whole list, which drops this row and its
					// handlers.
					curChrInfo.KnowledgeMap?.Remove(pair.Key);
					UpdateKnowledgeList();
				});
			}
		}
	}

	/// <summary>
	/// When show is true and settings exist, shows the family and experience names from
	/// CharacterSettings slots 0 and 1. With show true but no settings, the rows keep their current
	/// visibility. When show is false, both rows are hidden.
	/// </summary>
	void UpdateChrSettingList(bool show)
	{
		if(show)
		{
			if(mChrInfo.CharacterSettings != null)
			{
				// Slots 0 and 1 hold the Family and Experience settings; a missing setting shows
				// an empty name.
				var setting = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrSetting(mChrInfo.CharacterSettings[0].type, mChrInfo.CharacterSettings[0].index);
				mContainer["FamilySetting"]["Name"].Text.text = setting != null ? setting.Name : string.Empty;
				setting = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrSetting(mChrInfo.CharacterSettings[1].type, mChrInfo.CharacterSettings[1].index);
				mContainer["ExperienceSetting"]["Name"].Text.text = setting != null ? setting.Name : string.Empty;

				mContainer["FamilySetting"].Active = true;
				mContainer["ExperienceSetting"].Active = true;
			}
		}
		else
		{
			mContainer["FamilySetting"].Active = false;
			mContainer["ExperienceSetting"].Active = false;
		}
	}

	/// <summary>
	/// Appends to skillIDList the ID of every non-basic skill in the template whose TypeList
	/// contains type; the caller supplies and owns the list. Example: a skill with types 1 and 3 is
	/// offered for both the type 1 and type 3 slots.
	/// </summary>
	static void GetMartials(CharacterInfo chrInfo, int type, List<string> skillIDList)
	{
		var martialMap = chrInfo.MartialSkillMap;
		foreach (KeyValuePair<string, ChrInfoMartial> pair in martialMap)
		{
			var chrInfoMartial = pair.Value;

			if (!SingletonMonoBehaviour<MartialSkillModel>.Instance.IsBasicSkill(chrInfoMartial.ID))
			{
				var martialInfo =
					SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(chrInfoMartial.ID);

				if (martialInfo.TypeList.Contains(type))
				{
					skillIDList.Add(chrInfoMartial.ID);
				}
			}
		}
	}

	/// <summary>
	/// Builds the eight martial type rows once and binds their buttons. A left click opens a picker
	/// of the template's fitting non-basic skills, and a right click empties the slot. With no
	/// fitting skill, the click does nothing.
	/// </summary>
	void InitEquipedMartialSkillList()
	{
		for (var i = 0; i < 8; i++)
		{
			var skillType = i;
			Transform t = mEquipMartialSkillItemList.InstantiateItem();
			TransformContainer container = mContainer[t];
			MartialSkillTypeInfo typeInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(i);
			container["EquipPosNameText"].Text.text = Singleton<LocalizationManager>.Instance.GetText(typeInfo.NameID);
			container["EquipMartialSkillBtn"].SetButtonOnClick(delegate
			{
				using (ListPool<string>.Block(out var skillIDList))
				{
					GetMartials(mChrInfo, skillType, skillIDList);
					if (skillIDList.Count == 0)
					{
						return;
					}
					Action<List<string>> callback = (list) =>
					{
						string infoID = list[0];
						mChrInfo.EquipMartialSkillMap[skillType] = infoID;
						// The same skill may not fill both the main and second slot of one type;
						// choosing it for one clears it from the other.
						if (mChrInfo.SecondEquipMartialSkillMap != null && mChrInfo.SecondEquipMartialSkillMap.TryGetValue(skillType, out var id) && id == infoID)
						{
							mChrInfo.SecondEquipMartialSkillMap.Remove(skillType);
						}
						UpdateEquipedMartialSkillList();
						UpdateInitialPropertyList();
					};
					// The picker gets the candidate list, the callback, a count of 1 and this
					// type, and the callback uses only the first chosen ID.
					PanelSelectMartialSkill.SetArgs(skillIDList, callback, 1, skillType);
					SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMartialSkill);
				}
			});
			container["EquipMartialSkillBtn"].SetOnRightClick(delegate (UnityEngine.GameObject _, UnityEngine.EventSystems.PointerEventData __)
			{
				mChrInfo.EquipMartialSkillMap.Remove(skillType);
				UpdateEquipedMartialSkillList();
				UpdateInitialPropertyList();
			});
			container["EquipMartialSkillBtn"].Button.interactable = true;
			// The parry type has no second slot, so its second button is disabled and its
			// texts cleared.
			if (skillType != (int)MartialSkillType.Parry)
			{
				container["SecondEquipPosNameText"].Text.text = Singleton<LocalizationManager>.Instance.GetText(typeInfo.NameID);
				container["SecondEquipMartialSkillBtn"].SetButtonOnClick(delegate
				{
					using (ListPool<string>.Block(out var skillIDList))
					{
						GetMartials(mChrInfo, skillType, skillIDList);
						if (skillIDList.Count == 0)
						{
							return;
						}
						Action<List<string>> callback = (list) =>
						{
							string infoID = list[0];
							if (mChrInfo.SecondEquipMartialSkillMap == null)
							{
								mChrInfo.SecondEquipMartialSkillMap = new Dictionary<int, string>();
							}
							mChrInfo.SecondEquipMartialSkillMap[skillType] = infoID;
							// When the second slot is filled with the skill that the main slot
							// holds, the main slot is cleared, and only then is the property list
							// redrawn.
							if (mChrInfo.EquipMartialSkillMap.TryGetValue(skillType, out var equipedInfoID) && equipedInfoID == infoID)
							{
								mChrInfo.EquipMartialSkillMap.Remove(skillType);
								UpdateInitialPropertyList();
							}
							UpdateEquipedMartialSkillList();
						};
						PanelSelectMartialSkill.SetArgs(skillIDList, callback, 1, skillType);
						SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMartialSkill);
					}
				});
				container["SecondEquipMartialSkillBtn"].SetOnRightClick(delegate (UnityEngine.GameObject _, UnityEngine.EventSystems.PointerEventData __)
				{
					mChrInfo.SecondEquipMartialSkillMap?.Remove(skillType);
					UpdateEquipedMartialSkillList();
				});
				container["SecondEquipMartialSkillBtn"].Button.interactable = true;
			}
			else
			{
				container["SecondEquipPosNameText"].Text.text = string.Empty;
				container["SecondEquipSkillNameText"].Text.text = string.Empty;
				container["SecondEquipSkillLevelText"].Text.text = string.Empty;
				container["SecondEquipMartialSkillBtn"].Button.interactable = false;
				container["SecondEquipMartialSkillBtn"].SetOnRightClick(null);
			}
		}
	}

	/// <summary>
	/// Shows the name and level for each main and second slot from the equip maps, with empty text
	/// when a slot is unset; parry rows show only the main slot.
	/// </summary>
	void UpdateEquipedMartialSkillList()
	{
		var curChrInfo = this.mChrInfo;
		for (var i = 0; i < 8; i++)
		{
			var skillType = i;
			Transform t = mEquipMartialSkillItemList.GetItem(i);
			TransformContainer container = mContainer[t];
			if (curChrInfo.EquipMartialSkillMap.TryGetValue(skillType, out var skillID))
			{
				MartialSkillInfo martialInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(skillID);
				// Assumes every equipped skill still exists in MartialSkillMap; removal and paste
				// paths update the equip lists after changing skills.
				ChrInfoMartial chrInfoMartial = curChrInfo.MartialSkillMap[skillID];
				container["EquipSkillNameText"].Text.text = martialInfo.GetColorName();
				container["EquipSkillLevelText"].Text.text = chrInfoMartial.Lvl.ToString();
			}
			else
			{
				container["EquipSkillNameText"].Text.text = string.Empty;
				container["EquipSkillLevelText"].Text.text = string.Empty;
			}
			if (skillType != (int)MartialSkillType.Parry)
			{
				if (curChrInfo.SecondEquipMartialSkillMap != null && curChrInfo.SecondEquipMartialSkillMap.TryGetValue(skillType, out skillID))
				{
					MartialSkillInfo martialInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(skillID);
					ChrInfoMartial chrInfoMartial = curChrInfo.MartialSkillMap[skillID];
					container["SecondEquipSkillNameText"].Text.text = martialInfo.GetColorName();
					container["SecondEquipSkillLevelText"].Text.text = chrInfoMartial.Lvl.ToString();
				}
				else
				{
					container["SecondEquipSkillNameText"].Text.text = string.Empty;
					container["SecondEquipSkillLevelText"].Text.text = string.Empty;
				}
			}
		}
	}

	/// <summary>
	/// Offers every martial skill the template lacks, allows any number to be picked, and adds each
	/// one through AddMartialSkill before redrawing the list. If the template already has every
	/// skill, no picker opens.
	/// </summary>
	public void OnAddMartialSkillBtn()
	{
		if (mChrInfo != null)
		{
			using (ListPool<string>.Block(out var skillIDList))
			{
				var allMartials = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetAllMartialSkillInfos();
				foreach (var martialInfo in allMartials)
				{
					if (!mChrInfo.MartialSkillMap.ContainsKey(martialInfo.Key))
					{
						skillIDList.Add(martialInfo.Key);
					}
				}
				if (skillIDList.Count == 0)
				{
					return;
				}
				Action<List<string>> callback = (list) =>
				{
					foreach (var id in list)
					{
						mChrInfo.AddMartialSkill(id);
					}
					UpdateMartialSkillList(false);
				};
				PanelSelectMartialSkill.SetArgs(skillIDList, callback, int.MaxValue, -1);
				SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMartialSkill);
			}
		}
	}

	/// <summary>
	/// Offers every knowledge skill not yet in KnowledgeMap. The list is taken from the pool and
	/// passed with RecycleList set, and this method does not return it to the pool itself.
	/// </summary>
	public void OnAddKnowledgeBtn()
	{
		if (mChrInfo != null)
		{
			var knowledgeIDList = ListPool<string>.Get();
			foreach (var knowledgeInfo in SingletonMonoBehaviour<KnowledgeModel>.Instance.GetAllKnowledgeSkillInfos())
			{
				// KnowledgeMap may be null, so every knowledge counts as not yet learned; new
				// knowledge starts at level 1.
				if(mChrInfo.KnowledgeMap == null || !mChrInfo.KnowledgeMap.ContainsKey(knowledgeInfo.Key))
				{
					knowledgeIDList.Add(knowledgeInfo.Key);
				}
			}
			Action<List<string>> callback = (knowledgeList) =>
			{
				if(mChrInfo.KnowledgeMap == null)
				{
					mChrInfo.KnowledgeMap = new Dictionary<string, ChrInfoKnowledge>();
				}
				foreach(var id in knowledgeList)
				{
					var knowledgeData = new ChrInfoKnowledge
					{
						ID = id,
						Lvl = 1,
					};
					mChrInfo.KnowledgeMap[id] = knowledgeData;
				}
				UpdateKnowledgeList();
			};
			SelectKnowledgeArgs args = new SelectKnowledgeArgs
			{
				KnowledgeIDList = knowledgeIDList,
				MaxCount = int.MaxValue,
				RecycleList = true,
				Callback = callback,
				ChrID = -1,
			};
			SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectKnowledge, args);
		}
	}

	/// <summary>
	/// Adds the default basic skill of each martial type from 0 to 7 through AddMartialSkill.
	/// </summary>
	void OnAddBasicMartialBtn()
	{
		if (mChrInfo != null)
		{
			for (int includeType = 0; includeType < 8; ++includeType)
			{
				MartialSkillData defaultBasicInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetDefaultBasicMartialSkill(includeType);
				mChrInfo.AddMartialSkill(defaultBasicInfo.ID);
			}
			UpdateMartialSkillList(false);
		}
	}

	/// <summary>
	/// Adds every skill in PrimarySkills through AddMartialSkill.
	/// </summary>
	void OnAddPrimaryMartialBtn()
	{
		if (mChrInfo != null)
		{
			foreach (var skillID in SingletonMonoBehaviour<MartialSkillModel>.Instance.mGameData.PrimarySkills)
			{
				mChrInfo.AddMartialSkill(skillID);
			}
			UpdateMartialSkillList(false);
		}
	}

	/// <summary>
	/// Stores a CloneObject of each martial entry so later edits to the template do not change the
	/// copy, and a new copy replaces the old one. A template without a martial map leaves the
	/// clipboard as it was.
	/// </summary>
	void OnCopySkillBtn()
	{
		if (mChrInfo != null && mChrInfo.MartialSkillMap != null)
		{
			if(MartialMapCopy == null)
			{
				MartialMapCopy = new Dictionary<string, ChrInfoMartial>();
			}
			else
			{
				MartialMapCopy.Clear();
			}
			foreach (KeyValuePair<string, ChrInfoMartial> info in mChrInfo.MartialSkillMap)
			{
				MartialMapCopy[info.Key] = info.Value.CloneObject();
			}
		}
	}

	/// <summary>
	/// Same as OnCopySkillBtn for knowledge entries.
	/// </summary>
	void OnCopyKnowledgeBtn()
	{
		if(mChrInfo != null && mChrInfo.KnowledgeMap != null)
		{
			if (KnowledgeMapCopy == null)
			{
				KnowledgeMapCopy = new Dictionary<string, ChrInfoKnowledge>();
			}
			else
			{
				KnowledgeMapCopy.Clear();
			}
			foreach (KeyValuePair<string, ChrInfoKnowledge> info in mChrInfo.KnowledgeMap)
			{
				KnowledgeMapCopy[info.Key] = info.Value.CloneObject();
			}
		}
	}

	/// <summary>
	/// Example: a template with A and B, pasted from a copy of B and C, ends with B at the copied
	/// levels, C added and A removed.
	/// </summary>
	void OnPasteSkillBtn()
	{
		if(mChrInfo != null && MartialMapCopy != null)
		{
			// Paste makes the martial set equal to the copy: existing entries get the copied
			// levels, missing ones are added, and the rest are removed afterwards.
			using (DictionaryPool<string, bool>.Block(out var removeMap))
			{
				foreach (KeyValuePair<string, ChrInfoMartial> pair in mChrInfo.MartialSkillMap)
				{
					removeMap[pair.Key] = true;
				}
				foreach (var martial in MartialMapCopy)
				{
					removeMap.Remove(martial.Key);
					if (!mChrInfo.MartialSkillMap.TryGetValue(martial.Key, out var info))
					{
						info = new ChrInfoMartial
						{
							ID = martial.Key,
						};
						mChrInfo.MartialSkillMap[martial.Key] = info;
					}
					// Both Lvl and MaxLvl are taken from the copy, for entries that already
					// existed as well as for new ones.
					info.Lvl = martial.Value.Lvl;
					info.MaxLvl = martial.Value.MaxLvl;
				}
				foreach (var martial in removeMap)
				{
					mChrInfo.MartialSkillMap.Remove(martial.Key);
				}
			}
			// Equipped slots are cleared after pasting because they may name skills the paste
			// removed.
			mChrInfo.EquipMartialSkillMap.Clear();
			mChrInfo.SecondEquipMartialSkillMap?.Clear();
			UpdateMartialSkillList(false);
			UpdateEquipedMartialSkillList();
			UpdateInitialPropertyList();
			UpdateRankText();
		}
	}

	/// <summary>
	/// Same sync as OnPasteSkillBtn for knowledge, creating the map when the template has none; no
	/// equip slots are touched.
	/// </summary>
	void OnPasteKnowledgeBtn()
	{
		if(mChrInfo != null && KnowledgeMapCopy != null)
		{
			using(DictionaryPool<string,bool>.Block(out var removeMap))
			{
				if (mChrInfo.KnowledgeMap != null)
				{
					foreach (KeyValuePair<string, ChrInfoKnowledge> pair in mChrInfo.KnowledgeMap)
					{
						removeMap[pair.Key] = true;
					}
				}
				else
				{
					mChrInfo.KnowledgeMap = new Dictionary<string, ChrInfoKnowledge>();
				}
				foreach (var knowledge in KnowledgeMapCopy)
				{
					removeMap.Remove(knowledge.Key);
					if (!mChrInfo.KnowledgeMap.TryGetValue(knowledge.Key, out var info))
					{
						info = new ChrInfoKnowledge
						{
							ID = knowledge.Key,
						};
						mChrInfo.KnowledgeMap[knowledge.Key] = info;
					}
					info.Lvl = knowledge.Value.Lvl;
					info.MaxLvl = knowledge.Value.MaxLvl;
				}
				foreach (var info in removeMap)
				{
					mChrInfo.KnowledgeMap.Remove(info.Key);
				}
			}
			UpdateKnowledgeList();
		}
	}

	/// <summary>
	/// Asks mChr for its martial rank and shows the rank name followed by the number in brackets,
	/// such as Name(3). mChr must already exist, so this runs after UpdateChrData.
	/// </summary>
	void UpdateRankText()
	{
		mChr.UpdateMartialRank();
		var rank = mChr.GetRank();
		var rankName = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillRankName(rank);
		RankText.SetText(Singleton<LocalizationManager>.Instance.
			Format("{0}({1})", rankName, rank.ToString()));
	}

	void OnSetAllMartialLevelBtn()
	{
		if(mChrInfo != null)
		{
			var inputField = mContainer["AllMartialLevelInputField"];
			var content = inputField.InputField.text;
			int.TryParse(content, out var inputData);
			// Bulk levels are clamped to 1..500; empty or invalid input gives 0 and so becomes 1.
			// The field is cleared either way.
			inputData = Mathf.Clamp(inputData, 1, 500);
			foreach(var chrInfoMartial in mChrInfo.MartialSkillMap.Values)
			{
				chrInfoMartial.Lvl = inputData;
			}
			UpdateMartialSkillList(false);
			UpdateEquipedMartialSkillList();
			UpdateInitialPropertyList();
			UpdateRankText();
		}
		mContainer["AllMartialLevelInputField"].InputField.text = string.Empty;
	}

	/// <summary>
	/// Same 1 to 500 clamp as the level button, applied to MaxLvl; only the martial list is
	/// redrawn.
	/// </summary>
	void OnSetAllMaxMartialLevelBtn()
	{
		if (mChrInfo != null)
		{
			var inputField = mContainer["AllMartialMaxLevelInputField"];
			var content = inputField.InputField.text;
			int.TryParse(content, out var inputData);
			inputData = Mathf.Clamp(inputData, 1, 500);
			foreach (var chrInfoMartial in mChrInfo.MartialSkillMap.Values)
			{
				chrInfoMartial.MaxLvl = inputData;
			}
			UpdateMartialSkillList(false);
		}
		mContainer["AllMartialMaxLevelInputField"].InputField.text = string.Empty;
	}

	/// <summary>
	/// Same 1 to 500 clamp for knowledge. A template without knowledge is left alone, but the field
	/// is still cleared.
	/// </summary>
	void OnSetAllKnowledgeLevelBtn()
	{
		if (mChrInfo != null && mChrInfo.KnowledgeMap != null)
		{
			var inputField = mContainer["AllKnowledgeLevelInputField"];
			var content = inputField.InputField.text;
			int.TryParse(content, out var inputData);
			inputData = Mathf.Clamp(inputData, 1, 500);
			foreach (var pair in mChrInfo.KnowledgeMap)
			{
				pair.Value.Lvl = inputData;
			}
			UpdateKnowledgeList();
		}
		mContainer["AllKnowledgeLevelInputField"].InputField.text = string.Empty;
	}

	//Gender dropdown callback
	public void OnGenderDropdownValueChanged(int gender)
	{
		if (mChrInfo != null && mChrInfo.gender != gender)
		{
			mChrInfo.gender = gender;
			// Same gender rule as UpdateImageSetting: for genders 2 and 4 the image is cleared,
			// since they have no part-based or random image.
			if (gender == 2 || gender == 4)
			{
				mChrInfo.RandomImage = false;
				mChrInfo.ImageSet = null;
			}
			else if(mChrInfo.ImageSet != null)
			{
				// A custom picture is kept and only relabelled; a part-based set is regenerated
				// because its parts belong to the old gender.
				if (mChrInfo.ImageSet.CustomSP != null)
				{
					mChrInfo.ImageSet.Gender = gender;
				}
				else
				{
					mChrInfo.ImageSet = CharacterImageSet.GetRandom(gender);
				}
			}
			UpdateImageSetting();
		}
	}

	/// <summary>
	/// Saves only the shown template through CharacterModel.
	/// </summary>
	public void OnSaveBtn()
	{
		if (mChrInfo != null)
		{
			SingletonMonoBehaviour<CharacterModel>.Instance.SaveChrInfo(mChrInfo);
		}
	}

	/// <summary>
	/// Saves every template for mModID, whether or not one is shown.
	/// </summary>
	void OnSaveAllBtn()
	{
		SingletonMonoBehaviour<CharacterModel>.Instance.SaveAllChrInfo(mModID);
	}

	void OnDeleteChrBtn()
	{
		// Only templates of the current mod can be deleted; SetChrInfoID with a null target
		// removes it before the tree node goes.
		if(mChrInfo != null && mChrInfo.ModID == ModManager.CurModID)
		{
			Action<bool> callback = (confirm) => {
				if (confirm)
				{
					SingletonMonoBehaviour<CharacterModel>.Instance.SetChrInfoID(mChrInfo.ID, null);
					var catalogNode = CatalogTree.SelectedNode.Parent;
					catalogNode.Nodes.Remove(CatalogTree.SelectedNode);
				}
			};
			string s = Singleton<LocalizationManager>.Instance.Format("删除后将无法恢复，是否确实要删除{0}？", mChrInfo.ID);
			SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
			{
				Content = s,
				Callback = callback,
				Buttons = PromptButton.Yes|PromptButton.No,
			});
		}
	}

	/// <summary>
	/// Makes a new template and its map entity, places the template in a catalog and saves both.
	/// With no mod, the next global ID is used at once; with a mod, the ID is typed into an input
	/// panel.
	/// </summary>
	void OnNewChrInfoBtn()
	{
		TreeNode<ITreeViewCustomItem> selectedNode = CatalogTree.SelectedNode;
		if (selectedNode == null)
		{
			// Without a selection, the new template goes in the default catalog. A selected
			// template node has a parent catalog; a selected catalog node is used as it is.
			foreach (var cur in CatalogTree.Nodes)
			{
				if ((cur.Item as TreeViewCustomCatalog).IsDefault)
				{
					selectedNode = cur;
					break;
				}
			}
		}
		Action<string> callback = delegate (string newID) {
			if (string.IsNullOrEmpty(newID))
			{
				return;
			}
			// CheckInfoID may adjust the typed ID for mModID, and the existence check runs on the
			// adjusted ID.
			newID = Util.CheckInfoID(newID, mModID);
			if (!SingletonMonoBehaviour<CharacterModel>.Instance.mChrInfoMap.ContainsKey(newID))
			{
				CharacterInfo chrInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GenerateCharacterInfo(newID, mModID);
				MapEntityInfo chrEntityInfo = SingletonMonoBehaviour<MapEntityModel>.Instance.GenerateEntityInfo(chrInfo.ID, MapEntityType.Character, mModID);
				// A template node's parent is its catalog; a top-level catalog node has no parent
				// and is used as it is.
				TreeNode<ITreeViewCustomItem> catalogNode = selectedNode.Parent ?? selectedNode;
				// A mod template placed under a base catalog is moved to the same-named mod
				// catalog, which FindCatalogNode is asked for with the mod flag.
				if (chrInfo.ModID > 0 && !catalogNode.Item.IsModCatalog())
				{
					catalogNode = CatalogTree.FindCatalogNode(catalogNode.Item.GetName(), true);
				}
				chrInfo.Catalog = catalogNode.Item.GetName();
				CatalogTree.CreateNode(TreeViewCustomItemType.Character, chrInfo.ModID, chrInfo.ID, chrInfo.GetName(), catalogNode);
				// The template and its map entity are both saved right after creation, before any
				// edit.
				SingletonMonoBehaviour<CharacterModel>.Instance.SaveChrInfo(chrInfo.ID);
				SingletonMonoBehaviour<MapEntityModel>.Instance.SaveEntityInfo(chrEntityInfo.ID);
			}
			else
			{
				SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
				{
					Content = "已存在相同ID的角色",
					YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
					Buttons = PromptButton.Yes,
				});
			}
		};
		// Without a mod, IDs come from the global counter; with a mod the designer types an ID,
		// which CheckInfoID adjusts for the mod.
		if(ModManager.CurModID == 0)
		{
			var id = SingletonMonoBehaviour<GlobalManager>.Instance.GetNextID("Character").ToString();
			callback.Invoke(id);
		}
		else
		{
			SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", string.Empty, TMP_InputField.LineType.MultiLineSubmit, callback));
		}
	}

	/// <summary>
	/// Copies the shown template under a new ID and clones its map entity under that ID. The copy
	/// goes into the shown template's catalog or, for a mod, the mod catalog of the same name. The
	/// ID comes from the global counter or, in a mod, from an input prefilled with the current ID.
	/// </summary>
	public void OnDuplicateChrInfoBtn()
	{
		if (mChrInfo != null)
		{
			Action<string> callback = delegate (string newID) {
				if (string.IsNullOrEmpty(newID))
				{
					return;
				}
				newID = Util.CheckInfoID(newID, mModID);
				// DuplicateChrInfo returns null when the ID is taken, which is reported as a
				// duplicate.
				CharacterInfo chrInfo = SingletonMonoBehaviour<CharacterModel>.Instance.DuplicateChrInfo(mChrInfo, newID);
				if (chrInfo != null)
				{
					// The copy belongs to the mod being edited, whichever mod the source came
					// from.
					chrInfo.ModID = mModID;
					// The source's entity is looked up by the old ID and cloned under the new one.
					var entityInfo = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(mChrInfo.ID);
					MapEntityInfo newEntityInfo = SingletonMonoBehaviour<MapEntityModel>.Instance.CloneEntityInfo(entityInfo, chrInfo.ID, mModID);
					var curCatalogNode = this.CatalogTree.SelectedNode;
					// Assumes the selection is a template node, so its parent is the catalog to
					// put the copy in.
					TreeNode<ITreeViewCustomItem> catalogNode = curCatalogNode.Parent;
					if (chrInfo.ModID > 0 && !catalogNode.Item.IsModCatalog())
					{
						catalogNode = CatalogTree.FindCatalogNode(catalogNode.Item.GetName(), true);
					}
					chrInfo.Catalog = catalogNode.Item.GetName();
					CatalogTree.CreateNode(TreeViewCustomItemType.Character, chrInfo.ModID, chrInfo.ID, chrInfo.GetName(), catalogNode);
					SingletonMonoBehaviour<CharacterModel>.Instance.SaveChrInfo(chrInfo.ID);
					SingletonMonoBehaviour<MapEntityModel>.Instance.SaveEntityInfo(newEntityInfo.ID);
				}
				else
				{
					SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
					{
						Content = "已存在相同ID的角色",
						YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
						Buttons = PromptButton.Yes,
					});
				}
			};
			if (ModManager.CurModID == 0)
			{
				var id = SingletonMonoBehaviour<GlobalManager>.Instance.GetNextID("Character").ToString();
				callback.Invoke(id);
			}
			else
			{
				SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", mChrInfo.ID.ToString(), TMP_InputField.LineType.MultiLineSubmit, callback));
			}
		}
	}

	/// <summary>
	/// Changes the shown template's ID, for templates of the current mod only. When CharacterModel
	/// accepts the change, the node's StringID follows and its siblings are re-sorted.
	/// </summary>
	void OnIDBtnClick()
	{
		if (mChrInfo == null || mChrInfo.ModID != ModManager.CurModID)
		{
			return;
		}
		Action<string> callback = delegate (string targetID) {
			if (string.IsNullOrEmpty(targetID))
			{
				return;
			}
			targetID = Util.CheckInfoID(targetID, mModID);
			string originID = mChrInfo.ID;
			// originID is read before the call, and mIDText is read from mChrInfo again after a
			// successful rename.
			if (SingletonMonoBehaviour<CharacterModel>.Instance.SetChrInfoID(originID, targetID))
			{
				mIDText.text = mChrInfo.ID.ToString();
				var nodeItem = CatalogTree.SelectedNode.Item as TreeViewCustomItem;
				nodeItem.StringID = targetID;
				var catalogNode = CatalogTree.SelectedNode.Parent;
				catalogNode.Nodes.Sort(CatalogTree.GetComparison());
			}
		};
		SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", mChrInfo.ID.ToString(), TMP_InputField.LineType.MultiLineSubmit, callback));
	}

	/// <summary>
	/// Writes Title into the template's language data and shows the result; an empty title is
	/// accepted.
	/// </summary>
	void OnEditTitleBtn()
	{
		if(mChrInfo != null)
		{
			Action<string> callback = (value) => {
				mChrInfo.GetLanguageData().SetText("Title", value);
				mTitleText.text = mChrInfo.GetTitle();
			};
			SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mChrInfo.GetTitle(), callback, TMP_InputField.LineType.MultiLineSubmit));
		}
	}

	/// <summary>
	/// Same as the title editor, for NickName.
	/// </summary>
	void OnEditNickNameBtn()
	{
		if (mChrInfo != null)
		{
			Action<string> callback = (value) => {
				mChrInfo.GetLanguageData().SetText("NickName", value);
				mNickNameText.text = mChrInfo.GetNickName();
			};
			SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mChrInfo.GetNickName(), callback, TMP_InputField.LineType.MultiLineSubmit));
		}
	}

	void OnEditNameBtn()
	{
		if (mChrInfo != null)
		{
			Action<string> callback = (value) => {
				// An empty name is ignored so the tree node always keeps a label; title, nickname
				// and description may be empty.
				if(value.Length == 0)
				{
					return;
				}
				mChrInfo.GetLanguageData().SetText("Name", value);
				mNameText.text = mChrInfo.GetName();
				var catalogNode = CatalogTree.SelectedNode.Item as TreeViewCustomItem;
				catalogNode.Name = value;
			};
			SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mChrInfo.GetName(), callback, TMP_InputField.LineType.MultiLineSubmit));
		}
	}

	/// <summary>
	/// Same as the title editor, for Desc.
	/// </summary>
	void OnEditDescBtn()
	{
		if (mChrInfo != null)
		{
			Action<string> callback = (value) => {
				mChrInfo.GetLanguageData().SetText("Desc", value);
				mDescText.text = mChrInfo.GetDesc();
			};
			SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mChrInfo.GetDesc(), callback, TMP_InputField.LineType.MultiLineSubmit));
		}
	}

	/// <summary>
	/// Per-frame key check: F2 renames a catalog only while the panel is open and no other panel
	/// covers it.
	/// </summary>
	void Update()
	{
		if (!isOpen)
		{
			return;
		}
		if (SingletonMonoBehaviour<UIManager>.Instance.IsCovered(this, out var topPanel))
		{
			return;
		}
		
		if(Input.GetKeyDown(KeyCode.F2))
		{
			TreeNode<ITreeViewCustomItem> selectedNode = CatalogTree.SelectedNode;
			// F2 renames a non-default catalog of the side being edited, mod or base; a name
			// already used by a catalog of the same side is rejected.
			if (selectedNode != null && selectedNode.Item is TreeViewCustomCatalog catalog && !catalog.IsDefault && catalog.IsMod == (mModID != 0))
			{
				Action<string> callback = (value) => {
					if (string.IsNullOrEmpty(value))
					{
						return;
					}
					bool exist = false;
					foreach (var node in CatalogTree.Nodes)
					{
						if (node.Item is TreeViewCustomCatalog c && c.IsMod == catalog.IsMod && c.Name == value)
						{
							exist = true;
							break;
						}
					}
					if(exist)
					{
						return;
					}
					// Each template in the catalog gets the new catalog name before the node is
					// renamed.
					foreach (var node in selectedNode.Nodes)
					{
						// Catalog membership is held in each template's Catalog field, so renaming
						// a catalog rewrites that field in every child template.
						CharacterInfo characterInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrInfoByID(((TreeViewCustomItem)node.Item).StringID);
						characterInfo.Catalog = value;
					}
					catalog.Name = value;
					// Top-level catalogs are re-sorted with the tree's comparison after the
					// rename.
					CatalogTree.Nodes.Sort(CatalogTree.GetComparison());
				};
				SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("修改分类名", catalog.Name, TMP_InputField.LineType.MultiLineSubmit, callback));
			}
		}
	}
	/// <summary>
	/// Refills both equip maps from scratch from the template's non-basic skills, then redraws the
	/// slots and the property list. A skill with several types lands in each type's list, so one
	/// skill can fill slots of several types. Example: for type 1, grade 5 skill A and grade 3
	/// skill B give A as main and B as second, while a type with one skill gets no second.
	/// </summary>
	void OnAutoEquipMartialBtn()
	{
		var mainSkillMap = mChrInfo.EquipMartialSkillMap;
		mainSkillMap.Clear();
		if(mChrInfo.SecondEquipMartialSkillMap == null)
		{
			mChrInfo.SecondEquipMartialSkillMap = new Dictionary<int, string>();
		}
		else
		{
			mChrInfo.SecondEquipMartialSkillMap.Clear();
		}
		var secondSkillMap = mChrInfo.SecondEquipMartialSkillMap;
		var typeToMartialMap = DictionaryPool<int, List<string>>.Get();
		var missedSkillList = ListPool<ChrInfoMartial>.Get();
		foreach(var pair in mChrInfo.MartialSkillMap)
		{
			if (!SingletonMonoBehaviour<MartialSkillModel>.Instance.IsBasicSkill(pair.Key))
			{
				missedSkillList.Add(pair.Value);
			}
		}
		// Non-basic skills are sorted by grade, highest first, so each type takes its best skill
		// as main and the second best as second.
		missedSkillList.Sort((ChrInfoMartial item1, ChrInfoMartial item2) => {
			var skill1 = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(item1.ID);
			var skill2 = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(item2.ID);
            // Negating CompareTo reverses the order into descending grade.
            return -skill1.Grade.CompareTo(skill2.Grade);
		});
		foreach (var chrInfo in missedSkillList)
		{
			var skill = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(chrInfo.ID);
			foreach(var typeID in skill.TypeList)
			{
				if(!typeToMartialMap.TryGetValue(typeID, out var skillList))
				{
					skillList = ListPool<string>.Get();
					typeToMartialMap[typeID] = skillList;
				}
				skillList.Add(skill.ID);
			}
		}
		foreach(var pair in typeToMartialMap)
		{
			// Index 0 is the highest grade in that type's list, because the lists were filled in
			// sorted order.
			mainSkillMap[pair.Key] = pair.Value[0];
			if (pair.Value.Count > 1)
			{
				secondSkillMap[pair.Key] = pair.Value[1];
			}
		}
		// The pooled lists go back only after the maps have copied IDs out of them.
		ListPool<ChrInfoMartial>.Recycle(missedSkillList);
		foreach (var pair in typeToMartialMap)
		{
			ListPool<string>.Recycle(pair.Value);
		}
		DictionaryPool<int, List<string>>.Recycle(typeToMartialMap);
		UpdateEquipedMartialSkillList();
		UpdateInitialPropertyList();
	}

	/// <summary>
	/// Opens the zhenfa picker; its callback stores the chosen ID and redraws the name.
	/// </summary>
	void OnEditZhenfaBtn()
	{
		Action<string> callback = (id) =>
		{
			mChrInfo.ZhenfaId = id;
			UpdateZhenfaName();
		};
		SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectZhenfa, callback);
	}

	void OnClearZhenfaBtn()
	{
		mChrInfo.ZhenfaId = null;
		// The name field is cleared directly, since GetZhenFa is not asked about a null ID here.
		m_ZhenfaBtn.SetText(string.Empty);
	}

	/// <summary>
	/// Looks up the zhenfa by the stored ID and shows its name, or null text when the lookup
	/// returns null.
	/// </summary>
	void UpdateZhenfaName()
	{
		var zhenfa = SingletonMonoBehaviour<BattleModel>.Instance.GetZhenFa(mChrInfo.ZhenfaId);
		m_ZhenfaBtn.SetText(zhenfa?.Name);
	}
}
