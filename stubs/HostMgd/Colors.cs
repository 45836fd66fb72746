// Stand-in for the CAD host's API: an entity colour, known by the name it prints with.
namespace Teigha.Colors
{
    public enum ColorMethod
    {
        ByLayer,
        ByColor,
        ByAci
    }

    public sealed record Color
    {
        readonly string name;

        Color(string name)
        {
            this.name = name;
        }

        internal static readonly Color ByLayer = new Color("ByLayer");

        public static Color FromRgb(byte red, byte green, byte blue)
        {
            return new Color($"rgb {red},{green},{blue}");
        }

        public static Color FromColorIndex(ColorMethod method, short index)
        {
            return new Color(method == ColorMethod.ByAci ? $"aci {index}" : method.ToString());
        }

        public override string ToString()
        {
            return name;
        }
    }
}
