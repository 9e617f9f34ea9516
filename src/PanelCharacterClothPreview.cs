/*
 * Shows a character's default image set in a given cloth. Init creates the image item once, Show
 * takes the character ID and cloth ID from args, and UnInit disposes of the item.
 */
using UnityEngine;

public class PanelCharacterClothPreview : PanelBase
{
    CharacterImageItem ImageItem;
    public override void Init( params object[] args )
    {
        ImageItem = CharacterImageItem.Get(transform.Find("root/Image"), 0.7f);
    }

    public override void Show( params object[] args )
    {
        int id = (int)args[0];
        string clothID = (string)args[1];
        ImageItem.SetCharacterImageSet(CharacterImageSet.GetDefault(id), clothID, 18 , true);
    }

    public override void Refresh( params object[] args )
    {
       
    }

    public override void Hide()
    {
       
    }

    public override void UnInit()
    {
        ImageItem.Dispose();
    }

   
}
