/*
 * Editor panel for one mod's map locations. It lists locations as toggle rows, fills an edit area
 * for the selected one, and lets the user add, copy, delete, rename, reposition and retype
 * locations and attach music. Selecting a row stores its index and ID in mCurrentLocationIndex and
 * mCurrentLocationID, which the edit handlers read to find the MapInfo to change. Most edits write
 * straight into the MapInfo held by MapModel and wait for a save button, while add and copy save
 * the new map at once. Deleting rebuilds the list, which selects the first row again.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;

using TMPro;

using Custom;


public class PanelLocationEditor : PanelBase
{
    private ItemList mLocationList;

    /// <summary>
    /// An empty ID with index -1 means nothing is selected, and several handlers return early on
    /// it.
    /// </summary>
    private string mCurrentLocationID = string.Empty;
    private int mCurrentLocationIndex = -1;

    public EditorPanel EditorPanel;
    public ItemList MusicList;
    public CustomToggleGroup ToggleGroup;

    /// <summary>
    /// The mod whose locations are listed and under which maps are created and saved; it is 0 when
    /// Show gets no arguments.
    /// </summary>
    private ulong mModID;

    public override void Init(params object[] args)
    {
        EditorPanel.Init(OnCancel);
        EditorPanel.CreateButton("添加地图", OnAddBtnClick);
        EditorPanel.CreateButton("复制地图", OnCopyBtn);
        EditorPanel.CreateButton("保存当前", OnSaveBtnClick);
        EditorPanel.CreateButton("全部保存", OnSaveAllBtnClick);
        EditorPanel.CreateButton("删除地图", OnRemoveBtnClick);

        mContainer["EditRoot"]["LocationName"]["EditBtn"].Button.onClick.AddListener(OnNameBtnClick);
        mContainer["EditRoot"]["Position"]["EditBtn"].Button.onClick.AddListener(OnPositionBtnClick);

        mLocationList = mContainer["LocationList"].ItemList;
        mLocationList.Init(null);

        MusicList.Init(null);

        mContainer["ShowToggle"].SetToggleOnValueChanged(OnShowToggle);
        mContainer["HiddenInModToggle"].SetToggleOnValueChanged(OnHiddenInModToggle);
        
        mContainer["NearestCity"].Active = true;
        mContainer["NearestCityEditBtn"].SetButtonOnClick(OnNearestCityEditBtnClick);
        mContainer["MapType"].Active = true;
        mContainer["MapTypeEditBtn"].SetButtonOnClick(OnMapTypeEditBtn);

        mContainer["AddMusicBtn"].SetButtonOnClick(OnAddMusicBtn);
    }

    public override void UnInit()
    {

    }

    public override void Show(params object[] args)
    {
        if (args.Length != 0)
        {
            // The first argument must be a boxed ulong; any other boxed type makes this cast
            // throw.
            mModID = (ulong)args[0];
        }
        else
        {
            mModID = 0;
        }

        ShowLocationList();
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {

    }

    public void ShowLocationInfo(int locationIndex, string locationID)
    {
        mCurrentLocationIndex = locationIndex;
        mCurrentLocationID = locationID;
        MapInfo locationData = MapModel.Instance.GetMapInfo(locationID);

        var locationInfo = mContainer["EditRoot"];
        locationInfo["LocationID"]["InputField"].InputField.text = locationData.ID;
        locationInfo["ShowToggle"].Toggle.isOn = locationData.IsShow;
        // The hidden-in-mod toggle under the edit area is hidden whenever a location is shown.
        locationInfo["HiddenInModToggle"].Active = false;
        locationInfo["LocationName"]["InputField"].InputField.text = locationData.GetName();
        locationInfo["Position"]["Posx"].InputField.text = locationData.Posx.ToString();
        locationInfo["Position"]["Posy"].InputField.text = locationData.Posy.ToString();

        // The nearest city is shown as its ID followed by its name, and is blank when it is unset
        // or its map is not found.
        if (!string.IsNullOrEmpty(locationData.NearestCity))
        {
            MapInfo mapInfo = MapModel.Instance.GetMapInfo(locationData.NearestCity);
            if (mapInfo != null)
            {
                mContainer["NearestCityInputField"].InputField.text = locationData.NearestCity + " " + mapInfo.GetName();
            }
            else
            {
                mContainer["NearestCityInputField"].InputField.text = string.Empty;
            }
        }
        else
        {
            mContainer["NearestCityInputField"].InputField.text = string.Empty;
        }

        mContainer["MapTypeText"].Text.text = locationData.MapType.ToChinese();

        // Music rows are rebuilt for the newly selected location.
        ShowMusciList();
    }
    public void ClearLocationInfo()
    {
        var locationInfo = mContainer["EditRoot"];
        locationInfo["LocationID"]["InputField"].InputField.text = string.Empty;
        locationInfo["LocationName"]["InputField"].InputField.text = string.Empty;
        locationInfo["Position"]["Posx"].InputField.text = string.Empty;
        locationInfo["Position"]["Posy"].InputField.text = string.Empty;

        mContainer["NearestCityInputField"].InputField.text = string.Empty;
        mContainer["MapTypeText"].Text.text = string.Empty;
    }

    public void ShowLocationList()
    {
        mLocationList.Clear();
        // The pooled list is given back when the using block ends, including on the early return
        // for a mod with no locations.
        using (ListPool<MapInfo>.Block(out List<MapInfo> list))
        {
            MapModel.Instance.GetSortedLocationList(list, mModID);

            // With no locations the selection is reset and the edit fields are cleared.
            if (list.Count == 0)
            {
                mCurrentLocationID = string.Empty;
                mCurrentLocationIndex = -1;
                ClearLocationInfo();
                return;
            }

            // Switch-off is allowed while rows are built so each row can start unchecked, then
            // disallowed again once the first row is checked.
            ToggleGroup.allowSwitchOff = true;
            foreach (MapInfo location in list)
            {
                var locationId = location.ID;
                Transform obj = mLocationList.InstantiateItem();
                TransformContainer container = mContainer[obj];
                container["LocationID"].Text.text = location.ID;
                container["LocationName"].Text.text = location.GetName();

                // The row index is captured when the row is made and equals its position in
                // mLocationList, so OnNameBtnClick can find the row again through GetItem.
                var index = mLocationList.Count - 1;
                container.SetCustomToggleOnValueChanged((bool isChecked) =>
                {
                    if (isChecked)
                    {
                        ShowLocationInfo(index, locationId);
                    }
                });
                // Sets the initial state without firing the callback.
                container.CustomToggle.SetIsOnWithoutNotify(false);
            }

            if (mLocationList.Count > 0)
            {
                // Checking the first row fires its callback, so the first location's info and
                // music are shown after every rebuild.
                mContainer[mLocationList.GetItem(0)].CustomToggle.isOn = true;
            }
            ToggleGroup.allowSwitchOff = false;
        }
    }

    private void ShowMusciList()
    {
        MusicList.Clear();

        if (!string.IsNullOrEmpty(mCurrentLocationID))
        {
            MapInfo locationData = MapModel.Instance.GetMapInfo(mCurrentLocationID);
            // Each music entry gets a row whose remove button deletes that entry from the map's
            // list and rebuilds the rows.
            if(locationData.Musics != null)
            {
                foreach (var item in locationData.Musics)
                {
                    Transform obj = MusicList.InstantiateItem();
                    TransformContainer container = mContainer[obj];
                    container["Name"].TextMeshProUGUI.text = item;
                    
                    container["RemoveBtn"].SetButtonOnClick(()=> 
                    {
                        locationData.Musics.Remove(item);
                        ShowMusciList();
                    });
                }
            }
        }
    }

    private void OnAddMusicBtn()
    {
        MapInfo locationData = MapModel.Instance.GetMapInfo(mCurrentLocationID);
        if (locationData == null) return;

        // The picker opens with the audio returned for an empty name as its starting choice.
        AnimAudio animAudio = EditableAssetsManager.GetAudio(string.Empty);

        Action<IEditableAsset> callback = (IEditableAsset o) =>
        {
            AnimAudio audio = o as AnimAudio;

            if (locationData.Musics == null)
            {
                locationData.Musics = new List<string>();
            }

            // The list is created on the first add, and a LongName that is already present is not
            // added twice.
            if (!locationData.Musics.Contains(audio.LongName))
            {
                locationData.Musics.Add(audio.LongName);
            }            

            ShowMusciList();
        };

        UIManager.Instance.OpenUnique(PanelEnum.EditableAssetPicker, EditableAssetType.Audio, animAudio, callback);
    }

    public void OnNameBtnClick()
    {
        if (string.IsNullOrEmpty(mCurrentLocationID)) return;

        MapInfo locationData = MapModel.Instance.GetMapInfo(mCurrentLocationID);
        Action<string> onConfirm = (string value) =>
        {
            // The new name is stored under the Name key of the map's language data, then both the
            // edit field and the selected row's label are refreshed from GetName.
            locationData.GetLanguageData().SetText("Name", value);
            var locationInfo = mContainer["EditRoot"];
            locationInfo["LocationName"]["InputField"].InputField.text = locationData.GetName();
            mContainer[mLocationList.GetItem(mCurrentLocationIndex)]["LocationName"].Text.text = locationData.GetName();
        };

        UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(locationData.GetName(), onConfirm, TMP_InputField.LineType.MultiLineSubmit));
    }

    public void OnPositionBtnClick()
    {
        if (string.IsNullOrEmpty(mCurrentLocationID)) return;

        MapInfo locationData = MapModel.Instance.GetMapInfo(mCurrentLocationID);

        // Position editing is only offered for locations shown on the map.
        if (!locationData.IsShow) return;

        Action onConfirm = () =>
        {
            var locationInfo = mContainer["EditRoot"];
            locationInfo["Posx"].InputField.text = locationData.Posx.ToString();
            locationInfo["Posy"].InputField.text = locationData.Posy.ToString();
        };

        // onConfirm refreshes the coordinate fields from the MapInfo's Posx and Posy.
        UIManager.Instance.OpenUnique(PanelEnum.LocationPosEditor, mCurrentLocationID, onConfirm);
    }

    private void OnCopyBtn()
    {
        MapInfo curInfo = MapModel.Instance.GetMapInfo(mCurrentLocationID);
        // Copying needs a selected location that exists, to serve as the source.
        if (curInfo == null) return;

        Action<string> onConfirm = (string newID) =>
        {
            if (string.IsNullOrEmpty(newID)) return;
            // The typed ID goes through Util.CheckInfoID with the mod ID before the copy is made,
            // and the copy is saved right away.
            newID = Util.CheckInfoID(newID, mModID);

            var mapData = MapModel.Instance.CopyMapInfo(mModID, newID, curInfo);
            MapModel.Instance.SaveMapByEditor(mapData.ID);

            // The new row is appended without rebuilding the list; its captured index is its
            // position, which is Count - 1 after InstantiateItem.
            Transform obj = mLocationList.InstantiateItem();
            TransformContainer container = mContainer[obj];
            container["LocationID"].Text.text = mapData.ID;
            container["LocationName"].Text.text = mapData.GetName();

            var index = mLocationList.Count - 1;
            container.SetCustomToggleOnValueChanged((bool isChecked) =>
            {
                if (isChecked)
                {
                    ShowLocationInfo(index, mapData.ID);
                }
            });
            // Left unchecked so the current selection stays; an unchecked callback does nothing.
            container.CustomToggle.isOn = false;
        };

        UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", string.Empty, TMP_InputField.LineType.MultiLineSubmit, onConfirm));
    }

    public void OnAddBtnClick()
    {
        Action<string> onConfirm = (string newID) =>
        {
            // Empty input cancels; otherwise the ID is checked against the mod, a new map is
            // created and saved at once, and a matching row is appended unselected, as in
            // OnCopyBtn.
            if (string.IsNullOrEmpty(newID)) return;
            newID = Util.CheckInfoID(newID, mModID);

            var mapData = MapModel.Instance.AddMapInfo(mModID, newID);
            MapModel.Instance.SaveMapByEditor(mapData.ID);

            Transform obj = mLocationList.InstantiateItem();
            TransformContainer container = mContainer[obj];
            container["LocationID"].Text.text = mapData.ID;
            container["LocationName"].Text.text = mapData.GetName();

            var index = mLocationList.Count - 1;
            container.SetCustomToggleOnValueChanged((bool isChecked) =>
            {
                if (isChecked)
                {
                    ShowLocationInfo(index, mapData.ID);
                }
            });
            container.CustomToggle.isOn = false;
        };

        UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", string.Empty, TMP_InputField.LineType.MultiLineSubmit, onConfirm));
    }

    public void OnRemoveBtnClick()
    {
        if (string.IsNullOrEmpty(mCurrentLocationID)) return;

        Action<bool> onCallback = (bool confirm) =>
        {
            if (confirm)
            {
                // Deletion happens only after Yes; the rebuild then selects the first remaining
                // location, or clears the fields if none remain.
                MapModel.Instance.DeleteMapInfo(mCurrentLocationID);
                ShowLocationList();
            }
        };

        PromptData promptData = new PromptData() { Content = "删除后将无法恢复，是否确定删除？", Callback = onCallback, Buttons = PromptButton.Yes | PromptButton.Cancel };
        UIManager.Instance.OpenUnique(PanelEnum.Prompt,
           promptData
       );
    }

    public void OnSaveBtnClick()
    {
        // Saves the selected map, then the mod's own data.
        MapModel.Instance.SaveMapByEditor(mCurrentLocationID);
        MapModel.Instance.SaveByEditor(mModID);
    }

    public void OnSaveAllBtnClick()
    {
        // Saving all is skipped when nothing is selected, even though the save does not use the
        // selection.
        if (string.IsNullOrEmpty(mCurrentLocationID)) return;

        MapModel.Instance.SaveAllMaps(mModID);
        MapModel.Instance.SaveByEditor(mModID);
    }

    public void OnShowToggle(bool isOn)
    {
        if (string.IsNullOrEmpty(mCurrentLocationID)) return;

        MapInfo locationData = MapModel.Instance.GetMapInfo(mCurrentLocationID);
        // Written straight into the shared MapInfo; no save happens here.
        locationData.IsShow = isOn;
    }

    private void OnHiddenInModToggle(bool isOn)
    {
        if (string.IsNullOrEmpty(mCurrentLocationID)) return;

        MapInfo locationData = MapModel.Instance.GetMapInfo(mCurrentLocationID);
        // The hidden-in-mod flag is handled the same way.
        locationData.HiddenInMod = isOn;
    }

    public void OnNearestCityEditBtnClick()
    {
        if (string.IsNullOrEmpty(mCurrentLocationID)) return;

        MapInfo locationData = MapModel.Instance.GetMapInfo(mCurrentLocationID);

        Action<List<string>> onConfirm = (List<string> mapIDList) =>
        {
            // Only the first returned ID is used, and an empty result leaves the nearest city
            // unchanged.
            if (mapIDList.Count > 0)
            {
                locationData.NearestCity = mapIDList[0];
                MapInfo mapInfo = MapModel.Instance.GetMapInfo(locationData.NearestCity);
                mContainer["NearestCityInputField"].InputField.text = locationData.NearestCity + " " + mapInfo.GetName();
            }
        };

        // The current nearest city is passed as the picker's starting value.
        UIManager.Instance.OpenUnique(PanelEnum.SelectMap, locationData.NearestCity, onConfirm, 1);
    }

    private void OnMapTypeEditBtn()
    {
        if (string.IsNullOrEmpty(mCurrentLocationID)) return;

        MapInfo locationData = MapModel.Instance.GetMapInfo(mCurrentLocationID);

        Action<int> onConfirm = (int mapType) =>
        {
            // The picker returns the enum's integer value, which is cast back to MapInfoType
            // before the label is refreshed.
            locationData.MapType = (MapInfoType)mapType;
            mContainer["MapTypeText"].Text.text = locationData.MapType.ToChinese();
        };

        UIManager.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(MapInfoType), onConfirm);
    }
}
