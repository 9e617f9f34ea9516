/*
 * Lists trail preset asset files and returns the name the player picks. Show adds one toggle row
 * for each .asset file found under the application data path plus the configured preset folder.
 * Turning a row on records its file name and activates the OK button. OK passes the recorded name
 * to the callback and closes the panel, while the close button passes null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class PanelSelectTrailPreset : PanelBase
{
    private ItemList mPresetItemList;
    public string mSelectedName;
    
    private Action<string> mCallback;

    public override void Init(params object[] args)
    {
        mPresetItemList = mContainer["PresetItemList"].ItemList;
        mPresetItemList.Init(null);
        mContainer["OKBtn"].SetButtonOnClick(OnOKBtnClick);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtnClick);
    }

    public override void UnInit()
    {
    }

    public override void Hide()
    {
        mSelectedName = null;
        mCallback = null;
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Show(params object[] args)
    {
        mCallback = args[0] as Action<string>;
        mPresetItemList.Clear();

        List<string> fileNames = ListPool<string>.Get();
        FileUtil.GetFileList(Application.dataPath + Singleton<AppSetting>.Instance.TrailPresetPath, ref fileNames, ".asset");
        for(int i = 0;i < fileNames.Count;i++)
        {
            string fileName = fileNames[i];
            // Keeps only the text after the last '/', extension included; for example
            // "Assets/Trails/Fire.asset" becomes "Fire.asset".
            string s = fileName.Split('/')[fileName.Split('/').Length-1];
            Transform instance = mPresetItemList.InstantiateItem();
            TransformContainer transformContainer = mContainer[instance];
            transformContainer["PresetText"].Text.text = s;
            transformContainer["Toggle"].SetToggleOnValueChanged(isOn =>
            {
                if (isOn)
                {
                    mSelectedName = s;
                    mContainer["OKBtn"].Active = true;
                }
            });
        }
        // Each row's handler holds its own name s, so the pooled list is not needed after the
        // loop.
        ListPool<string>.Recycle(fileNames);
    }

    private void OnOKBtnClick()
    {
        // If no row was turned on, mSelectedName is still null, so the callback receives null just
        // as it does on close.
        mCallback?.Invoke(mSelectedName);
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    private void OnCloseBtnClick()
    {
        mCallback?.Invoke(null);
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }
}
