namespace PrireNia.Dashboard.ViewModels.ListItems
{
    /// <summary>
    /// An entry of the lock screen delay list: its text and its delay in minutes.
    /// </summary>
    public class LockScreenDelayVm
    {
        public LockScreenDelayVm(string text, int value)
        {
            Text = text;
            Value = value;
        }

        public string Text { get; }

        public int Value { get; }

        public override string ToString() => Text;
    }
}
