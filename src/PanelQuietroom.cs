/*
 * Displays one quietroom building chosen by the building id in args[0], including its building
 * tabs, a decoration subpanel and the owner's name. While a character occupies the room, Update
 * refreshes the owner's Zhenqi value about once per second; an empty room shows 0. The
 * "Quietroom.UpdateQuietroom" event refreshes the owner name only when it names this building.
 */
using UnityEngine;

public class PanelQuietroom : PanelBase
{
    private static class UIElement
    {
        public const string PanelBuildingRoot = "PanelBuildingRoot";
        public const string OwnerNameText = "OwnerNameText";
    }

    /// <summary>
    /// Matched by index with ContentRootTransNames and passed together to PanelBuildingRoot.Init.
    /// </summary>
    private string[] ContentRootNames = new string[]{ "介绍","信息" };
    private string[] ContentRootTransNames = new string[] { "SummaryRoot","MainRoot" };

    private int mBuildingID;
    private QuietroomData mQuietroomData;

    //physical
    private System.Collections.Generic.List<int> mItemTypeList;

    private float ElapsedTime;

    PanelDecoration mPanelDecoration;
    #region UI

    public override void Init(params object[] args)
    {
        mPanelDecoration = mContainer["PanelDecoration"].GetComponent<PanelDecoration>();
        mPanelDecoration.Init(this);
    }

    public override void Show(params object[] args)
    {
        ElapsedTime = 0.0f;

        // args[0] must be a boxed int, or the cast throws.
        mBuildingID = (int)args[0];
        mQuietroomData = QuietroomModel.Instance.GetQuietroomData(mBuildingID);

        var panelBuildingRoot = mContainer[UIElement.PanelBuildingRoot].GetComponent<PanelBuildingRoot>();
        panelBuildingRoot.Init(this, mBuildingID, ContentRootNames, ContentRootTransNames);

        mPanelDecoration.Show(args);

        //physical
        mItemTypeList = ListPool<int>.Get();
        mItemTypeList.Add(7);
        UpdateQuietroom();

        EventDispatcher.AddListener<int>("Quietroom.UpdateQuietroom", OnUpdateQuietroomInfo);
    }


    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        //reset
        mQuietroomData = null;

        ListPool<int>.Recycle(mItemTypeList);

        mPanelDecoration.Hide();

        mContainer[UIElement.PanelBuildingRoot].GetComponent<PanelBuildingRoot>().UnInit();

        EventDispatcher.RemoveListener<int>("Quietroom.UpdateQuietroom", OnUpdateQuietroomInfo);
    }

    public override void UnInit()
    {
        mPanelDecoration.UnInit();
    }

    #endregion

    #region update
    /// <summary>
    /// ElapsedTime is reset in Show, so the first Zhenqi refresh comes after more than one second
    /// has passed, and later refreshes follow at the same interval.
    /// </summary>
    void Update()
    {
        if (isOpen == true)
        {
            // A ChrID of -1 means nobody is in the room.
            if(mQuietroomData.ChrID != -1)
            {
                ElapsedTime += Time.deltaTime;

                if (ElapsedTime > 1.0f)
                {
                    ElapsedTime = 0.0f;
                    
                    var chrData = ChannelModel.Instance.GetChannelRootData(mQuietroomData.ChrID);
                    mContainer["ZhenqiText"].TextMeshProUGUI.SetText("{0}", Mathf.FloorToInt(chrData.Zhenqi));
                }
            }
            else
            {
                mContainer["ZhenqiText"].TextMeshProUGUI.SetText("0");
            }
        }
    }

    void OnUpdateQuietroomInfo(int buildingID)
    {
        if (mBuildingID == buildingID)
        {
            UpdateQuietroom();
        }
    }

    /// <summary>
    /// This overload ignores duration and forwards only the building id.
    /// </summary>
    void OnUpdateQuietroomInfo(int buildingID, int duration)
    {
        OnUpdateQuietroomInfo(buildingID);
    }

    /// <summary>
    /// Shows the owner's name, or a fixed placeholder text when ChrID resolves to no character; it
    /// does nothing once Hide has cleared the data.
    /// </summary>
    public void UpdateQuietroom()
    {
        if (mQuietroomData != null)
        {
            Character player = CharacterModel.Instance.GetChrByID(mQuietroomData.ChrID);
            if (player != null)
            {
                string chrName = player.GetName();
                mContainer[UIElement.OwnerNameText].TextMeshProUGUI.text = chrName;
            }
            else
            {
                mContainer[UIElement.OwnerNameText].TextMeshProUGUI.text = "无";
            }
        }
    }
    #endregion
}
