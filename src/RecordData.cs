/*
 * Holds a list of string key/value messages and a list of coloured text records.
 */
using System.Collections.Generic;
using UnityEngine;

public class RecordData
{
    public int Type; // 0：文本  1：物品
    public Color Color;
    public string Text;
}

public class RecordUserData
{
    public List<WritableKeyValuePair<string, string>> MsgList;
    public List<RecordData> RecordList;
}
