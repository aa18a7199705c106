/*
 * Shared UI helpers: one set of static colours and fonts that the button and grid helpers draw
 * from, message boxes, a URL opener that picks its launcher by platform, and the application start
 * sequence. Every field is static readonly, so it is created once on first use and shared by every
 * caller. Callers must not dispose these fonts or images. Run should come before any window is
 * created, because the text-rendering default can only be set then.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ObleRio
{
    /// <summary>
    /// ObleRio ümumi köməkçiləri: brend rəngləri, şriftlər, şəkillər, düymə və cədvəl üslubu,
    /// mesajlar, sayt keçidi və tətbiqin başladılması.
    /// </summary>
    public static class Ky
    {
        /// <summary>
        /// Back fills grid headers, Gray borders secondary buttons, Red fills and borders primary
        /// buttons, Yellow fills selected grid rows, and Dark is the text colour on light
        /// backgrounds.
        /// </summary>
        public static readonly Color Back = Color.FromArgb(245, 246, 248);
        public static readonly Color Gray = Color.FromArgb(110, 114, 122);
        public static readonly Color Dark = Color.FromArgb(33, 37, 45);
        public static readonly Color Red = Color.FromArgb(200, 30, 45);
        public static readonly Color Yellow = Color.FromArgb(245, 190, 20);

        /// <summary>
        /// These instances are referenced directly by every styled control, so they live for the
        /// whole process.
        /// </summary>
        public static readonly Font UiFont = new Font("Segoe UI", 9.5f);
        public static readonly Font UiBold = new Font("Segoe UI", 9.5f, FontStyle.Bold);
        public static readonly Font TitleFont = new Font("Segoe UI", 16f, FontStyle.Bold);
        public static readonly Font SubFont = new Font("Segoe UI", 9.5f, FontStyle.Italic);
        public static readonly Font Mono = new Font(FontFamily.GenericMonospace, 10f);

        // Blank placeholders: the brand art is not part of the source.
        public static readonly Icon AppIcon = Icon.FromHandle(new Bitmap(32, 32).GetHicon());
        public static readonly Image Mark = new Bitmap(48, 48);
        public static readonly Image Logo = new Bitmap(200, 200);

        public static string Version => typeof(Ky).Assembly.GetName().Version.ToString(3);

        /// <summary>Same argument KyForm reads to take a screenshot and exit.</summary>
        public static bool ShotMode => Environment.GetCommandLineArgs().Any(a => a.StartsWith("--kyshot="));

        /// <summary>
        /// A primary button gets a red fill with white bold text. Any other button gets a white
        /// fill, dark regular text and a gray border. The right margin of 8 keeps buttons apart
        /// when they sit side by side in a flow.
        /// </summary>
        public static Button Btn(string text, bool primary, EventHandler click)
        {
            var b = new Button
            {
                Text = text,
                AutoSize = true,
                FlatStyle = FlatStyle.Flat,
                BackColor = primary ? Red : Color.White,
                ForeColor = primary ? Color.White : Dark,
                Font = primary ? UiBold : UiFont,
                Padding = new Padding(8, 2, 8, 2),
                Margin = new Padding(0, 0, 8, 0),
                Cursor = Cursors.Hand
            };
            // In flat style this border is drawn, so a primary button's border takes the same
            // colour as its fill.
            b.FlatAppearance.BorderColor = primary ? Red : Gray;
            b.Click += click;
            return b;
        }

        /// <summary>
        /// Changes an existing grid in place; its columns and data are left untouched.
        /// </summary>
        public static void StyleGrid(DataGridView g)
        {
            g.BackgroundColor = Color.White;
            g.BorderStyle = BorderStyle.None;
            g.RowHeadersVisible = false;
            g.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            g.AllowUserToResizeRows = false;
            // While visual styles are on, the themed renderer ignores the header colours set
            // below.
            g.EnableHeadersVisualStyles = false;
            g.ColumnHeadersDefaultCellStyle.BackColor = Back;
            g.ColumnHeadersDefaultCellStyle.ForeColor = Dark;
            g.ColumnHeadersDefaultCellStyle.Font = UiBold;
            g.DefaultCellStyle.SelectionBackColor = Yellow;
            g.DefaultCellStyle.SelectionForeColor = Dark;
        }

        public static void Info(IWin32Window owner, string text)
        {
            MessageBox.Show(owner, text, "ObleRio", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Only the exception's Message is shown; the stack trace and any inner exceptions are
        /// dropped.
        /// </summary>
        public static void Error(IWin32Window owner, Exception ex, string title)
        {
            MessageBox.Show(owner, ex.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// A failure to start the launcher is reported in a message box rather than thrown, so a
        /// click handler that calls this does not end the program.
        /// </summary>
        public static void OpenUrl(string url)
        {
            try
            {
                // Mono's shell execute does not hand a URL on to the desktop, so off Windows the
                // desktop's own opener, xdg-open, is started.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                    Process.Start(new ProcessStartInfo("xdg-open", url) { UseShellExecute = false });
                else
                    Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // No owner window is known here, so the box is shown without one.
                Error(null, ex, "Sayt açılmadı");
            }
        }

        /// <summary>
        /// The factory runs only after the rendering default is set, because creating a form first
        /// would make that call throw. Application.Run then blocks until the returned form closes.
        /// </summary>
        public static void Run(Func<Form> create)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(create());
        }
    }
}
