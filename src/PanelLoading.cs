/*
 * Loading screen that shows overall progress as an image fill, swaps in a random tip every four
 * seconds and can show one mod's load percentage. Show resets its state and subscribes to two
 * dispatcher events that switch the mod section on and name it. Hide removes those same listeners,
 * so the two calls must stay paired.
 */
using Custom;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelLoading : PanelBase
{
    public Image Image;

    public TextMeshProUGUI Tips;

    [SerializeField] private TextMeshProUGUI m_ModNameText;

    [SerializeField] private TextMeshProUGUI m_ModProgressText;

    private float ElapsedTime;

    private List<string> TipsList;

    private bool m_UpdateModProgress;

    public override void Init(params object[] args)
    {
        // If the tips file cannot be read, TipsList stays null and the tip text stays empty.
        string textContent = FileUtil.ReadGameText("Tips.json");
        if (textContent != null)
        {
            TipsList = LitJson.JsonMapper.ToObject<List<string>>(textContent);
        }
    }

    public override void Show(params object[] args)
    {
        m_UpdateModProgress = false;

        Image.fillAmount = 0;
        ElapsedTime = 0;
        UpdateTips();

        mContainer["ModProgressRoot"].Active = false;

        EventDispatcher.AddListener<bool>(Events.EventType.Loading_EnableModProgressUpdate, EnableModProgressUpdate);
        EventDispatcher.AddListener<string>(Events.EventType.Loading_UpdateModName, UpdateModName);
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        EventDispatcher.RemoveListener<bool>(Events.EventType.Loading_EnableModProgressUpdate, EnableModProgressUpdate);
        EventDispatcher.RemoveListener<string>(Events.EventType.Loading_UpdateModName, UpdateModName);
    }

    public override void UnInit()
    {

    }

    private void Update()
    {
        // Multiplying by 1.0f forces float division, so 30 of 120 gives a fill of 0.25 rather than
        // 0.
        Image.fillAmount = GlobalManager.CurProgress * 1.0f / GlobalManager.MaxProgress;

        if (m_UpdateModProgress)
        {
            // Shows a whole percent; for example, 1 of 4 gives 25%.
            m_ModProgressText.SetText("（{0:0}%）",  GlobalManager.CurModProgress * 100.0f/ GlobalManager.MaxModProgress);
        }

        // Once four seconds have built up, the counter resets and a new random tip is shown.
        ElapsedTime += RealTime.deltaTime;
        if (ElapsedTime >= 4)
        {
            ElapsedTime = 0;
            UpdateTips();
        }
    }

    private void UpdateTips()
    {
        if(TipsList != null)
        {
            Tips.text = TipsList.GetRandomValue();
        }
        else
        {
            Tips.text = string.Empty;
        }
    }

    private void EnableModProgressUpdate(bool enable)
    {
        m_UpdateModProgress = enable;
        // The text is refreshed at once, so it is current even when enable is false and Update
        // stops writing it.
        m_ModProgressText.SetText("（{0:0}%）", GlobalManager.CurModProgress * 100.0f / GlobalManager.MaxModProgress);
    }

    private void UpdateModName(string name)
    {
        if (!string.IsNullOrEmpty(name))
        {
            m_ModNameText.text = name;
            // A non-empty name shows the section with progress reset to 0%, and a null or empty
            // name hides it.
            m_ModProgressText.text = "（0%）";
            
            mContainer["ModProgressRoot"].Active = true;
        }
        else
        {
            mContainer["ModProgressRoot"].Active = false;
        }
    }
}
