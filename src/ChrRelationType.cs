/*
 * String constants are used as relation tags in ChrRelation.RelationList; ChrSocialData adds and
 * removes the spouse and lover tags.
 */
using LitJson;

public class ChrRelationType
{
    //亲属类型ID
    public const string Father = "f";
    public const string Mother = "m";
    public const string Son = "s";
    public const string Daughter = "d";
    public const string Husband = "h";
    public const string Wife = "w";
    public const string GirlFriend = "g";
    public const string BoyFriend = "b";
}
