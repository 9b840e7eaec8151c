namespace PrireNia.Dashboard.Views
{
    /// <summary>
    /// A view that a dialog's commands can close; each dialog window passes itself.
    /// </summary>
    public interface ICloseable
    {
        void Close();
    }
}
