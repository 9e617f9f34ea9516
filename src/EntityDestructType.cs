/// <summary>
/// How an entity leaves the world: dead, hidden but kept, or destroyed.
/// </summary>
public enum EntityDestructType
{
    Dead,//实体死亡
    Remove,//实体移除，隐藏实体
    Delete//实体销毁
}
