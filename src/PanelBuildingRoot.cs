/*
 * Fills a shared building-screen frame and switches its content roots by tab. Init stores the
 * panel, building ID and root names, fills the title and summary from BuildingModel, binds the
 * close button to the panel's OnCancel, builds one toggle per label and then selects the saved
 * tab. SelectTab shows only the chosen root, syncs the toggles silently and saves the index, so it
 * relies on Init having set mContainer and the root names.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The frame shared by the building screens: title, summary, close button and a row of tabs. Tab i
/// is labelled contentRootNames[i] and shows the content root named contentRootTransNames[i]; the
/// last tab chosen is remembered per building. Init runs on each show and UnInit on each hide.
/// </summary>
public class PanelBuildingRoot : MonoBehaviour
{
    public TextMeshProUGUI TitleText;
    public TextMeshProUGUI SummaryText;
    public Button CloseBtn;
    [SerializeField]
    private ItemList m_TabItemList;

    private PanelBase mPanel;
    private TransformContainer mContainer;
    private int mBuildingID;
    private string[] mContentRootTransNames;

    public void Init(PanelBase panel, int buildingID, string[] contentRootNames, string[] contentRootTransNames)
    {
        mPanel = panel;
        mBuildingID = buildingID;
        mContentRootTransNames = contentRootTransNames;
        mContainer = panel.Container[transform];

        UpdateTitle();
        BuildingData buildingData = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingDataByID(buildingID);
        BuildingInfo buildingInfo = buildingData != null ? SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingInfoByID(buildingData.InfoID) : null;
        if (SummaryText != null)
        {
            SummaryText.text = buildingInfo != null ? Singleton<LocalizationManager>.Instance.GetText(buildingInfo.SummaryID) : string.Empty;
        }

        // Listeners are cleared first so that repeated Init calls do not stack several OnCancel
        // handlers.
        CloseBtn.onClick.RemoveAllListeners();
        CloseBtn.onClick.AddListener(mPanel.OnCancel);

        m_TabItemList.Init();
        // Tabs left from an earlier show are removed, so item i again matches label i and root i.
        m_TabItemList.Clear();
        for (int i = 0; i < contentRootNames.Length; i++)
        {
            // The closure needs its own copy of i; the loop variable would hold the final count.
            int index = i;
            TransformContainer tab = mContainer[m_TabItemList.InstantiateItem()];
            tab["Text"].TextMeshProUGUI.text = contentRootNames[i];
            tab.Toggle.SetIsOnWithoutNotify(false);
            tab.SetToggleOnValueChanged(isOn =>
            {
                if (isOn)
                {
                    SelectTab(index);
                }
            });
        }

        int selected = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingSelectedToggleIdx(buildingID);
        // The saved index is checked against the root names, not the labels. With three roots, a
        // saved -1 or 3 falls back to 0.
        if (selected < 0 || selected >= contentRootTransNames.Length)
        {
            selected = 0;
        }
        SelectTab(selected);
    }

    public void UnInit()
    {
        CloseBtn.onClick.RemoveAllListeners();
        m_TabItemList.Clear();
        mPanel = null;
        mContentRootTransNames = null;
    }

    /// <summary>
    /// Shows the building's name; a screen may put its own title in TitleText instead.
    /// </summary>
    public void UpdateTitle()
    {
        BuildingData buildingData = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingDataByID(mBuildingID);
        TitleText.text = buildingData != null ? buildingData.GetName() : string.Empty;
    }

    private void SelectTab(int index)
    {
        // Only as many tabs as roots are toggled. Roots that are not found are skipped.
        for (int i = 0; i < mContentRootTransNames.Length; i++)
        {
            TransformContainer root = mContainer[mContentRootTransNames[i]];
            if (root != null)
            {
                root.Active = i == index;
            }
            Transform tab = m_TabItemList.GetItem(i);
            if (tab != null)
            {
                // A silent set keeps the tab handlers from calling SelectTab again.
                mContainer[tab].Toggle.SetIsOnWithoutNotify(i == index);
            }
        }
        SingletonMonoBehaviour<BuildingModel>.Instance.SetBuildingSelectedToggleIdx(mBuildingID, index);
    }
}
