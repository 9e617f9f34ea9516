/*
 * Opens a property detail panel as a tooltip. When ChrID is not -1, it passes the character and
 * property, opening nothing if the character is not found. Otherwise it passes null and the stored
 * Value, which matches PanelPropertyDetail's three-argument form. It keeps the opened panel's ID
 * and positions the panel if FixedPosition is set.
 */
using TMPro;
using UnityEngine.UI;

public class UIPropertyItem : ScrollableTooltip
{
    public CharacterPropertyType ChrProperty;
    public int ChrID;
    public int Value;

    public TextMeshProUGUI Text;

    public override void ShowPanel()
    {
        PanelBase panel = null;
        if (ChrID != -1)
        {
            var chr = CharacterModel.Instance.GetChrByID(ChrID);
            if (chr != null)
            {
                panel = UIManager.Instance.OpenUnique(mPanelEnum, new object[] { chr, ChrProperty });
            }
        }
        else
        {
            panel = UIManager.Instance.OpenUnique(mPanelEnum, new object[] { null, ChrProperty, Value });
        }

        if (panel != null)
        {
            PanelID = panel.PanelID;
            if (FixedPosition)
            {
                ShowAtFixedPosition(panel);
            }
        }
    }
}
