namespace Common.Core.Model
{
    /// <summary>
    /// A user offered by the user pickers, shown as an avatar with a name.
    /// </summary>
    public class User
    {
        public string Name { get; set; }

        /// <summary>
        /// Avatar background colour, as a hex string.
        /// </summary>
        public string Color { get; set; }

        public string PhotoUrl { get; set; }
    }
}
