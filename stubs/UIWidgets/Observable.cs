// Stand-in for the UIWidgets library: change notification for the data that widgets show.
namespace UIWidgets
{
    public delegate void OnChange();

    /// <summary>Data that tells its observers when it changes.</summary>
    public interface IObservable
    {
        event OnChange OnChange;
    }
}
