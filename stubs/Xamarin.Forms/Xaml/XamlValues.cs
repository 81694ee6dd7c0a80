// Stand-in for Xamarin.Forms (Xamarin.Forms.Xaml), written from this project's calls: the conversions of XAML
// literal values to property types (colours, Thickness, LayoutOptions, GridLength, named font sizes, enums and
// flags, ImageSource, Rectangle bounds, Keyboard, numbers, bool, TimeSpan, Type, OnPlatform<T>).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms.Xaml
{
    internal static class XamlValues
    {
        // Named font sizes as Android renders them (Device.GetNamedSize).
        private static readonly Dictionary<string, double> NamedSizes = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase)
        {
            { "Default", 14 }, { "Micro", 10 }, { "Small", 14 }, { "Medium", 17 }, { "Large", 22 }
        };

        // Colour names the XAML files use, for those Color does not declare as static members.
        private static readonly Dictionary<string, string> NamedColors = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "White", "#FFFFFF" }, { "Black", "#000000" }, { "Red", "#FF0000" }, { "Transparent", "#00FFFFFF" },
            { "DarkGray", "#A9A9A9" }, { "MediumSeaGreen", "#3CB371" }
        };

        // Converts a XAML value (a literal string, or an object a markup extension or an element produced) to the
        // type of the member it is assigned to. typeResolver turns a type name into a Type (for Type members).
        public static object Convert(object value, Type target, Func<string, Type> typeResolver)
        {
            if (value == null || target == null)
                return value;
            Type valueType = value.GetType();
            if (valueType.IsGenericType && valueType.GetGenericTypeDefinition() == typeof(OnPlatform<>))
            {
                value = valueType.GetMethod("op_Implicit").Invoke(null, new[] { value });
                if (value == null)
                    return null;
                valueType = value.GetType();
            }
            Type type = Nullable.GetUnderlyingType(target) ?? target;
            if (type.IsInstanceOfType(value))
                return value;
            if (value is string text)
                return FromString(text, type, typeResolver);
            if (value is IConvertible && (type.IsPrimitive || type == typeof(decimal)))
                return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            MethodInfo implicitOp = FindImplicit(type, valueType) ?? FindImplicit(valueType, valueType, type);
            if (implicitOp != null)
                return implicitOp.Invoke(null, new[] { value });
            throw new InvalidOperationException($"Cannot convert {valueType.Name} to {type.Name}");
        }

        private static object FromString(string text, Type type, Func<string, Type> typeResolver)
        {
            string s = text.Trim();
            if (type == typeof(object))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, s, true);
            if (type == typeof(bool))
                return bool.Parse(s);
            if (type == typeof(double) || type == typeof(float))
            {
                // Named sizes are accepted here for every double or float member, and each name
                // has one fixed value, while Xamarin.Forms resolves them only for font-size
                // properties, through its font-size converter, and the size depends on the
                // platform and the element.
                if (NamedSizes.TryGetValue(s, out double size))
                    return System.Convert.ChangeType(size, type);
                return System.Convert.ChangeType(double.Parse(s, CultureInfo.InvariantCulture), type);
            }
            if (type.IsPrimitive || type == typeof(decimal))
                return System.Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
            if (type == typeof(TimeSpan))
                return TimeSpan.Parse(s, CultureInfo.InvariantCulture);
            if (type == typeof(Type))
                return typeResolver(s);
            if (type == typeof(Uri))
                return new Uri(s, UriKind.RelativeOrAbsolute);
            if (type == typeof(Color))
            {
                if (s.StartsWith("#"))
                    return Color.FromHex(s);
                return StaticMember(type, s) ?? (NamedColors.TryGetValue(s, out string hex) ? Color.FromHex(hex) : Fail(s, type));
            }
            if (type == typeof(Thickness))
            {
                double[] n = Numbers(s);
                if (n.Length == 1)
                    return new Thickness(n[0]);
                if (n.Length == 2)
                    return new Thickness(n[0], n[1]);
                if (n.Length == 4)
                    return new Thickness(n[0], n[1], n[2], n[3]);
                return Fail(s, type);
            }
            if (type == typeof(GridLength))
            {
                if (s.Equals("Auto", StringComparison.OrdinalIgnoreCase))
                    return GridLength.Auto;
                if (s.EndsWith("*"))
                {
                    string factor = s.Substring(0, s.Length - 1).Trim();
                    return new GridLength(factor.Length == 0 ? 1 : double.Parse(factor, CultureInfo.InvariantCulture), GridUnitType.Star);
                }
                return new GridLength(double.Parse(s, CultureInfo.InvariantCulture));
            }
            if (type == typeof(Rectangle))
            {
                double[] n = Numbers(s);
                return n.Length == 4 ? new Rectangle(n[0], n[1], n[2], n[3]) : Fail(s, type);
            }
            if (type.IsAssignableFrom(typeof(List<string>)))
                return s.Split(',').Select(p => p.Trim()).ToList();
            MethodInfo implicitOp = FindImplicit(type, typeof(string));
            if (implicitOp != null)
                return implicitOp.Invoke(null, new object[] { text });
            // This branch treats every remaining string as a file name, whereas Xamarin.Forms'
            // image source conversion gives a URI image source for an absolute URI that is not a
            // file URI.
            if (type == typeof(ImageSource))
                return ImageSource.FromFile(s);
            // LayoutOptions, Keyboard and the like: a static member of the type named as the literal.
            return StaticMember(type, s) ?? Fail(s, type);
        }

        private static double[] Numbers(string s)
        {
            return s.Split(',').Select(p => double.Parse(p.Trim(), CultureInfo.InvariantCulture)).ToArray();
        }

        private static object StaticMember(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase | BindingFlags.FlattenHierarchy;
            FieldInfo field = type.GetField(name, flags);
            if (field != null && type.IsAssignableFrom(field.FieldType))
                return field.GetValue(null);
            PropertyInfo property = type.GetProperty(name, flags);
            if (property != null && type.IsAssignableFrom(property.PropertyType) && property.GetIndexParameters().Length == 0)
                return property.GetValue(null);
            return null;
        }

        private static MethodInfo FindImplicit(Type declaring, Type from, Type to = null)
        {
            return declaring.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "op_Implicit" && (to == null ? declaring.IsAssignableFrom(m.ReturnType) : to.IsAssignableFrom(m.ReturnType))
                    && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));
        }

        private static object Fail(string s, Type type)
        {
            throw new FormatException($"Cannot convert \"{s}\" to {type.Name}");
        }
    }
}
