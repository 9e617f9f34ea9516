/*
 * InitGameResources counts a local variable from 0 to 7 and returns, changing no other state.
 */
using UnityEngine;


public class GameResourcesService
{
    public void InitGameResources()
    {
        int i = 0;
        while (i < 7)
        {
            i++;
        }
    }
}
