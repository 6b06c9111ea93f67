// Stands in for WPF's PresentationCore assembly, which Mono does not have, so that the alignment
// program's view models, which colour their status texts with brushes, run in the test suite under
// Mono. Only the brushes they use are here; Mono binds this unsigned assembly to the references that
// name PresentationCore 4.0.0.0. It is copied beside the tests only, never beside the program.
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows.Media
{
    /// <summary>An sRGB colour with alpha.</summary>
    public struct Color
    {
        public byte A { get; private set; }
        public byte R { get; private set; }
        public byte G { get; private set; }
        public byte B { get; private set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };

        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    public abstract class Brush
    {
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; }

        public override string ToString() => Color.ToString();
    }

    /// <summary>The named brushes (each one shared instance, with WPF's colour values).</summary>
    public static class Brushes
    {
        public static SolidColorBrush Black { get; } = Named(0xFF000000);
        public static SolidColorBrush White { get; } = Named(0xFFFFFFFF);
        public static SolidColorBrush Red { get; } = Named(0xFFFF0000);
        public static SolidColorBrush Green { get; } = Named(0xFF008000);
        public static SolidColorBrush IndianRed { get; } = Named(0xFFCD5C5C);
        public static SolidColorBrush YellowGreen { get; } = Named(0xFF9ACD32);

        private static SolidColorBrush Named(uint argb) =>
            new SolidColorBrush(Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
    }
}
