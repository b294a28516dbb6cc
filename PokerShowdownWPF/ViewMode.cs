namespace PokerShowdown_WPF
{
    /// <summary>
    /// A period the statistics are grouped by; Value selects it, Description is shown.
    /// </summary>
    public class ViewMode
    {
        public ViewMode(int value, string description)
        {
            Value = value;
            Description = description;
        }

        public int Value { get; private set; }
        public string Description { get; private set; }

        public override string ToString()
        {
            return Description;
        }
    }
}
