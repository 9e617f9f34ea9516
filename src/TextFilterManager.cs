/*
 * Loads a banned-word list from a JSON game text file and masks every occurrence of those words in
 * input strings. The list can also be written back to the file. ApplyFilter loads the list on
 * first use, and Load falls back to an empty list when the file is empty or cannot be parsed.
 */
using UnityEngine;
using System.Text;
using System.Collections.Generic;

[System.Serializable]
public class FilterTable {
    public List<string> WordList;
}

public static class TextFilterManager {
    public static bool InitOK { get; private set; } = false;
    public static FilterTable filterTable;
    public const string DataPath = "TextFilter.json";

    private static StringBuilder sb;

    public static void Load() {
        sb = new StringBuilder();
        var json = FileUtil.ReadGameText(DataPath);
        if(string.IsNullOrEmpty(json)){
            filterTable = new FilterTable() { WordList = new List<string>() };
        }else{
            try { filterTable = JsonUtility.FromJson<FilterTable>(json); }
            catch (System.ArgumentException) { filterTable = null; }
            if(filterTable == null) filterTable = new FilterTable() { WordList = new List<string>() };
        }
        InitOK = true;
    }

    public static void Save(){
        FileUtil.WriteGameText(DataPath, JsonUtility.ToJson(filterTable), false);
    }

    /// <summary>
    /// **替换文字，返回true则替换了文字
    /// </summary>
    public static bool ApplyFilter(string s, out string result) {
        if (!InitOK) Load();
        sb.Clear();
        sb.Append(s);
        foreach(var word in filterTable.WordList){
            // Each match becomes a single asterisk whatever its length, so the word "bad" turns
            // "badbad" into "**".
            sb.Replace(word, "*");
        }
        result = sb.ToString();
        return !result.Equals(s);
    }
}
