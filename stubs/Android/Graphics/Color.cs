// Stand-in: Android.Graphics.Color (a packed ARGB colour).
namespace Android.Graphics
{
    /// <summary>
    /// Lacks the named colours and factory methods of Xamarin.Android's Color.
    /// </summary>
    public struct Color
    {
        private readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public byte A => (byte)((argb >> 24) & 0xFF);

        public byte R => (byte)((argb >> 16) & 0xFF);

        public byte G => (byte)((argb >> 8) & 0xFF);

        public byte B => (byte)(argb & 0xFF);

        public int ToArgb()
        {
            return argb;
        }

        public static implicit operator int(Color color)
        {
            return color.argb;
        }

        public override string ToString()
        {
            return "#" + ((uint)argb).ToString("X8");
        }
    }
}
