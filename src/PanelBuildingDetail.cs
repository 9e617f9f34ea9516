/*
 * Fills a detail view for one building type: localized name and description, built count against
 * the maximum, money cost, required materials, a missing technology and prerequisite buildings.
 * Show only stores the ID and calls ShowInfo, which clears both lists and rebuilds everything from
 * the models, marking in red what the player lacks. The tech and building rows are shown or hidden
 * depending on whether the type has such requirements.
 */
using Custom;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelBuildingDetail : PanelBase
{
    public ItemList MaterialList;
    public ItemList BuildingList;
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI DescText;
    public TextMeshProUGUI MoneyText;
    public TextMeshProUGUI TechText;
    public TextMeshProUGUI MaxCountText;
    /// <summary>
    /// Set from args[0] in Show, which must be a boxed int.
    /// </summary>
    private int BuildingID;

    public override void Init( params object[] args )
    {
        MaterialList.Init();
        BuildingList.Init();
    }

    public override void UnInit()
    {
    }

    public override void Show( params object[] args )
    {
        BuildingID = (int)args[0];
        ShowInfo();
    }

    public override void Refresh( params object[] args )
    {
    }

    public override void Hide()
    {
    }


    private void ShowInfo()
    {
        MaterialList.Clear();
        BuildingList.Clear();


        var info = BuildingModel.Instance.GetBuildingInfoByID( BuildingID );
        int maxCount = info.GetMaxCount();
        // Counted with CityBuildStatus.Count here, while prerequisites below count only
        // CityBuildStatus.Finished.
        int currCount = BuildingModel.Instance.GetBuildingCount( BuildingID, CityBuildStatus.Count );

        // For example, 2 existing and a maximum of 5 gives 2/5.
        MaxCountText.SetText( "{0}/{1}", currCount, maxCount );

        NameText.text = LocalizationManager.Instance.GetText( info.NameID );
        DescText.text = LocalizationManager.Instance.GetText( info.DescID );

        string costText = ItemModel.Instance.GetMoneyText( info.Cost );
        // The cost turns red only when it exceeds the money: a cost of 100 with 100 money stays
        // uncoloured.
        if( info.Cost > ItemModel.Instance.GetMoney() )
        {
            costText = Util.SetTextColor( "#ff0000", costText );
        }
        MoneyText.text = costText;


        foreach( var pair in info.MaterialMap )
        {
            ItemInfo itemInfo;
            // Materials without item info are skipped and get no row.
            if( ItemModel.Instance.TryGetItemInfo( pair.Key, out itemInfo ) == true )
            {
                Transform itemUI = MaterialList.InstantiateItem( -1, false );

                var container = mContainer[itemUI];
                int count = ItemModel.Instance.Inventory[InventoryType.Vault].GetItemAmount(pair.Key, true);

                if( count > 999 )
                {
                    container.TextMeshProUGUI.SetText( LocalizationManager.Instance.Format( "{0} */{1}", itemInfo.GetText("Name"), pair.Value.ToString() ) );
                }
                else
                {
                    if( count < pair.Value )//材料不足
                    {
                        container.TextMeshProUGUI.SetText( LocalizationManager.Instance.Format( "{0} <color=#ff0000>{1}</color>/{2}", itemInfo.GetText("Name"), count.ToString(), pair.Value.ToString() ) );
                    }
                    else
                    {
                        container.TextMeshProUGUI.SetText( LocalizationManager.Instance.Format( "{0} {1}/{2}", itemInfo.GetText("Name"), count.ToString(), pair.Value.ToString() ) );

                    }
                }

                container.Active = true;
            }
        }//遍历材料end


        bool showTech = false;
        if( info.RelyTechs != null && info.RelyTechs.Count > 0 )
        {
            // Only the first required technology is checked. A null research entry counts as not
            // researched, so the row is shown.
            var data = TechnologyModel.Instance.GetResearchDataById( info.RelyTechs[0] );

            if( data == null || data.status != ResearchStatus.Completed )
            {
                showTech = true;
                var techInfo = TechnologyModel.Instance.GetResearchInfoById( info.RelyTechs[0] );
                string text = techInfo.GetName();
                TechText.text = LocalizationManager.Instance.FormatTextID("1994", text);
            }
        }

        // Hidden when there is no tech requirement or the first one is completed.
        mContainer["TechRoot"].Active = showTech;

        //---BuildingList
        if( info.RelyBuildings != null && info.RelyBuildings.Length > 0 )
        {
            foreach( int buildingID in info.RelyBuildings )
            {
                var container = mContainer[BuildingList.InstantiateItem()];
                var buildingInfo = BuildingModel.Instance.GetBuildingInfoByID( buildingID );
                var num = BuildingModel.Instance.GetBuildingCount( buildingID, CityBuildStatus.Finished );

                // A fixed fallback name is used when the info lookup returns null.
                string name = buildingInfo != null ? buildingInfo.GetName() : "未知建筑";

                // Built prerequisites show the plain name; missing ones are wrapped in text entry
                // 1995.
                if( num > 0 )
                {
                    container.TextMeshProUGUI.text =name;
                }
                else
                {
                    container.TextMeshProUGUI.text = LocalizationManager.Instance.FormatTextID("1995", name);
                }
            }

            mContainer["BuildingRoot"].Active = true;
        }
        else
        {
            mContainer["BuildingRoot"].Active = false;

        }

    }
}
