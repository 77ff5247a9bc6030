namespace Common.Core.Model
{
    /// <summary>
    /// A user's contact record, asked for by login.
    /// </summary>
    public class Contact
    {
        public Contact(string login)
        {
            Login = login;
        }

        public string Login { get; set; }

        /// <summary>
        /// File code of the user's photo.
        /// </summary>
        public string PhotoName { get; set; }
    }
}
