/*
 * Provides the shared window shell for the tools. It has a white header with a logo, title,
 * subtitle and a right-docked button strip, then a red-yellow stripe, a dark status bar with a
 * site link, and a Body panel that derived forms fill. Derived forms report progress through
 * Status and open child windows with ShowCentered, which also makes them the screenshot target.
 * Started with --kyshot=<png>, the form waits after it is shown, lets the subclass prepare through
 * PrepareShotAsync, copies the target window from the screen into a PNG and exits. KyAbout is the
 * modal about dialog, opened from the logo, the header button or F1.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ObleRio
{
    public class KyForm : Form
    {
        /// <summary>
        /// Fill panel with 12px padding that holds the derived form's content.
        /// </summary>
        protected readonly Panel Body;
        /// <summary>
        /// Docked right and sized to its contents, so buttons added by derived forms line up left
        /// of the about button.
        /// </summary>
        protected readonly FlowLayoutPanel HeaderButtons;
        readonly Label _status;
        readonly string _title, _subtitle, _aboutText;
        /// <summary>
        /// The window captured in screenshot mode; null means the form itself.
        /// </summary>
        protected Form ShotTarget;
        protected virtual void PrepareShot() { }
        /// <summary>
        /// The default async hook just runs PrepareShot, so a subclass can override either one.
        /// </summary>
        protected virtual System.Threading.Tasks.Task PrepareShotAsync() { PrepareShot(); return System.Threading.Tasks.Task.CompletedTask; }
        /// <summary>
        /// The form is shown before it is positioned so that f.Width and f.Height are final when
        /// centering. For example, a 1200-wide parent at Left 100 and a 600-wide child give 100 +
        /// (1200 − 600) / 2 = 400.
        /// </summary>
        protected void ShowCentered(Form f)
        {
            f.StartPosition = FormStartPosition.Manual;
            f.Show(this);
            f.Location = new Point(Left + (Width - f.Width) / 2, Top + (Height - f.Height) / 2);
            ShotTarget = f;
        }
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT { public int L, T, R, B; }
        [DllImport("dwmapi.dll")]
        private static extern int DwmGetWindowAttribute(IntPtr hwnd, int attr, out RECT rect, int size);
        public KyForm(string title, string subtitle, string aboutText)
        {
            _title = title; _subtitle = subtitle; _aboutText = aboutText;
            Text = title + " – ObleRio";
            Icon = Ky.AppIcon;
            Font = Ky.UiFont;
            BackColor = Ky.Back;
            AutoScaleMode = AutoScaleMode.Dpi;
            StartPosition = FormStartPosition.CenterScreen;
            MinimumSize = new Size(900, 600);
            Size = new Size(1200, 780);

            // Başlıq paneli.
            var head = new Panel { Dock = DockStyle.Top, Height = 68, BackColor = Color.White };
            var mark = new PictureBox
            {
                Image = Ky.Mark, SizeMode = PictureBoxSizeMode.Zoom, Size = new Size(48, 48),
                Location = new Point(14, 10), Cursor = Cursors.Hand
            };
            mark.Click += (s, e) => ShowAbout();
            var lblT = new Label { Text = title, Font = Ky.TitleFont, ForeColor = Ky.Dark, AutoSize = true, Location = new Point(70, 9) };
            var lblS = new Label { Text = subtitle, Font = Ky.SubFont, ForeColor = Ky.Gray, AutoSize = true, Location = new Point(72, 40) };
            HeaderButtons = new FlowLayoutPanel
            {
                Dock = DockStyle.Right, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
                WrapContents = false, Padding = new Padding(0, 18, 12, 0), BackColor = Color.White
            };
            HeaderButtons.Controls.Add(Ky.Btn("ObleRio haqqında", false, (s, e) => ShowAbout()));
            head.Controls.AddRange(new Control[] { HeaderButtons, mark, lblT, lblS });

            // Başlıq panelinin altında incə qırmızı-sarı zolaq.
            var stripe = new Panel { Dock = DockStyle.Top, Height = 4 };
            stripe.Paint += (s, e) =>
            {
                // The stripe is split at 62%: a width of 1000 gives 620px of red and 380px of
                // yellow.
                int split = stripe.Width * 62 / 100;
                using (var red = new SolidBrush(Ky.Red)) e.Graphics.FillRectangle(red, 0, 0, split, 4);
                using (var yellow = new SolidBrush(Ky.Yellow)) e.Graphics.FillRectangle(yellow, split, 0, stripe.Width - split, 4);
            };
            // Paint depends on the current width, so a resize must repaint the whole stripe or the
            // old split stays visible.
            stripe.Resize += (s, e) => stripe.Invalidate();

            // Status sətiri və sayt linki.
            var statusBar = new Panel { Dock = DockStyle.Bottom, Height = 28, BackColor = Ky.Dark };
            _status = new Label
            {
                Dock = DockStyle.Fill, ForeColor = Color.White,
                TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(10, 0, 0, 0), Text = "Hazırdır"
            };
            var lnk = new LinkLabel
            {
                Dock = DockStyle.Right, AutoSize = true, TextAlign = ContentAlignment.MiddleRight,
                Padding = new Padding(0, 6, 10, 0),
                Text = "ObleRio · 1C proqramlaşdırma və təhsil mərkəzi · oblerio.az",
                LinkColor = Ky.Yellow, ActiveLinkColor = Color.White, LinkBehavior = LinkBehavior.HoverUnderline
            };
            // Only the trailing site name is clickable; its start is the text length minus the
            // name's length.
            lnk.LinkArea = new LinkArea(lnk.Text.Length - "oblerio.az".Length, "oblerio.az".Length);
            lnk.LinkClicked += (s, e) => Ky.OpenUrl("https://oblerio.az");
            statusBar.Controls.Add(_status);
            statusBar.Controls.Add(lnk);

            // Sıra vacibdir: əvvəl Bottom, sonra Top (əks halda Fill pəncərənin ortasınadək boğazlayır).
            Body = new Panel { Dock = DockStyle.Fill, Padding = new Padding(12), BackColor = Ky.Back };

            // Docking is laid out in reverse order of addition, so statusBar docks first, then
            // head, then the stripe under it, and Body fills what remains.
            Controls.Add(Body);
            Controls.Add(stripe);
            Controls.Add(head);
            Controls.Add(statusBar);

            // KeyPreview lets F1 reach the form even while a child control has focus.
            KeyPreview = true;
            KeyDown += (s, e) => { if (e.KeyCode == Keys.F1) { ShowAbout(); e.Handled = true; } };

            // Şəkil çəkimi rejimi — form tam hazır olanda ekran təsviri saxla və çıx:
            //   <alet>.exe --kyshot=<png>  [--kyabout]   (--kyabout = eyni zamanda Haqqında dialoqu da açılır)
            string shot = Environment.GetCommandLineArgs().FirstOrDefault(a => a.StartsWith("--kyshot="));
            if (shot != null)
            {
                bool about = Environment.GetCommandLineArgs().Contains("--kyabout");
                Shown += async (s, e) =>
                {
                    // Fixed delays give layout and any loading time to finish. Exceptions from the
                    // preparation hook are swallowed so a capture still happens.
                    await System.Threading.Tasks.Task.Delay(1500);
                    try { await PrepareShotAsync(); } catch { }
                    await System.Threading.Tasks.Task.Delay(1500);
                    var target = ShotTarget ?? this;
                    // With --kyabout, the about dialog is opened modelessly and becomes the target
                    // instead of ShotTarget.
                    if (about) { var a = new KyAbout(_title, _subtitle, _aboutText); a.StartPosition = FormStartPosition.CenterParent; a.Show(this); target = a; await System.Threading.Tasks.Task.Delay(800); }
                    // CopyFromScreen copies whatever pixels are on screen, so the target is
                    // brought to the front and repainted first.
                    target.TopMost = true; target.Activate(); target.Refresh();
                    await System.Threading.Tasks.Task.Delay(600);
                    // If the DWM call fails (nonzero result), Bounds is used as it is.
                    var b = target.Bounds;
                    // DWM-in verdiyi qıraq görünməz sərhədi daxil etmir.
                    if (DwmGetWindowAttribute(target.Handle, 9 /*EXTENDED_FRAME_BOUNDS*/, out RECT rc, Marshal.SizeOf(typeof(RECT))) == 0)
                        b = Rectangle.FromLTRB(rc.L, rc.T, rc.R, rc.B);
                    using (var bmp = new Bitmap(b.Width, b.Height))
                    {
                        using (var g = Graphics.FromImage(bmp))
                            g.CopyFromScreen(b.Location, Point.Empty, b.Size);
                        // The file path is whatever follows the prefix; after saving, the whole
                        // application exits.
                        bmp.Save(shot.Substring("--kyshot=".Length), System.Drawing.Imaging.ImageFormat.Png);
                    }
                    Application.Exit();
                };
            }
        }

        /// <summary>
        /// Refresh repaints at once, so updates show even while long synchronous work blocks the UI
        /// thread.
        /// </summary>
        public string Status { get { return _status.Text; } set { _status.Text = value; _status.Refresh(); } }

        public void ShowAbout()
        {
            // Shown modally and disposed once it closes.
            using (var a = new KyAbout(_title, _subtitle, _aboutText)) a.ShowDialog(this);
        }
    }

    // ObleRio Haqqında pəncərəsi.
    public class KyAbout : Form
    {
        /// <summary>
        /// Builds an auto-sized fixed dialog. A single-column stack holds the logo beside the app
        /// texts, then a stripe, the descriptive labels and a button bar.
        /// </summary>
        public KyAbout(string app, string subtitle, string aboutApp)
        {
            Text = "ObleRio haqqında";
            Icon = Ky.AppIcon;
            Font = Ky.UiFont;
            BackColor = Color.White;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false; ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoScaleMode = AutoScaleMode.Dpi;
            AutoSize = true; AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(20);

            var stack = new TableLayoutPanel { ColumnCount = 1, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Location = new Point(20, 20) };

            var row = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Margin = new Padding(0) };
            var logo = new PictureBox { Image = Ky.Logo, SizeMode = PictureBoxSizeMode.Zoom, Size = new Size(200, 200), Margin = new Padding(0, 0, 16, 0) };
            var txt = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false, Margin = new Padding(0) };
            // MaximumSize with height 0 makes an auto-sized label wrap at w pixels and grow
            // downward.
            Label L(string t, Font fn, Color c, int w, Padding m) => new Label { Text = t, Font = fn, ForeColor = c, AutoSize = true, MaximumSize = new Size(w, 0), Margin = m };
            txt.Controls.Add(L(app, Ky.TitleFont, Ky.Dark, 424, new Padding(0, 4, 0, 2)));
            txt.Controls.Add(L("Versiya " + Ky.Version + " · pulsuz tətbiq", Ky.SubFont, Ky.Gray, 424, new Padding(2, 0, 0, 10)));
            txt.Controls.Add(L(aboutApp, Ky.UiFont, Ky.Dark, 424, new Padding(2, 0, 0, 0)));
            row.Controls.Add(logo, 0, 0);
            row.Controls.Add(txt, 1, 0);
            stack.Controls.Add(row);

            var sep = new Panel { Size = new Size(640, 3), Margin = new Padding(0, 14, 0, 10) };
            sep.Paint += (s, e) =>
            {
                using (var red = new SolidBrush(Ky.Red)) e.Graphics.FillRectangle(red, 0, 0, sep.Width * 62 / 100, 3);
                // Uses the same 62% red-yellow split as the header stripe.
                using (var yellow = new SolidBrush(Ky.Yellow)) e.Graphics.FillRectangle(yellow, sep.Width * 62 / 100, 0, sep.Width, 3);
            };
            stack.Controls.Add(sep);

            stack.Controls.Add(L("ObleRio – 1C proqramlaşdırma və təhsil mərkəzi", Ky.UiBold, Ky.Red, 640, new Padding(0, 0, 0, 6)));
            stack.Controls.Add(L("ObleRio Bakıda fəaliyyət göstərən komandadır: 1C proqramlaşdırma, sistem inteqrasiyası, n8n əsaslı biznes avtomatlaşdırması və 1C təlimləri (fərdi və korporativ kurslar) üzrə xidmət göstərir.", Ky.UiFont, Ky.Dark, 640, new Padding(0, 0, 0, 8)));
            stack.Controls.Add(L("oblerio.az saytında pulsuz 1C emalları, onlayn alətlər (əmək haqqı, kredit, ƏDV kalkulyatorları, QR Studio), 1C xətaları kataloqu, kurs proqramı və məqalələr var. Bu tətbiq ObleRio tərəfindən pulsuz paylanır.", Ky.UiFont, Ky.Dark, 640, new Padding(0, 0, 0, 8)));
            stack.Controls.Add(L("Sayt: oblerio.az   ·   Telefon: +994 00 000 00 00", Ky.UiFont, Ky.Gray, 640, new Padding(0, 0, 0, 12)));

            // The RightToLeft flow puts the first-added Close button at the right edge and the
            // site button to its left.
            var bar = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Size = new Size(640, 40), Margin = new Padding(0) };
            var close = Ky.Btn("Bağla", false, (s, e) => Close());
            var site = Ky.Btn("oblerio.az saytına keç", true, (s, e) => Ky.OpenUrl("https://oblerio.az"));
            bar.Controls.Add(close);
            bar.Controls.Add(site);
            stack.Controls.Add(bar);

            // Both Enter and Esc close the dialog.
            AcceptButton = close; CancelButton = close;
            Controls.Add(stack);
        }
    }
}
