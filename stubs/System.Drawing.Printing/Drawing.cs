// Stands in for System.Drawing.Font, Brush, Brushes and Graphics (System.Drawing.Common) as the USB printing calls them.
using System.Text;

namespace System.Drawing
{
    /// <summary>
    /// A font by family name and size in points; the printed text does not depend on it. It holds
    /// no system handle, so disposing it releases nothing.
    /// </summary>
    public sealed record Font(string Name, float Size) : IDisposable
    {
        public void Dispose() { }
    }

    /// <summary>
    /// A brush of one colour; the printed text does not depend on it.
    /// </summary>
    public sealed record Brush(Color Color);

    /// <summary>
    /// The predefined brushes.
    /// </summary>
    public static class Brushes
    {
        public static Brush Black { get; } = new Brush(Color.Black);
    }

    /// <summary>
    /// The drawing surface of a printed page. Text drawn on it goes to the page's text, one line per
    /// DrawString call, in the order of the calls.
    /// </summary>
    public sealed class Graphics
    {
        private readonly StringBuilder _text;

        internal Graphics(StringBuilder text)
        {
            _text = text;
        }

        public void DrawString(string s, Font font, Brush brush, float x, float y)
        {
            _text.Append(s).Append('\n');
        }
    }
}
