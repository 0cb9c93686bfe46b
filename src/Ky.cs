/*
 * Holds the shared look of the ObleRio tools: a colour palette, fonts, an embedded icon and image,
 * the assembly version, and a flat-button factory. All fields are static readonly, so they are
 * created once, on first use of Ky, by reading the "ky.ico" and "ky.png" manifest resources. Btn
 * gives a primary button a red background with bold white text, and a secondary one a white
 * background with dark text and a gray border.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace ObleRio
{
    // ObleRio alətlərinin ortaq görünüşü: rənglər, şriftlər, şəkillər və düymə.
    public static class Ky
    {
        public static readonly Color Back = Color.FromArgb(244, 245, 247), Dark = Color.FromArgb(34, 40, 49),
            Gray = Color.FromArgb(110, 117, 128), Red = Color.FromArgb(200, 30, 45), Yellow = Color.FromArgb(250, 196, 40);
        public static readonly Font UiFont = new Font("Segoe UI", 9.75f), UiBold = new Font("Segoe UI", 9.75f, FontStyle.Bold),
            TitleFont = new Font("Segoe UI", 18f, FontStyle.Bold), SubFont = new Font("Segoe UI", 9f);
        // Şəkillər assemblyyə gömülüdür (src/art); axın şəklin ömrü boyu açıq qalmalıdır.
        public static readonly Icon AppIcon = new Icon(typeof(Ky).Assembly.GetManifestResourceStream("ky.ico"));
        /// <summary>
        /// Each Art call opens its own resource stream, so Mark and Logo are separate Image
        /// objects.
        /// </summary>
        public static readonly Image Mark = Art(), Logo = Art();
        public static readonly string Version = typeof(Ky).Assembly.GetName().Version.ToString(3);

        static Image Art() => Image.FromStream(typeof(Ky).Assembly.GetManifestResourceStream("ky.png"));

        public static Button Btn(string text, bool primary, EventHandler click)
        {
            var b = new Button
            {
                Text = text, AutoSize = true, FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand, Padding = new Padding(8, 2, 8, 2),
                Font = primary ? UiBold : UiFont, BackColor = primary ? Red : Color.White, ForeColor = primary ? Color.White : Dark
            };
            b.FlatAppearance.BorderColor = primary ? Red : Gray;
            // The handler is attached exactly as given; callers such as JurnalForm pass lambdas.
            b.Click += click;
            return b;
        }

        /// <summary>
        /// Only Win32Exception is swallowed; any other exception from Process.Start propagates.
        /// </summary>
        public static void OpenUrl(string url)
        {
            // Brauzer açıla bilmirsə (məs. Mono-da), pəncərə olduğu kimi qalır.
            try { Process.Start(url); } catch (System.ComponentModel.Win32Exception) { }
        }
    }
}
