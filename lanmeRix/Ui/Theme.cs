/*
 * Holds the launcher's colours and hands out fonts from a cache, falling back to generic families
 * when preferred ones are missing. Also provides the DPI scale, colour blending, a
 * rounded-rectangle path and a shortened-path helper. The screen scale and the installed font list
 * are each read once on first use. Font objects are shared between callers for the life of the
 * process.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace lanmeRix.Ui
{
    // The launcher's one dark theme: colours, fonts (kept and reused) and drawing helpers.
    static class Theme
    {
        public static readonly Color Background = Color.FromArgb(16, 20, 24);
        public static readonly Color Surface = Color.FromArgb(23, 28, 34);
        public static readonly Color SurfaceRaised = Color.FromArgb(33, 40, 48);
        public static readonly Color Border = Color.FromArgb(44, 52, 62);
        public static readonly Color BorderStrong = Color.FromArgb(66, 76, 88);
        public static readonly Color Text = Color.FromArgb(232, 236, 240);
        public static readonly Color TextMuted = Color.FromArgb(160, 170, 182);
        public static readonly Color TextDim = Color.FromArgb(112, 122, 134);
        public static readonly Color Accent = Color.FromArgb(46, 230, 200);
        public static readonly Color AccentText = Color.FromArgb(128, 245, 224);
        public static readonly Color Neutral = Color.FromArgb(140, 150, 162);
        public static readonly Color Success = Color.FromArgb(61, 220, 132);
        public static readonly Color Warning = Color.FromArgb(245, 185, 66);
        public static readonly Color Error = Color.FromArgb(255, 92, 108);

        /// <summary>
        /// Cached fonts are shared by every control and never removed, so no caller may dispose
        /// one.
        /// </summary>
        static readonly Dictionary<string, Font> fonts = new Dictionary<string, Font>();
        /// <summary>
        /// Filled on the first Installed call; fonts installed later are not seen.
        /// </summary>
        static HashSet<string> installedFamilies;
        /// <summary>
        /// Zero means the scale has not been read yet.
        /// </summary>
        static float scaleFactor;

        // The screen's DPI / 96, read once.
        public static float ScaleFactor
        {
            get
            {
                // Uses the screen's device context. For example, DpiX 144 gives 1.5.
                if (scaleFactor == 0f)
                    using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
                        scaleFactor = graphics.DpiX / 96f;
                return scaleFactor;
            }
        }

        public static Font Font(float size, FontStyle style = FontStyle.Regular)
        {
            // Without Segoe UI, the generic sans-serif family is used.
            return Get(Installed("Segoe UI") ? "Segoe UI" : FontFamily.GenericSansSerif.Name, size, style);
        }

        public static Font SemiboldFont(float size)
        {
            // Without the Semibold family, regular Segoe UI or its fallback in bold stands in.
            return Installed("Segoe UI Semibold") ? Get("Segoe UI Semibold", size, FontStyle.Regular)
                : Font(size, FontStyle.Bold);
        }

        public static Font MonoFont(float size, FontStyle style)
        {
            return Get(Installed("Consolas") ? "Consolas" : FontFamily.GenericMonospace.Name, size, style);
        }

        // Null when the icon font isn't installed: callers then draw without icons.
        public static Font IconFont(float size)
        {
            return Installed("Segoe MDL2 Assets") ? Get("Segoe MDL2 Assets", size, FontStyle.Regular) : null;
        }

        static bool Installed(string family)
        {
            if (installedFamilies == null)
                installedFamilies = new HashSet<string>(FontFamily.Families.Select(f => f.Name));
            return installedFamilies.Contains(family);
        }

        static Font Get(string family, float size, FontStyle style)
        {
            // For example, "Segoe UI|9.5|Regular"; every distinct size or style adds one entry.
            string key = family + "|" + size + "|" + style;
            Font font;
            if (!fonts.TryGetValue(key, out font))
            {
                font = new Font(family, size, style);
                fonts.Add(key, font);
            }
            return font;
        }

        // amount 0 gives a, 1 gives b.
        public static Color Blend(Color a, Color b, float amount)
        {
            // Channels are truncated. For example, black and white at 0.5 give 127 per channel. An
            // amount outside 0 to 1 can leave 0 to 255, and FromArgb then throws.
            return Color.FromArgb(
                (int)(a.A + (b.A - a.A) * amount),
                (int)(a.R + (b.R - a.R) * amount),
                (int)(a.G + (b.G - a.G) * amount),
                (int)(a.B + (b.B - a.B) * amount));
        }

        public static Color WithAlpha(Color color, int alpha)
        {
            // Keeps the colour's RGB and replaces only its alpha.
            return Color.FromArgb(alpha, color);
        }

        public static GraphicsPath RoundedRectangle(RectangleF rect, float radius)
        {
            // Clamping the diameter keeps the arcs inside small rectangles. A radius of half the
            // height gives a pill shape, for example height 20 with radius 10.
            float diameter = Math.Min(radius * 2f, Math.Min(rect.Width, rect.Height));
            GraphicsPath path = new GraphicsPath();
            path.AddArc(rect.Left, rect.Top, diameter, diameter, 180f, 90f);
            path.AddArc(rect.Right - diameter, rect.Top, diameter, diameter, 270f, 90f);
            path.AddArc(rect.Right - diameter, rect.Bottom - diameter, diameter, diameter, 0f, 90f);
            path.AddArc(rect.Left, rect.Bottom - diameter, diameter, diameter, 90f, 90f);
            path.CloseFigure();
            return path;
        }

        // A path shortened for a label: the local application data folder reads %LocalAppData%.
        public static string ShortPath(string path)
        {
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // An empty folder path leaves the path unchanged; the match ignores case.
            return local.Length > 0 && path.StartsWith(local, StringComparison.OrdinalIgnoreCase)
                ? "%LocalAppData%" + path.Substring(local.Length)
                : path;
        }
    }
}
