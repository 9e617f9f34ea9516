/*
 * Lists each subfolder of the battle effects folder as a toggle row. Turning a toggle on stores
 * that folder's name plus ".prefab" and reveals the OK button. OK hands the stored name to the
 * callback, if there is one, and closes the panel. Close shuts the panel without calling the
 * callback.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lists effect folders by name and returns "&lt;folder&gt;.prefab" for the one picked.
/// </summary>
public class PanelSelectEffect : PanelBase
{

    #region UI Variables

    private ItemList mEffectItemList;

    #endregion

    #region Private Variables

    public string mSelectedName;
    private System.Action<string> mCallback;

    #endregion

    #region Panel

    public override void Init(params object[] args)
    {
        mEffectItemList = mContainer["EffectItemList"].ItemList;
        mEffectItemList.Init();

        mContainer["OKBtn"].SetButtonOnClick(OnOKBtnClick);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtnClick);
    }

    public override void UnInit()
    {

    }

    public override void Show(params object[] args)
    {
        // The 'as' cast turns an argument of the wrong type into null, and OK then just closes the
        // panel.
        mCallback = args[0] as Action<string>;

        mEffectItemList.Clear(true);

        // Reads the folder under Application.dataPath at runtime, so the list depends on that
        // folder existing in the running build.
        DirectoryInfo[] directories = FileUtil.GetDirectories(Application.dataPath + "/Resources/ForAssetBundles/Game/Battle/Effects");
        for (int i = 0; i < directories.Length; i++)
        {
            DirectoryInfo directoryInfo = directories[i];
            Transform item = mEffectItemList.InstantiateItem(-1);
            TransformContainer container = mContainer[item];
            container["NameText"].Text.text = directoryInfo.Name;
            // directoryInfo is declared inside the loop, so each closure keeps its own folder.
            container["Toggle"].SetToggleOnValueChanged((isOn) =>
            {
                // Turning a toggle off leaves the stored name unchanged, so the last one turned on
                // is what OK returns.
                if (isOn)
                {
                    mSelectedName = directoryInfo.Name + ".prefab";
                    // Nothing here hides OK again, so it stays visible once any folder has been
                    // picked.
                    mContainer["OKBtn"].Active = true;
                }
            });
        }
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        // Cleared so OK cannot return an earlier selection.
        mSelectedName = string.Empty;
        mCallback = null;
    }
    private void OnOKBtnClick()
    {
        mCallback?.Invoke(mSelectedName);
        UIManager.Instance.Close(this);
    }

    private void OnCloseBtnClick()
    {
        UIManager.Instance.Close(this);
    }

    #endregion

}
