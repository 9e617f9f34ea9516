// Stand-in for the changed LitJson library the game uses: the kind of value a JSON node holds.
namespace LitJson
{
    public enum JsonType
    {
        None,
        Object,
        Array,
        String,
        Int,
        Long,
        Double,
        Boolean
    }
}
