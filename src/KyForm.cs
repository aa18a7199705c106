/*
 * Builds a branded Windows Forms frame that derived forms fill through the protected Body panel
 * and the header button strip. The frame has a white header, a two-colour stripe, a dark bottom
 * bar with the status text and a site link, and a modal about dialog that opens from the logo, a
 * header button or F1. When the command line carries a --kyshot= argument, the frame also runs an
 * automated capture once it is shown. It waits, lets the subclass prepare content through
 * PrepareShotAsync, optionally opens the about dialog, saves the chosen window as a PNG and exits.
 * Subclasses steer the capture by overriding PrepareShot or PrepareShotAsync and by setting
 * ShotTarget, which ShowCentered does for them.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ObleRio
{
    /// <summary>
    /// ObleRio brend çərçivəsi: ağ başlıq (loqo + ad + imza zolağı),
    /// aşağıda status və sayt keçidi zolağı. "ObleRio haqqında" pəncərəsi.
    /// </summary>
    public class KyForm : Form
    {
        protected readonly Panel Body = new Panel
        {
            Dock = DockStyle.Fill,
            Padding = new Padding(12),
            BackColor = Ky.Back
        };

        /// <summary>
        /// Right-docked, auto-sizing strip in the header where subclasses can add their own
        /// buttons. It already holds the about button, and its white background matches the header.
        /// </summary>
        protected readonly FlowLayoutPanel HeaderButtons = new FlowLayoutPanel
        {
            Dock = DockStyle.Right,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            WrapContents = false,
            Padding = new Padding(0, 18, 12, 0),
            BackColor = Color.White
        };

        private readonly Label _status;
        /// <summary>
        /// Kept so that the about dialog gets the same three texts passed to the constructor,
        /// whether ShowAbout opens it or capture mode does.
        /// </summary>
        private readonly string _title, _subtitle, _aboutText;

        public KyForm(string title, string subtitle, string aboutText)
        {
            _title = title; _subtitle = subtitle; _aboutText = aboutText;
            // The caption is the title followed by the brand, so a title of "Platforma Seçici"
            // gives "Platforma Seçici – ObleRio".
            Text = title + " – ObleRio";
            Icon = Ky.AppIcon;
            Font = Ky.UiFont;
            BackColor = Ky.Back;
            AutoScaleMode = AutoScaleMode.Dpi;
            StartPosition = FormStartPosition.CenterScreen;
            MinimumSize = new Size(900, 600);
            Size = new Size(1200, 780);

            // === Brend başlığı (ağ)
            var header = new Panel { Dock = DockStyle.Top, Height = 68, BackColor = Color.White };
            // Clicking the logo opens the about dialog, as the header button and F1 also do.
            var pb = new PictureBox { Image = Ky.Mark, SizeMode = PictureBoxSizeMode.Zoom, Size = new Size(48, 48), Location = new Point(14, 10), Cursor = Cursors.Hand };
            pb.Click += (s, e) => ShowAbout();
            var lbTitle = new Label { Text = title, Font = Ky.TitleFont, ForeColor = Ky.Dark, AutoSize = true, Location = new Point(70, 9) };
            var lbSub = new Label { Text = subtitle, Font = Ky.SubFont, ForeColor = Ky.Gray, AutoSize = true, Location = new Point(72, 40) };
            HeaderButtons.Controls.Add(Ky.Btn("ObleRio haqqında", false, (s, e) => ShowAbout()));
            // HeaderButtons docks to the right edge, while the logo and both labels sit at fixed
            // positions on the left.
            header.Controls.AddRange(new Control[] { HeaderButtons, pb, lbTitle, lbSub });

            // === İmza zolağı: 62% qırmızı / 38% sarı
            var stripe = new Panel { Dock = DockStyle.Top, Height = 4 };
            stripe.Paint += (s, e) =>
            {
                // The split point is an integer 62% of the current width, so a stripe 1000 pixels
                // wide gets 620 red pixels and 380 yellow ones.
                int red = stripe.Width * 62 / 100;
                using (var redBrush = new SolidBrush(Ky.Red))
                    e.Graphics.FillRectangle(redBrush, 0, 0, red, 4);
                using (var yellowBrush = new SolidBrush(Ky.Yellow))
                    e.Graphics.FillRectangle(yellowBrush, red, 0, stripe.Width - red, 4);
            };
            // The split depends on the width, so a resize must repaint the whole stripe. Without
            // Invalidate only the newly exposed area would be redrawn and the old split would
            // remain.
            stripe.Resize += (s, e) => stripe.Invalidate();

            // === Aşağı zolaq: sayt keçidi + status
            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 28, BackColor = Ky.Dark };
            _status = new Label
            {
                Dock = DockStyle.Fill,
                Text = "Hazırdır",
                ForeColor = Color.White,
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(10, 0, 0, 0)
            };
            var link = new LinkLabel
            {
                Dock = DockStyle.Right,
                AutoSize = true,
                TextAlign = ContentAlignment.MiddleRight,
                Padding = new Padding(0, 6, 10, 0),
                Text = "ObleRio · 1C proqramlaşdırma və təhsil mərkəzi · oblerio.example",
                LinkColor = Ky.Yellow,
                ActiveLinkColor = Color.White,
                LinkBehavior = LinkBehavior.HoverUnderline
            };
            // Only the trailing site name is clickable: the link area starts at the text length
            // minus the length of that name and spans exactly that name.
            link.LinkArea = new LinkArea(link.Text.Length - "oblerio.example".Length, "oblerio.example".Length);
            link.LinkClicked += (s, e) => Ky.OpenUrl("https://oblerio.example");
            // The link is added after the status label, so WinForms docks it to the right first
            // and the Fill label takes the remaining width.
            bottom.Controls.Add(_status);
            bottom.Controls.Add(link);

            // Body is added before the stripe, header and bottom bar. WinForms docks later-added
            // controls first, so the header ends up above the stripe, the bottom bar takes the
            // lower edge and Body fills what is left.
            Controls.Add(Body);
            Controls.Add(stripe);
            Controls.Add(header);
            Controls.Add(bottom);

            // KeyPreview lets the form see F1 before the focused child control does, so F1 opens
            // the about dialog from anywhere in the window. Handled keeps the key from reaching
            // that control.
            KeyPreview = true;
            KeyDown += (s, e) => { if (e.KeyCode == Keys.F1) { ShowAbout(); e.Handled = true; } };

            // === Screenshot rejimi (yalnız komanda sətri arqumenti ilə)
            string shot = Environment.GetCommandLineArgs().FirstOrDefault(a => a.StartsWith("--kyshot="));
            // Capture mode runs only when an argument starts with --kyshot=. The rest of that
            // argument, after its 9 characters, is the output path, so --kyshot=out.png saves to
            // out.png.
            if (shot != null)
            {
                // With --kyabout present, the about dialog is captured instead of the form.
                bool about = Environment.GetCommandLineArgs().Contains("--kyabout");
                // Runs once the form is first shown. The delays give layout, prepared content and
                // the dialog time to paint before the screen pixels are copied.
                Shown += async (s, e) =>
                {
                    await Task.Delay(1500);
                    try { await PrepareShotAsync(); } catch { } // hazırlıq xətası çəkilişi dayandırmır
                    await Task.Delay(1500);
                    // ShotTarget may have been set by ShowCentered during preparation; if it was
                    // not, the form itself is captured.
                    Form target = ShotTarget ?? this;
                    if (about)
                    {
                        // The dialog is shown modeless so that this handler keeps running.
                        // ShowDialog would block here until the dialog closed.
                        var dlg = new KyAbout(_title, _subtitle, _aboutText) { StartPosition = FormStartPosition.CenterParent };
                        dlg.Show(this);
                        target = dlg;
                        await Task.Delay(800);
                    }
                    // CopyFromScreen copies whatever is visible in that rectangle, so the target
                    // is brought to the front, activated and repainted first.
                    target.TopMost = true;
                    target.Activate();
                    target.Refresh();
                    await Task.Delay(600);
                    Rectangle r = target.Bounds;
                    // The call returns 0 on success. Only then does the rectangle it filled
                    // replace Bounds; otherwise Bounds is used as it is.
                    if (DwmGetWindowAttribute(target.Handle, 9, out var rc, Marshal.SizeOf(typeof(RECT))) == 0)
                        r = Rectangle.FromLTRB(rc.L, rc.T, rc.R, rc.B); // həqiqi kölgəli sərhəd
                    using (var bmp = new Bitmap(r.Width, r.Height))
                    {
                        // The bitmap has the target rectangle's size, and screen pixels from that
                        // rectangle's top-left corner are drawn at the bitmap origin.
                        using (var g = Graphics.FromImage(bmp)) g.CopyFromScreen(r.Location, Point.Empty, r.Size);
                        bmp.Save(shot.Substring(9), System.Drawing.Imaging.ImageFormat.Png);
                    }
                    // Exiting after the save makes a capture run end on its own.
                    Application.Exit();
                };
            }
        }

        /// <summary>Screenshot rejimində hansı FÖRM çəkiləcək (defolt — özü).</summary>
        protected Form ShotTarget;

        /// <summary>
        /// Sequential layout makes the four ints match the native rectangle as left, top, right and
        /// bottom, in the order that Rectangle.FromLTRB reads them above.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT { public int L, T, R, B; }
        [DllImport("dwmapi.dll")]
        private static extern int DwmGetWindowAttribute(IntPtr hwnd, int attr, out RECT rect, int size);

        /// <summary>Screenshot-də göstəriləcək panel/sətrləri hazırlayır.</summary>
        protected virtual void PrepareShot() { }
        /// <summary>Async versiya; defolt olaraq PrepareShot çağırır.</summary>
        protected virtual Task PrepareShotAsync() { PrepareShot(); return Task.CompletedTask; }

        /// <summary>Altformanı bu formun mərkəzində göstərir və screenshot-də onu çəkir.</summary>
        protected void ShowCentered(Form f)
        {
            // Manual start position keeps the Location set below. The position is computed after
            // Show, from this form's current bounds and the child's size.
            f.StartPosition = FormStartPosition.Manual;
            f.Show(this);
            // For a form at (100, 50) sized 1200×780 and a child of 400×300, the child goes to
            // (100+400, 50+240) = (500, 290).
            f.Location = new Point(Left + (Width - f.Width) / 2, Top + (Height - f.Height) / 2);
            ShotTarget = f;
        }

        /// <summary>
        /// Refresh repaints the label at once, so a status set before a long synchronous step
        /// appears without waiting for the message loop.
        /// </summary>
        public string Status { get => _status.Text; set { _status.Text = value; _status.Refresh(); } }

        public void ShowAbout()
        {
            // Modal against this form; the using block disposes the dialog once it is closed.
            using (var d = new KyAbout(_title, _subtitle, _aboutText)) d.ShowDialog(this);
        }
    }

    /// <summary>
    /// Fixed-size about dialog that sizes itself to its content: a logo beside the app title,
    /// version and about text, then a red and yellow divider, fixed brand paragraphs and the Close
    /// and site buttons.
    /// </summary>
    public class KyAbout : Form
    {
        public KyAbout(string app, string subtitle, string aboutApp)
        {
            Text = "ObleRio haqqında";
            Icon = Ky.AppIcon;
            Font = Ky.UiFont;
            BackColor = Color.White;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoScaleMode = AutoScaleMode.Dpi;
            // AutoSize with GrowAndShrink makes the dialog fit the column plus its 20-pixel
            // padding, in both directions.
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(20);

            // The location matches the form padding, so the column starts inside the 20-pixel
            // margin.
            var col = new TableLayoutPanel { ColumnCount = 1, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Location = new Point(20, 20) };

            var topRow = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Margin = new Padding(0) };
            var pb = new PictureBox { Image = Ky.Logo, SizeMode = PictureBoxSizeMode.Zoom, Size = new Size(200, 200), Margin = new Padding(0, 0, 16, 0) };
            var txt = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false, Margin = new Padding(0) };
            // The text labels wrap at 424 pixels. The 200-pixel logo plus its 16-pixel right
            // margin plus 424 gives 640, the width of the divider, the paragraphs and the button
            // row below.
            txt.Controls.Add(L(app, Ky.TitleFont, Ky.Dark, 424, new Padding(0, 4, 0, 2)));
            txt.Controls.Add(L("Versiya " + Ky.Version + " · pulsuz tətbiq", Ky.SubFont, Ky.Gray, 424, new Padding(2, 0, 0, 10)));
            txt.Controls.Add(L(aboutApp, Ky.UiFont, Ky.Dark, 424, new Padding(2, 0, 0, 0)));
            topRow.Controls.Add(pb, 0, 0);
            topRow.Controls.Add(txt, 1, 0);
            col.Controls.Add(topRow);

            // Rəngli ayırıcı
            var sep = new Panel { Size = new Size(640, 3), Margin = new Padding(0, 14, 0, 10) };
            // The red part covers 62% of the 640-pixel width, which is 396 pixels. Yellow is drawn
            // from there to the right, and drawing stops at the panel's edge.
            sep.Paint += (s, e) =>
            {
                using (var redBrush = new SolidBrush(Ky.Red))
                    e.Graphics.FillRectangle(redBrush, 0, 0, sep.Width * 62 / 100, 3);
                using (var yellowBrush = new SolidBrush(Ky.Yellow))
                    e.Graphics.FillRectangle(yellowBrush, sep.Width * 62 / 100, 0, sep.Width, 3);
            };
            col.Controls.Add(sep);

            col.Controls.Add(L("ObleRio – 1C proqramlaşdırma və təhsil mərkəzi", Ky.UiBold, Ky.Red, 640, new Padding(0, 0, 0, 6)));
            col.Controls.Add(L("ObleRio Bakıda fəaliyyət göstərən komandadır: 1C proqramlaşdırma, sistem inteqrasiyası, n8n əsaslı biznes avtomatlaşdırması və 1C təlimləri (fərdi və korporativ kurslar) üzrə xidmət göstərir.", Ky.UiFont, Ky.Dark, 640, new Padding(0, 0, 0, 8)));
            col.Controls.Add(L("oblerio.example saytında pulsuz 1C emalları, onlayn alətlər (əmək haqqı, kredit, ƏDV kalkulyatorları, QR Studio), 1C xətaları kataloqu, kurs proqramı və məqalələr var. Bu tətbiq ObleRio tərəfindən pulsuz paylanır.", Ky.UiFont, Ky.Dark, 640, new Padding(0, 0, 0, 8)));
            col.Controls.Add(L("Sayt: oblerio.example   ·   Telefon: +994 00 000 00 00", Ky.UiFont, Ky.Gray, 640, new Padding(0, 0, 0, 12)));

            // RightToLeft flow puts the first-added Close button at the right edge and the site
            // button to its left.
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Size = new Size(640, 40), Margin = new Padding(0) };
            var bClose = Ky.Btn("Bağla", false, (s, e) => Close());
            var bSite = Ky.Btn("oblerio.example saytına keç", true, (s, e) => Ky.OpenUrl("https://oblerio.example"));
            buttons.Controls.Add(bClose);
            buttons.Controls.Add(bSite);
            col.Controls.Add(buttons);

            // Using the Close button for both Accept and Cancel makes Enter and Esc each close the
            // dialog.
            AcceptButton = bClose;
            CancelButton = bClose;
            Controls.Add(col);
        }

        /// <summary>
        /// A MaximumSize height of 0 means no height limit, so an AutoSize label wraps its text at
        /// width w and grows downward.
        /// </summary>
        private static Label L(string t, Font f, Color c, int w, Padding m)
        {
            return new Label { Text = t, Font = f, ForeColor = c, AutoSize = true, MaximumSize = new Size(w, 0), Margin = m };
        }
    }
}
