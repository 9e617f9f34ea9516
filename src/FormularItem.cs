/// <summary>
/// One token of a formula, whose Type selects the field that carries its content: Symbol for
/// symbols, Value for constants, Function for both function kinds and VariableID for the two
/// variable kinds. ToDesc turns the token into display text. A function gives its own description
/// with color tags and line breaks stripped, and a symbol goes through ToChinese. A variable shows
/// its name in parentheses when TriggerModel knows it and the info Type matches (0 for IntVariable,
/// 1 for FloatVariable), or else a red color-tagged marker. Constants and unknown types print
/// Value.
/// </summary>
public class FormularItem
{
    public int ID;
    public int Type;
    public int Symbol;
    public float Value;
    public CustomFunction Function;
    public string VariableID;

    public string ToDesc()
    {
        string ret = null;
        switch (Type)
        {
            case (int)FormularItemType.Function:
            case (int)FormularItemType.IntFunction:
                ret = this.Function.ToDesc(false, false);

                ret = TextFormater.StripColorTagsAndLineBreaks(ret);
                break;
            case (int)FormularItemType.Symbol:
                ret = ((FormularSymbolType)Symbol).ToChinese();
                break;
            case (int)FormularItemType.IntVariable:
                var v1 = SingletonMonoBehaviour<TriggerModel>.Instance.GetVariableInfo(this.VariableID);
                if (v1 != null && v1.Type == 0)
                {
                    ret = string.Format("({0})", v1.Name);
                }
                else
                {
                    ret = "<color=#ff0000>需要重新设置</color>";
                }
                break;
            case (int)FormularItemType.FloatVariable:
                var v2 = SingletonMonoBehaviour<TriggerModel>.Instance.GetVariableInfo(this.VariableID);
                if (v2 != null && v2.Type == 1)
                {
                    ret = string.Format("({0})", v2.Name);
                }
                else
                {
                    ret = "<color=#ff0000>需要重新设置</color>";
                }
                break;
            case (int)FormularItemType.Constant:
            default:
                ret = this.Value.ToString();
                break;
        }
        return ret;
    }
}
