/*
 * Shows a building under construction: its localized name, a progress slider and the assigned
 * characters, each with a status label. Show loads the building data and subscribes to four
 * dispatcher events, and Hide removes the same four. Between those two calls a pooled map from
 * character ID to status label lets a single row change without rebuilding the list. Finishing
 * construction swaps this panel for the building's own UI, and cancelling also resets the small
 * map to the home map.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PanelBuildingConstruction : PanelBase
{
    private int mBuildingID;
    private BuildingData mBuildingData;

    private ItemList mChrItemList;
    private Slider mProgressSlider;

    /// <summary>
    /// Maps character ID to status label. It is taken from the pool in Show and returned in Hide,
    /// so it is only valid while the panel is shown.
    /// </summary>
    private Dictionary<int, TextMeshProUGUI> mChrStatusTextMap;

    public override void Init( params object[] args )
    {
        mChrItemList = mContainer["ChrList"].ItemList;
        mChrItemList.Init();
        mContainer["CancelBtn"].SetButtonOnClick( OnCancelBtnClick );
        mContainer["CloseBtn"].SetButtonOnClick( OnCloseBtn );
        mProgressSlider = mContainer["ProgressSlider"].Slider;
    }

    public override void UnInit()
    {

    }

    public override void Show( params object[] args )
    {
        // Must be fetched before InitInfo, which fills it through UpdateChrList.
        mChrStatusTextMap = DictionaryPool<int, TextMeshProUGUI>.Get();

        // args[0] must be a boxed int; any other type throws on unboxing.
        mBuildingID = (int)args[0];
        mBuildingData = BuildingModel.Instance.GetBuildingDataByID(mBuildingID);

        InitInfo();

        EventDispatcher.AddListener<int>( "Building.UpdateChrList", UpdateChrList );
        EventDispatcher.AddListener<int>( "Building.FinishBuilding", OnFinishBuilding );
        EventDispatcher.AddListener( "GameUpdate", GameUpdate );
        EventDispatcher.AddListener<int,int>("UpdateChrDispatch", UpdateChrStatus );
    }

    public override void Refresh( params object[] args )
    {

    }

    public override void Hide()
    {
        EventDispatcher.RemoveListener<int>( "Building.UpdateChrList", UpdateChrList );
        EventDispatcher.RemoveListener<int>( "Building.FinishBuilding", OnFinishBuilding );
        EventDispatcher.RemoveListener( "GameUpdate", GameUpdate );
        EventDispatcher.RemoveListener<int,int>("UpdateChrDispatch", UpdateChrStatus );

        DictionaryPool<int, TextMeshProUGUI>.Recycle(mChrStatusTextMap);
    }

    private void GameUpdate()
    {
        // Writes the slider only when the model's progress differs from what the slider shows.
        if( mProgressSlider.value != mBuildingData.BuildProgress )
        {
            mProgressSlider.value = mBuildingData.BuildProgress;
        }
    }

    private void InitInfo()
    {
        var info = BuildingModel.Instance.GetBuildingInfoByID( mBuildingData.InfoID );

        mContainer["BuildingNameText"].TextMeshProUGUI.text = LocalizationManager.Instance.GetText( info.NameID ) + "(建造中)";
        // maxValue is set before value because the slider clamps: if the max were still 1, a
        // progress of 40 would be stored as 1.
        mProgressSlider.maxValue = info.TotalProgress;
        mProgressSlider.value = mBuildingData.BuildProgress;
        UpdateChrList( mBuildingID );
    }

    private void UpdateChrList( int buildingID )
    {
        // The event is global, so updates for other buildings are ignored; for this building the
        // list is rebuilt from scratch.
        if( buildingID == mBuildingID )
        {
            mChrItemList.Clear();
            for( int i = 0; i < mBuildingData.ChrList.Count; i++ )
            {
                // Declared inside the loop so each button's lambda opens its own character.
                int chrID = mBuildingData.ChrList[i];
                var Character = CharacterModel.Instance.GetChrByID( chrID );
                var itemUI = mChrItemList.InstantiateItem();
                TransformContainer Container = mContainer[itemUI];
                Container["Name"].TextMeshProUGUI.text = Character.GetName();
                Container["DetailBtn"].SetButtonOnClick( () => { UIManager.Instance.OpenUnique( PanelEnum.CharacterDetailWithList, null,chrID, UIAccess.Normal ); } );
                mChrStatusTextMap[chrID] = Container["Status"].TextMeshProUGUI;
                mChrStatusTextMap[chrID].text = CharacterModel.Instance.GetDispatchingNameByChrID( Character.ID );

            }
        }
    }

    private void UpdateChrStatus( int buildingID, int chrID )
    {
        if( mBuildingData.ID == buildingID )
        {
            // Precondition: chrID must be in the current list, otherwise the dictionary indexer
            // throws KeyNotFoundException.
            mChrStatusTextMap[chrID].text = CharacterModel.Instance.GetDispatchingNameByChrID( chrID );
        }
    }

    private void OnFinishBuilding( int buildingID )
    {
        if( buildingID == mBuildingID )
        {
            UIManager.Instance.Close( this );
            BuildingModel.Instance.OpenBuildingUI( buildingID );
        }
    }

    private void OnCancelBtnClick()
    {
        // Listeners get the removal event before the model cancels the construction.
        EventDispatcher.Broadcast( "Building.RemoveBuilding", mBuildingID );
        BuildingModel.Instance.CancelConstruct( mBuildingID );

        // Puts the small map back on the home map and refreshes it before this panel closes.
        PanelSmallMap.SetArgs( SmallMapMode.Show, MapModel.Instance.mGameData.HomeMapID, null );
        UIManager.Instance.RefreshUniquePanel( PanelEnum.SmallMap );
        UIManager.Instance.Close( this );


    }

    private void OnCloseBtn()
    {
        UIManager.Instance.Close( PanelID );
    }
}
