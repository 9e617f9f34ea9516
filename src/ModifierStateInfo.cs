/*
 * Serializable record holding a modifier state's text ID and sort value.
 */
using System;
using LitJson;

[Serializable]
public class ModifierStateInfo
{
    public ModifierState Type;
    
    public string NameID;
    
    public int SortID;
}
