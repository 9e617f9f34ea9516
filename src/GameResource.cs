/*
 * Plain holder pairing a resource type with an amount; the constructor leaves both name fields
 * unset.
 */
using UnityEngine;

public class GameResource
{
    public GameResourceType type;
    public string name;
    public int nameID;
    public int amount;

    public GameResource(GameResourceType type,int amount)
    {
        this.type = type;
        this.amount = amount;
    }
}
