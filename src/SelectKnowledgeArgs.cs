/*
 * A plain data holder with no behaviour: recycle flag, knowledge ID list, list callback, maximum
 * count, one knowledge ID, and ChrID.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using TMPro;

public class SelectKnowledgeArgs
{
    public bool RecycleList;
    public List<string> KnowledgeIDList;
    public Action<List<string>> Callback;
    public int MaxCount;
    public string KnowledgeID;
    public int ChrID;
}
