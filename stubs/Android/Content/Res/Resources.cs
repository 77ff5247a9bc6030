// Stand-in: Android.Content.Res.Resources (the app's compiled resource values; colours only).
namespace Android.Content.Res
{
    using System.Collections.Generic;
    using Android.Graphics;

    public class Resources
    {
        private static readonly Dictionary<int, int> colors = new Dictionary<int, int>();

        internal Resources()
        {
        }

        /// <summary>
        /// Stand-in for the app package's compiled values: the app's generated Resource class registers each
        /// colour from its res/values when its assembly loads.
        /// </summary>
        public static void RegisterColor(int id, int argb)
        {
            colors[id] = argb;
        }

        public Color GetColor(int id)
        {
            if (!colors.TryGetValue(id, out var argb))
            {
                throw new KeyNotFoundException("No colour resource 0x" + id.ToString("x8") + ".");
            }

            return new Color(argb);
        }
    }
}
