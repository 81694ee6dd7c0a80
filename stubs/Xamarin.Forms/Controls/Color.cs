// Stand-in for Xamarin.Forms, written from this project's calls: Color (named colours, FromHex, ==).
using System;
using System.Globalization;

namespace Xamarin.Forms
{
    /// <summary>
    /// R, G, B and A are fractions from 0 to 1, and Default is a marker with -1 channels that
    /// equals only another Default.
    /// </summary>
    public struct Color
    {
        readonly bool _isDefault;

        public Color(double r, double g, double b, double a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
            _isDefault = false;
        }

        public Color(double r, double g, double b) : this(r, g, b, 1)
        {
        }

        Color(bool isDefault) : this(-1, -1, -1, -1)
        {
            _isDefault = isDefault;
        }

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }
        public bool IsDefault => _isDefault;

        static Color FromRgba(int r, int g, int b, int a)
        {
            return new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
        }

        // #RGB, #ARGB, #RRGGBB, #AARRGGBB
        public static Color FromHex(string hex)
        {
            hex = hex.Trim().TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
            {
                var expanded = "";
                foreach (var c in hex)
                    expanded += new string(c, 2);
                hex = expanded;
            }
            if (hex.Length == 6)
                hex = "FF" + hex;
            if (hex.Length != 8)
                return Default;
            // uint.Parse throws FormatException on a non-hex character, while Xamarin.Forms reads
            // such a digit as 0.
            uint v = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return FromRgba((int)((v >> 16) & 0xFF), (int)((v >> 8) & 0xFF), (int)(v & 0xFF), (int)(v >> 24));
        }

        public string ToHex()
        {
            if (_isDefault)
                return "Default";
            int To255(double d) => (int)Math.Round(d * 255);
            return A >= 1
                ? $"#{To255(R):X2}{To255(G):X2}{To255(B):X2}"
                : $"#{To255(A):X2}{To255(R):X2}{To255(G):X2}{To255(B):X2}";
        }

        /// <summary>
        /// Gives the hex string, unlike Xamarin.Forms, whose ToString lists A, R, G, B, hue,
        /// saturation and luminosity.
        /// </summary>
        public override string ToString()
        {
            return ToHex();
        }

        public override bool Equals(object obj)
        {
            return obj is Color other && this == other;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(R, G, B, A, _isDefault);
        }

        public static bool operator ==(Color color1, Color color2)
        {
            if (color1._isDefault || color2._isDefault)
                return color1._isDefault == color2._isDefault;
            return color1.R == color2.R && color1.G == color2.G && color1.B == color2.B && color1.A == color2.A;
        }

        public static bool operator !=(Color color1, Color color2)
        {
            return !(color1 == color2);
        }

        public static readonly Color Default = new Color(true);
        public static readonly Color Transparent = new Color(1, 1, 1, 0);
        public static readonly Color Black = FromHex("#000000");
        public static readonly Color White = FromHex("#FFFFFF");
        public static readonly Color Red = FromHex("#FF0000");
        public static readonly Color DarkGray = FromHex("#A9A9A9");
        public static readonly Color MediumSeaGreen = FromHex("#3CB371");
    }
}
