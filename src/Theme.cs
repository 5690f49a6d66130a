using System.Drawing;

namespace SystemOptimizerV8
{
    /// <summary>
    /// The premium dark-blue palette: Bg is the #071b2e of the HTML report, Blue the ring of the
    /// scan button.
    /// </summary>
    public static class Theme
    {
        public static readonly Color Bg = Color.FromArgb(7, 27, 46);
        public static readonly Color Sidebar = Color.FromArgb(4, 18, 33);
        public static readonly Color Top = Color.FromArgb(5, 22, 39);
        public static readonly Color Active = Color.FromArgb(0, 110, 200);
        public static readonly Color Orange = Color.FromArgb(255, 140, 26);
        public static readonly Color Green = Color.FromArgb(22, 190, 120);
        public static readonly Color Blue = Color.FromArgb(0, 170, 255);
        public static readonly Color Card = Color.FromArgb(10, 38, 64);
        public static readonly Color Card2 = Color.FromArgb(13, 50, 84);
        public static readonly Color Border = Color.FromArgb(30, 80, 125);
    }
}
