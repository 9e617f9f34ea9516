
/// <summary>
/// Dependence holds a type, a dependence ID and a minimum level; the other two classes are empty.
/// </summary>
public class Dependence
{
    public int Type;
    public int DependenceID;
    public int Level; // 0：不能低于拥有0技；1：不能低于初级；2：不能低于中级；3：不能低于高级；4：不能低于大师级
}

public class ProgressInfo
{
}

public class ProgressData
{

}
