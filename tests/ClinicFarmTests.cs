using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

[Collection("Game")]
public class ClinicFarmTests
{
    public ClinicFarmTests(BootedGame game) { }


    [Fact]
    public void AClinicDoctorTreatsAnInjuredDisciple()
    {
        BuildingTests.School();
        int held = ItemModel.Instance.Inventory[InventoryType.Vault].GetItemAmount("salve"); // the one the dispensary made, or none
        if (held < 2)
            ShopTests.Buy(("salve", 2 - held)); // the vault's two salves: one for the doctor, one for the ticked pill
        var clinic = CraftTests.Room(BuildingType.Clinic, "20");
        int salves = ItemModel.Instance.Inventory[InventoryType.Vault].GetItemAmount("salve");
        Engine.ClearLog();
        // the clinic's 用药 tab lists the cut with its pill, the salve, ticked for the treated to take from the vault (the tab was empty)
        var pill = Pill(clinic);
        Assert.Equal("刀伤", pill.parent.parent.Find("Name").GetComponent<TMPro.TextMeshProUGUI>().text);
        Assert.True(Engine.Click(pill.gameObject));
        Assert.True(pill.GetComponent<UnityEngine.UI.Toggle>().isOn);
        UIManager.Instance.Close(BootedGame.Panel<PanelClinic>());
        // hurt in a spar with the leader: the schedule sends the disciple to the clinic and an idle disciple to treat it
        var patient = JoinsTests.Compete();
        Assert.NotEqual(2, patient.GetInjuryData("cut").Status); // untreated, or being treated where an earlier spar cut it
        // the doctor who takes the cut has it for his work in the character list
        ClinicDoctorData doctor = null;
        Assert.True(BuildingTests.RunTime(() => (doctor = ClinicModel.Instance.mUserData.DoctorDataMap.Values.FirstOrDefault(d => d.PatientID == patient.ID && d.InjuryID == "cut")) != null, 3000));
        Assert.Equal(salves - 1, ItemModel.Instance.Inventory[InventoryType.Vault].GetItemAmount("salve")); // he took a salve, and he keeps on to treat the cut
        Assert.Equal("医治" + patient.GetName(), BootedGame.Panel<PanelCharacterList>().GetComponentsInChildren<UIChrItem>().First(r => r.ChrID == doctor.ChrID)
            .GetComponentsInChildren<TMPro.TextMeshProUGUI>().First(t => t.name == "DispatchText").text);
        Assert.True(BuildingTests.RunTime(() => patient.GetInjuryData("cut")?.Status == 2, 3000));
        Assert.Equal(salves - 1, ItemModel.Instance.Inventory[InventoryType.Vault].GetItemAmount("salve")); // the ticked pill's effect given, the vault's salves left (was one fewer again)
        // hovered in the patient's detail, the cut tells it is treated
        var detail = SchoolLifeTests.Detail(patient.ID, 0);
        var cut = detail.GetComponentsInChildren<ToolTip>().First(t => t.transform.parent.name == "InjuryItemList"
            && t.transform.Find("name").GetComponent<TMPro.TextMeshProUGUI>().text == InjuryModel.Instance.GetInjuryInfoByID("cut").GetShortName());
        cut.OnPointerEnter(new PointerEventData(EventSystem.current));
        Engine.RunFrames(2);
        Assert.Equal("已医治", BootedGame.Panel<PanelInjuryDetail>().StatusText.text);
        Assert.Equal("刀剑所伤，皮开肉绽，失血伤身。", BootedGame.Panel<PanelInjuryDetail>().DescText.text); // its description (was blank)
        // and what the wound takes from him: a share of his 气血 (the list was empty; the wound took nothing)
        var effects = BootedGame.Panel<PanelInjuryDetail>().InfoList;
        var row = Assert.Single(Enumerable.Range(0, effects.Count).Select(effects.GetItem));
        Assert.Equal("气血：", row.Find("Name").GetComponent<TMPro.TextMeshProUGUI>().text);
        var hp = (ComplexCharacterStat)patient.GetStat(CharacterPropertyType.HP);
        Assert.True(hp.GetInjuryFactor() < 0);
        Assert.Equal(hp.GetInjuryFactor() + "%", row.Find("Value").GetComponent<TMPro.TextMeshProUGUI>().text);
        cut.OnPointerExit(new PointerEventData(EventSystem.current));
        UIManager.Instance.Close(detail);
        Assert.Equal(clinic.ID, ClinicModel.Instance.GetPatientData(patient.ID).BuildingID);
        Assert.True(patient.GetInjuryData("cut").TreatEffect > 0);
        Assert.True(ItemModel.Instance.Inventory[InventoryType.Vault].GetItemAmount("salve") < salves);
        // another disciple cut in a spar while the first heals is picked on the 病人 tab, and his wound's row shows its level
        Assert.True(BuildingTests.RunTime(() => patient.GetInjuryData("cut").GetLevel() < 2, 3000));
        var other = JoinsTests.Compete(patient.ID);
        Assert.True(BuildingTests.RunTime(() => ClinicModel.Instance.GetPatientData(other.ID)?.BuildingID == clinic.ID, 300));
        BuildingTests.OpenBuilding(clinic.ID);
        var screen = BootedGame.Panel<PanelClinic>();
        Assert.True(Engine.Click(screen.GetComponentsInChildren<UnityEngine.UI.Toggle>().First(t => t.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Any(x => x.text == "病人")).gameObject));
        bool Listed(Character c) => screen.mPatientItemList.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Any(t => t.name == "PatientNameText" && t.text == c.GetName());
        Assert.True(Engine.Click(screen.mPatientItemList.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Single(t => t.name == "PatientNameText" && t.text == other.GetName()).GetComponentInParent<UnityEngine.UI.Toggle>().gameObject));
        string[] Shown() => screen.mInjuryItemList.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Where(t => t.name == "NameText").Select(t => t.text).ToArray();
        string Level() => "刀伤（" + other.GetInjuryData("cut").GetLevelText() + "）";
        Assert.Equal(new[] { Level() }, Shown());
        // the treated wound heals as time passes, and the healed disciple leaves the clinic
        Assert.True(BuildingTests.RunTime(() => patient.GetInjuryData("cut") == null, 3000));
        Assert.Equal(0, ((ComplexCharacterStat)patient.GetStat(CharacterPropertyType.HP)).GetInjuryFactor()); // healed, his 气血 is whole again
        Assert.True(BuildingTests.RunTime(() => !Listed(patient), 300));
        Assert.Null(ClinicModel.Instance.GetPatientData(patient.ID));
        // the picked one's row still follows his wound as it heals a level (the pick went with the row that left: the row kept the old level)
        string left = Level();
        Assert.True(BuildingTests.RunTime(() => Level() != left, 3000));
        Engine.RunFrames(1);
        Assert.Equal(new[] { Level() }, Shown());
        // and healed, he leaves the clinic and his rows with him
        Assert.True(BuildingTests.RunTime(() => !Listed(other), 3000));
        Assert.Empty(Shown());
        UIManager.Instance.Close(screen);
        // the pill is still ticked on the tab, and is unticked there
        pill = Pill(clinic);
        Assert.True(pill.GetComponent<UnityEngine.UI.Toggle>().isOn);
        Assert.True(Engine.Click(pill.gameObject));
        UIManager.Instance.Close(BootedGame.Panel<PanelClinic>());
        Assert.Empty(BuildingTests.ErrorsFrom("Clinic", "Injur"));
    }

    /// <summary>The clinic's screen on its 用药 tab, and the row of the salve among the pills it lists.</summary>
    static Transform Pill(BuildingData clinic)
    {
        BuildingTests.OpenBuilding(clinic.ID);
        var screen = BootedGame.Panel<PanelClinic>();
        Assert.True(Engine.Click(screen.GetComponentsInChildren<UnityEngine.UI.Toggle>().First(t => t.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Any(x => x.text == "用药")).gameObject));
        Assert.False(screen.mPatientItemList.gameObject.activeInHierarchy); // the patients stand in the 病人 tab
        return screen.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Single(t => t.name == "Name" && t.text == "药膏" && t.transform.parent.parent.name == "MedicineList").transform.parent;
    }

    [Fact]
    public void AFarmerSowsAndHarvestsACrop()
    {
        ShopTests.Buy(("rice_seed", 1));
        var farm = CraftTests.Room(BuildingType.Farm, "21");
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault];
        int seeds = vault.GetItemAmount("rice_seed");
        int rice = vault.GetItemAmount("rice");
        Engine.ClearLog();
        // the farm screen's field button opens the crop list; picking a crop plants it
        BuildingTests.OpenBuilding(farm.ID);
        var panel = BootedGame.Panel<PanelFarm>();
        SmithyTests.Tab(panel, "介绍"); // the summary tab shows no field list; it stands in the 种植 tab
        Assert.False(panel.Container["FieldList"].transform.gameObject.activeInHierarchy);
        var sowing = SmithyTests.Tab(panel, "种植");
        Assert.True(Engine.Click(sowing.gameObject) && sowing.isOn); // clicking the picked tab again leaves it picked
        var fields = FarmModel.Instance.mUserData.Data.FieldDataList;
        var field = fields.First(f => f.Crop == null);
        Assert.True(Engine.Click(panel.Container["FieldList"].ItemList.GetItem(fields.IndexOf(field)).gameObject));
        var select = BootedGame.Panel<PanelSelectCrop>();
        Assert.NotNull(select);
        var crop = FarmModel.Instance.GetCropInfo(0, 1);
        Assert.True(Engine.Click(select.GetComponentsInChildren<TMPro.TextMeshProUGUI>().First(t => t.name == "Name" && t.text == crop.GetName()).transform.parent.gameObject));
        Assert.Null(BootedGame.Panel<PanelSelectCrop>());
        Assert.Equal((int)CropState.WaitSeeding, field.Crop.Status);
        // the schedule sends a farmer who sows it, it grows, and a farmer harvests it into the vault
        Assert.True(BuildingTests.RunTime(() => field.Crop.Status == (int)CropState.Growing, 3000));
        Assert.Equal(seeds - 1, vault.GetItemAmount("rice_seed"));
        Assert.True(BuildingTests.RunTime(() => field.Crop.Status == (int)CropState.Riped, 3000));
        Assert.True(BuildingTests.RunTime(() => vault.GetItemAmount("rice") >= rice + 5, 3000));
        Assert.NotEqual((int)CropState.Riped, field.Crop.Status); // back to sowing (a harvested seed may be sown at once)
        UIManager.Instance.Close(panel);
        Assert.Empty(BuildingTests.ErrorsFrom("Farm", "Crop"));
    }
}
