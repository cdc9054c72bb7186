using System.Diagnostics;

namespace Plugin.BravoRia.Abstractions
{
    /// <summary>
    /// Debug log of the library. The id, where given, tells apart the lines of one instance.
    /// </summary>
    public static class MPosDebug
    {
        public static void WriteLine(string message)
        {
            Debug.WriteLine(message);
        }

        public static void WriteLine(string message, string id)
        {
            Debug.WriteLine("[" + id + "] " + message);
        }
    }

    public static class MPosCommandBytes
    {
        public const byte ESC = 0x1B;
        public const byte GS = 0x1D;
    }

    /// <summary>
    /// Text attributes of the receipt printer's printText. Width and Height are the GS ! size
    /// steps (0 = normal size); CodePage is a Windows code page number (an MPosCodePage value).
    /// </summary>
    public class MPosFontAttribute
    {
        public MPosAlignment Alignment { get; set; } = MPosAlignment.LEFT;

        public MPosFontType FontType { get; set; } = MPosFontType.ANK_FONTA;

        public bool Bold { get; set; }

        public MPosFontUnderline Underline { get; set; }

        public bool Reverse { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public int CodePage { get; set; } = (int)MPosCodePage.PC437;
    }
}
