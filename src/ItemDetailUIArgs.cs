/*
 * Keeps a static stack of ItemDetailUIArgs objects for reuse. Get pops the most recently recycled
 * one, or builds a fresh one with ChrID -1 and an empty Tips list when the stack is empty. Recycle
 * clears every field back to those defaults before pushing, so a reused object carries no earlier
 * item.
 */
using System.Collections.Generic;

public class ItemDetailUIArgs
{
    public int     ChrID;
    public ItemInfo Info;
    public ItemData Item;
    public bool      EnableAltKey;
    public List<string> Tips;
    
    
    private static List<ItemDetailUIArgs> m_ArgsList = new List<ItemDetailUIArgs>();
    
    public static ItemDetailUIArgs Get()
    {
        if (m_ArgsList.Count == 0)
        {
            return new ItemDetailUIArgs() {ChrID = -1, Tips = new List<string>()};
        }
        
        var args = m_ArgsList[m_ArgsList.Count - 1];
        m_ArgsList.RemoveAt(m_ArgsList.Count - 1);
        return args;
    }

    public static void Recycle(ItemDetailUIArgs args)
    {
        args.Reset();
        m_ArgsList.Add(args);
    }

    public void Reset()
    {
        ChrID = -1;
        EnableAltKey = false;
        Info = null;
        Item = null;
        Tips.Clear();
    }
}
