using System;
using TMPro;

/// <summary>
/// Arguments for the player-facing string editor (names, notes, archive comments): the title, the
/// starting text, the longest text allowed, the input's line type and what receives the result.
/// </summary>
public class EditStringArgs
{
    public string Title;
    public string Value;
    public int MaxLength;
    public TMP_InputField.LineType LineType;
    public Action<string> Callback;

    public EditStringArgs(string title, string value, int maxLength, TMP_InputField.LineType lineType, Action<string> callback)
    {
        Title = title;
        Value = value;
        MaxLength = maxLength;
        LineType = lineType;
        Callback = callback;
    }
}
