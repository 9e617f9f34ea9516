/*
 * Runtime state of one placed environment object: its ID, the InfoID of its definition, an on/off
 * flag and optional custom texts and sprite. Name and description are chosen by the on/off state,
 * and a custom text, when non-empty, replaces the definition's language text. Reset turns the
 * object off, Switch toggles it, and Release removes it from EnvironmentObjModel by ID.
 */
using UnityEngine;

public class EnvironmentObjData
{
    public int ID;
    public string InfoID;
    public bool IsOn;
    public string CustomDefaultName;
    public string CustomDefaultDesc;
    public string CustomSwitchName;
    public string CustomSwitchDesc;

    public string CustomSP;

    public string GetDesc()
    {
        EnvironmentObjInfo info = SingletonMonoBehaviour<EnvironmentObjModel>.Instance.GetEnvObjInfo(this.InfoID);
        // IsOn selects the Switch texts; off selects the Default texts.
        if (IsOn)
        {
            if (string.IsNullOrEmpty(CustomSwitchDesc))
            {
                // Descriptions pass replaceName true, so a NAME parameter in the text is filled
                // with the definition's DefaultName text.
                return info.GetLanguageText("SwitchDesc", true);
            }
            else
            {
                return CustomSwitchDesc;
            }
        }
        else
        {
            if (string.IsNullOrEmpty(CustomDefaultDesc))
            {
                return info.GetLanguageText("DefaultDesc", true);
            }
            else
            {
                return CustomDefaultDesc;
            }
        }
    }

    public string GetName()
    {
        EnvironmentObjInfo info = SingletonMonoBehaviour<EnvironmentObjModel>.Instance.GetEnvObjInfo(this.InfoID);
        if (IsOn)
        {
            if (string.IsNullOrEmpty(CustomSwitchName))
            {
                // Names pass false, so no NAME replacement is made.
                return info.GetLanguageText("SwitchName", false);
            }
            else
            {
                return CustomSwitchName;
            }
        }
        else
        {
            if (string.IsNullOrEmpty(CustomDefaultName))
            {
                return info.GetLanguageText("DefaultName", false);
            }
            else
            {
                return CustomDefaultName;
            }
        }
    }

    public string GetFullName()
    {
        // Returns exactly what GetName returns.
        return GetName();
    }

    public void Release()
    {
        SingletonMonoBehaviour<EnvironmentObjModel>.Instance.RemoveEnvObjData(ID);
    }

    public void Reset()
    {
        IsOn = false;
    }

    public void Switch()
    {
        IsOn = !IsOn;
    }

    public bool TryGetSprite(out Sprite sprite)
    {
        // The object's own CustomSP is tried first, then the definition's CustomSP; a Unity object
        // tests false when it is null.
        sprite = Custom.Util.GetSprite(CustomSP);
        if (sprite)
        {
            return true;
        }

        EnvironmentObjInfo info = SingletonMonoBehaviour<EnvironmentObjModel>.Instance.GetEnvObjInfo(this.InfoID);
        sprite = Custom.Util.GetSprite(info.CustomSP);
        if (sprite)
        {
            return true;
        }
        // Reached when neither sprite lookup produced one; sprite is then left holding the failed
        // second lookup's result.
        return false;
    }
}
