/*
 * Map travel panel that places a marker for each location whose IsShow is set and makes some of
 * them clickable. Outside travel, markers for maps connected to the current one travel there
 * directly. While MapModel.IsTraveling is set, clickable markers come from the stable cost map of
 * the player's location, or lead home, and open a paid ride prompt through OnStableBtn. Each
 * marker's tooltip from GetTooltipText lists the ride destinations from that place. A confirmed
 * ride takes money, adds a record, moves the player by cart and closes the panel.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Custom;

public class PanelLocation : PanelBase
{
    private ItemList mLocationList;

    public override void Init(params object[] args)
    {
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtnClick);
        mLocationList = mContainer["LocationRoot"].ItemList;
        mLocationList.Init(null);
    }

    public override void UnInit()
    {

    }

    public override void Show(params object[] args)
    {
        // Stops scroll inertia and returns the content to anchored position zero, so each opening
        // starts from the same scroll spot.
        mContainer["root/bg/Scroll View"].ScrollRect.StopMovement();
        mContainer["root/bg/Scroll View/Viewport/Content"].rectTransform.anchoredPosition = Vector2.zero;
        ShowLocation();
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {

    }

    public void OnCloseBtnClick()
    {
        UIManager.Instance.Close(this);
    }

    public void ShowLocation()
    {
        mLocationList.Clear();

        if (!MapModel.IsTraveling)
        {
            var dic = MapModel.Instance.GetAllMapInfos();            
            foreach (var item in dic)
            {
                MapInfo location = item.Value;
                if (!location.IsShow) continue;
                
                Transform obj = mLocationList.InstantiateItem();
                obj.localPosition = new Vector3(location.Posx, location.Posy);
                TransformContainer container = mContainer[obj];
                container["star"].Active = location.MapType == MapInfoType.City;
                // Only maps connected to the current one get the active icon and a handler that
                // travels there and closes the panel; the rest are greyed out and cannot be
                // clicked.
                if (MapModel.Instance.IsMapConnected(location.ID))
                {
                    container.Image.sprite = Util.GetSprite("icon_location_0.png");
                    container.Button.interactable = true;
                    container.SetButtonOnClick(() =>
                    {
                        MapModel.Instance.TravelTo(location.ID);
                        UIManager.Instance.Close(this);
                    });
                }
                else
                {
                    container.Button.interactable = false;
                    container.Image.sprite = Util.GetSprite("icon_location_1.png");
                }
                // Only the first character of the localized name is shown on the marker; the full
                // name is in the tooltip.
                container["LocationName"].TextMeshProUGUI.text = location.GetName().Substring(0, 1);
                container.ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, GetTooltipText(location));
            }
        }
        else
        {
            // isTraveler is true when the player's own location counts as connected; it makes
            // every listed ride free and unlocks the home marker.
            var isTraveler = MapModel.Instance.IsMapConnected(MapModel.Instance.mUserData.LocationID);
            // Ride options come from the stable at the player's location; with no stable, every
            // marker is disabled except possibly home.
            StableInfo stableInfo = MapModel.Instance.GetStableInfo(MapModel.Instance.mUserData.LocationID);
            var dic = MapModel.Instance.GetAllMapInfos();
            foreach (var item in dic)
            {
                MapInfo location = item.Value;
                if (!location.IsShow) continue;

                Transform obj = mLocationList.InstantiateItem();
                obj.localPosition = new Vector3(location.Posx, location.Posy);
                TransformContainer container = mContainer[obj];
                container["star"].Active = location.MapType == MapInfoType.City;
                // A destination found in CostMap is clickable at its listed price, for example 50,
                // or at 0 when isTraveler is true; the handler captures that adjusted value.
                if (stableInfo != null && stableInfo.CostMap.TryGetValue(location.ID, out int cost))
                {
                    if (isTraveler)
                    {
                        cost = 0;
                    }
                    container.Image.sprite = Util.GetSprite("icon_location_0.png");
                    container.Button.interactable = true;
                    container.SetButtonOnClick(() =>
                    {
                        OnStableBtn(location.ID, cost);
                    });
                }
                else if(location.ID == "home" && isTraveler)
                {
                    // Home is reachable for free when isTraveler is true, even if the stable does
                    // not list it.
                    container.Image.sprite = Util.GetSprite("icon_location_0.png");
                    container.Button.interactable = true;
                    container.SetButtonOnClick(() =>
                    {
                        OnStableBtn(location.ID, 0);
                    });
                }
                else
                {
                    container.Button.interactable = false;
                    container.Image.sprite = Util.GetSprite("icon_location_1.png");
                }
                container["LocationName"].TextMeshProUGUI.text = location.GetName().Substring(0, 1);
                container.ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, GetTooltipText(location));
            }
        }
    }

    private string GetTooltipText(MapInfo location)
    {
        // The builder comes from a shared pool and is returned right after ToString, so it must
        // not be used after that.
        var sb = Util.GetStringBuilder();
        sb.AppendLine(Singleton<LocalizationManager>.Instance.Format("<color=#C8A064>{0}</color>", location.GetName()));

        sb.AppendLine();
        StableInfo stableInfo = MapModel.Instance.GetStableInfo(location.ID);
        // Ride destinations appear under a localized header only when the location has a stable
        // with at least one entry; otherwise the tooltip is just the name and a blank line.
        if (stableInfo?.CostMap != null && stableInfo.CostMap.Count > 0)
        {
            sb.AppendLine(Singleton<LocalizationManager>.Instance.GetText("1576"));
            foreach (var item in stableInfo.CostMap)
            {
                MapInfo mapInfo = MapModel.Instance.GetMapInfo(item.Key);
                sb.AppendLine(mapInfo.GetName());
            }
        }
        
        var str = sb.ToString();
        Util.RecycleStringBuiler(sb);
        return str;
    }

    private void OnStableBtn(string targetMapID, int cost)
    {
        // Stable info is looked up for the target map; its Location and Region decide where
        // TransferByCart sends the player.
        MapInfo locationData = MapModel.Instance.GetMapInfo(targetMapID);
        StableInfo stableInfo = MapModel.Instance.GetStableInfo(targetMapID);

        Action<bool> callback = (bool confirm) =>
        {
            if (confirm)
            {
                // Money is checked when the prompt is confirmed, not when it opens; with 40 money
                // and a cost of 50, a second prompt reports the shortfall and nothing is charged.
                if (ItemModel.Instance.GetMoney() >= cost)
                {
                    // Money is taken before the record and the transfer, and the panel closes only
                    // after the transfer.
                    ItemModel.Instance.AddMoney(-cost, MsgShowType.All);

                    var sb = Util.GetStringBuilder();
                    sb.Append(Singleton<LocalizationManager>.Instance.GetText(ConstText.PayForRide));
                    // The ENTITY placeholder in the payment text is filled with the name of the
                    // entity being interacted with.
                    sb.ReplaceParam("ENTITY", MapModel.Instance.InteractingEntity.GetName());
                    RecordModel.Instance.AddRecord(CustomColor.Normal, sb.ToString());
                    Util.RecycleStringBuiler(sb);

                    MapModel.Instance.TransferByCart(stableInfo.Location, stableInfo.Region);
                    UIManager.Instance.Close(this);
                }
                else
                {
                    UIManager.Instance.OpenUnique(PanelEnum.Prompt,
                        new PromptData()
                        {
                            Content = Singleton<LocalizationManager>.Instance.GetText(ConstText.NotEnoughMoney),
                            Buttons = PromptButton.Yes,
                            YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm)
                        }
                    );
                }
            }
        };
        
        // The first prompt shows the cost text and the destination name with Yes and Cancel; a
        // false result leaves money and location untouched.
        UIManager.Instance.OpenUnique(PanelEnum.Prompt,
                new PromptData()
                {
                    Content = Singleton<LocalizationManager>.Instance.Format(Singleton<LocalizationManager>.Instance.GetText(ConstText.TravelText), ItemModel.Instance.GetMoneyText(cost), locationData.GetName()),
                    Callback = callback,
                    Buttons = PromptButton.Yes | PromptButton.Cancel
                }
           );

    }
}
