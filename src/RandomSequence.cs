/*
 * Deals the items of a copied list in shuffled order and reshuffles after every item has been
 * returned once. Nothing repeats within a pass, though the same item may appear on both sides of a
 * pass boundary. Before Init, or with no items, GetNext returns default.
 */
using System.Collections.Generic;
using System.Linq;

public class RandomSequence<T>
{
    public List<T> Datas;
    public int CurrentIndex;

    public void Init(List<T> datas)
    {
        if (Datas == null)
        {
            Datas = new List<T>(datas);
        }
        else
        {
            Datas.Clear();
            Datas.AddRange(datas);
        }
        CurrentIndex = 0;
        Datas.RandomSort();
    }

    public T GetNext()
    {
        if (Datas == null || Datas.Count == 0)
            return default;
        var val = Datas[CurrentIndex];
        CurrentIndex++;
        if (CurrentIndex >= Datas.Count)
        {
            CurrentIndex = 0;
            Datas.RandomSort();
        }
        return val;
    }
}
