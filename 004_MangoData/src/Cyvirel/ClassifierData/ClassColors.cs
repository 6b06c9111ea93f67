/*
 * Pairs class names with drawing colors in one list and finds a list position by name or by color.
 * The static constructor fills Colors once, before first use. It splits the name text on
 * whitespace and pairs each name with the color at the same index. IndexOf then searches that
 * list, and the erase and special colors are kept separately.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Cyvirel.ClassifierData {
    public static class ClassColors
    {
        public class ColorInfo
        {
            public ColorInfo(string colorName, Color appColor)
            {
                _Name = colorName;
                _Color = appColor;
            }
            
            public string Name => _Name;
            public Color Color => _Color;

            private readonly string _Name;
            /// <summary>
            /// The Empty default never shows, since the only constructor always overwrites it.
            /// </summary>
            private readonly Color _Color = Color.Empty;
        }

        public static readonly List<ColorInfo> Colors;

        static ClassColors()
        {
            // Length of names should match the length of colors
            var names = d.ju(-1230558558).Split(null);
            var colors = new System.Drawing.Color[]
            {
                System.Drawing.Color.Red, System.Drawing.Color.Lime,
                System.Drawing.Color.Blue, System.Drawing.Color.Yellow,
                System.Drawing.Color.Cyan, System.Drawing.Color.Magenta,
                System.Drawing.Color.Brown, System.Drawing.Color.Pink,
                System.Drawing.Color.White, System.Drawing.Color.Gray
            };

            Colors = new List<ColorInfo>();
            for (var i = 0; i < names.Length; i++)
            {
                var color = new ColorInfo(names[i], colors[i]);
                Colors.Add(color);
            }
        }

        public static System.Drawing.Color EraseColor
        {
            get
            {
                return System.Drawing.Color.Gray;
            }
        }

        public static List<System.Drawing.Color> SpecialColors
        {
            get
            {
                // A new list is built on each call, so callers may change it freely; Gray is also
                // the last entry of Colors.
                return new List<System.Drawing.Color> { EraseColor, System.Drawing.Color.Green };
            }
        }

        public static int IndexOf(string colorName)
        {
            // Exact, case-sensitive match; returns -1 when no name matches and the first index
            // when names repeat.
            return Colors.FindIndex(colorItem => colorItem.Name == colorName);
        }

        public static int IndexOf(System.Drawing.Color appColor)
        {
            // Color equality also compares name and known-color state, so Color.FromArgb(255, 0,
            // 0) does not match the Red entry and yields -1.
            return Colors.FindIndex(colorItem => colorItem.Color == appColor);
        }
    }
}
