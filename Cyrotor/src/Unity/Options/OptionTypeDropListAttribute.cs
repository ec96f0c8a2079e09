namespace Cyrotor.Unity.Options
{
    /// <summary>
    /// An option chosen among items (its property reads and takes the item's text).
    /// </summary>
    public class OptionTypeDropListAttribute : OptionTypeAttribute
    {
        private string[] items;

        public OptionTypeDropListAttribute(string title, string[] items)
            : base(title)
        {
            this.items = items;
        }

        public virtual string[] Items
        {
            get { return this.items ?? new string[0]; }
            set { this.items = value; }
        }
    }
}
