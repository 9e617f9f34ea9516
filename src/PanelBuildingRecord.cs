/*
 * Shows a building's text records in a scrolling list, as a helper component driven by a host
 * panel. Init takes the host's container, Show binds a building ID, draws the stored records and
 * subscribes to add and remove events, and Hide unsubscribes. Each new record appends a row, and a
 * coroutine then scrolls the view to the bottom.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PanelBuildingRecord : MonoBehaviour
{
    private static class UIs
    {
        public const string RecordItemList= "RecordItemList";
    }

    private TransformContainer mContainer;

    private ItemList mRecordItemList;

    private ScrollRect mRecordScrollRect;

    private int mBuildingID;

    PanelBase mPanelBase;

    /// <summary>
    /// True while a ScrollToBottom coroutine is pending, so several records arriving in one frame
    /// start only one coroutine.
    /// </summary>
    private bool Scrolled = false;
    /// <summary>
    /// Cached and reused so each scroll does not allocate a new yield instruction.
    /// </summary>
    private WaitForEndOfFrame WaitForEndOfFrame = new WaitForEndOfFrame();

    public void Init( PanelBase panelBase)
    {
        mPanelBase = panelBase;
        mContainer = mPanelBase.Container;
        mRecordItemList = mContainer["RecordItemList"].ItemList;
        mRecordItemList.Init();
        mRecordScrollRect = mContainer["RecordScrollView"].ScrollRect;
    }

    public void Show( int buildingID )
    {
        mBuildingID = buildingID;

        EventDispatcher.AddListener<int, string>( "Building.AddRecord", AddRecord );
        EventDispatcher.AddListener<int>( "Building.RemoveFirstRecord", RemoveFirstRecord );
        ShowRecordList();
    }

    public void Refresh( params object[] args )
    {

    }

    public void Hide()
    {
        EventDispatcher.RemoveListener<int, string>( "Building.AddRecord", AddRecord );
        EventDispatcher.RemoveListener<int>( "Building.RemoveFirstRecord", RemoveFirstRecord );

    }

    public void UnInit()
    {

    }

    private void ShowRecordList()
    {
        BuildingData data = BuildingModel.Instance.GetBuildingDataByID( mBuildingID );
        if( data.RecordList != null )
        {
            for( int i = 0; i < data.RecordList.Count; i++ )
            {
                string record = data.RecordList[i];
                // Rows are reused by index, and TrimItem then drops any rows beyond the record
                // count.
                var go = mRecordItemList.GetOrCreateItem( i );

                TransformContainer recordUI = mContainer[go];
                AddRecord( recordUI, record );
            }
            mRecordItemList.TrimItem( data.RecordList.Count );
        }
        else
        {
            mRecordItemList.Clear();
        }
    }

    private void AddRecord( int buildingID, string record )
    {
        if( buildingID == mBuildingID )
        {
            Transform go = mRecordItemList.InstantiateItem();

            TransformContainer recordUI = mContainer[go];
            AddRecord( recordUI, record );
        }
    }

    private void AddRecord( TransformContainer recordUI, string record )
    {
        recordUI.TextMeshProUGUI.SetText( record );
        // StartCoroutine needs an active and enabled behaviour, so a hidden panel skips the
        // scroll.
        if( isActiveAndEnabled && !Scrolled )
        {
            Scrolled = true;
            StartCoroutine( ScrollToBottom() );
        }
    }

    private void RemoveFirstRecord( int buildingID )
    {
        if( mBuildingID == buildingID )
        {
            // Drops the top row, which is the oldest one since new rows are appended.
            mRecordItemList.RemoveItem( 0 );
        }
    }


    private IEnumerator ScrollToBottom()
    {
        // Waits for the end of the frame so the new row is laid out before scrolling; a normalized
        // position of 0 is the bottom.
        yield return WaitForEndOfFrame;
        mRecordScrollRect.verticalNormalizedPosition = 0.0f;
        LayoutRebuilder.ForceRebuildLayoutImmediate(mRecordScrollRect.transform as RectTransform);
        Scrolled = false;
    }




}
