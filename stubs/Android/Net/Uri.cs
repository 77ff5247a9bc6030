// Stand-in: Android.Net.Uri (a parsed URI; like Android's, Parse never throws).
namespace Android.Net
{
    public class Uri
    {
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
            if (System.Uri.TryCreate(text, System.UriKind.Absolute, out var parsed))
            {
                Scheme = parsed.Scheme;
                Host = parsed.Host;
            }
        }

        public string Scheme { get; }

        public string Host { get; }

        /// <summary>
        /// A null string gives a Uri here, whereas Android's Parse throws.
        /// </summary>
        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return text;
        }
    }
}
