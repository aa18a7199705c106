/*
 * Shows a window listing the 1C platform versions and information bases returned by KyOneC, and
 * builds a launch command from the selected pair. Selecting a row in either grid, or toggling the
 * thick-client box, calls BuildCmd, which writes the quoted executable, the ENTERPRISE mode and
 * the base argument into a read-only preview box. Preview only reports the choice in the status
 * bar, while Icra checks that the executable exists and then starts it. The grids must stay
 * index-aligned with the _platforms and _bases lists, which LoadLists and Numune refill together.
 * Numune fills both with fixed sample data, used when nothing is found and for screenshots.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace ObleRio.PlatformaSecici
{
    /// <summary>
    /// Platforma Seçici — kompüterdə quraşdırılmış bütün 1C:Enterprise platforma
    /// versiyalarını (<c>Program Files\1cv8\{versiya}</c>) tapır və seçdiyiniz bazanı
    /// istədiyiniz versiya ilə başladır.
    /// Bir neçə 1C versiyası yan-yana olanda (məsələn 8.3.22 və 8.3.27) faydalıdır:
    /// bazanı səhv (çox yeni) versiya ilə açıb konfiqurasiyanı qaldırmağın qarşısını alır.
    /// </summary>
    public class MainForm : KyForm
    {
        private const string AboutText = "Kompüterdə quraşdırılmış bütün 1C:Enterprise platforma versiyalarını (Program Files\\1cv8) siyahılayır və seçdiyiniz bazanı məhz istədiyiniz versiya ilə başlatmağa imkan verir.\n\nBir neçə 1C versiyası yan-yana olanda faydalıdır: bazanı səhv (çox yeni) versiya ilə açıb konfiqurasiyanı qaldırmağın qarşısını alır. Başlatma əmri əvvəlcə önizləmə kimi göstərilir — siz təsdiqləyib işə salırsınız.";

        /// <summary>
        /// Row i of _plat shows _platforms[i] and row i of _base shows _bases[i]. BuildCmd, Preview
        /// and Icra map the current row back to the list by that index.
        /// </summary>
        private readonly DataGridView _plat = new DataGridView();
        private readonly DataGridView _base = new DataGridView();
        private readonly TextBox _cmd = new TextBox();
        private readonly CheckBox _thick = new CheckBox
        {
            Text = "Qalın klient (/RunModeThick)",
            AutoSize = true,
            ForeColor = Ky.Gray
        };
        /// <summary>
        /// These lists are only ever replaced as a whole, by LoadLists or Numune, each of which
        /// also refills the matching grid.
        /// </summary>
        private List<KyOneC.Platform> _platforms = new List<KyOneC.Platform>();
        private List<KyOneC.Base> _bases = new List<KyOneC.Base>();

        public MainForm()
            : base("Platforma Seçici", "Quraşdırılmış 1C versiyaları ilə bazanı başlat",
            AboutText)
        {
            // === Toolbar
            var top = new FlowLayoutPanel
            {
                Dock = DockStyle.Top,
                Height = 44,
                WrapContents = false,
                Padding = new Padding(0, 6, 0, 4)
            };
            // Yenilə re-reads both lists; Nümunə replaces them with the sample data.
            top.Controls.Add(Ky.Btn("Yenilə", true, (s, e) => LoadLists()));
            top.Controls.Add(Ky.Btn("Nümunə", false, (s, e) => Numune()));
            _thick.Margin = new Padding(14, 10, 0, 0);
            // The mode switch is part of the command, so toggling it rebuilds the preview too.
            _thick.CheckedChanged += (s, e) => BuildCmd();
            top.Controls.Add(_thick);

            // === Ikili panel: platformalar | bazalar
            var split = new SplitContainer
            {
                Dock = DockStyle.Fill,
                Orientation = Orientation.Vertical,
                SplitterDistance = 460,
                BackColor = Ky.Back
            };

            Ky.StyleGrid(_plat);
            _plat.Dock = DockStyle.Fill;
            // Read-only, single-row selection, so each grid has at most one chosen item for the
            // command.
            _plat.ReadOnly = true;
            _plat.MultiSelect = false;
            // Without the placeholder new row, the row count equals the list count, which the
            // index checks rely on.
            _plat.AllowUserToAddRows = false;
            _plat.Columns.Add("v", "Versiya");
            _plat.Columns.Add("a", "Arxitektura");
            _plat.Columns.Add("d", "Default");
            _plat.Columns[0].Width = 150;
            _plat.Columns[1].Width = 110;
            _plat.Columns[2].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            // Each selection change rebuilds the preview, so the command text follows the chosen
            // platform.
            _plat.SelectionChanged += (s, e) => BuildCmd();
            var p1 = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, Padding = new Padding(1) };
            p1.Controls.Add(_plat);
            // The caption panel is added after the grid, so it docks to the top first and the grid
            // fills below it.
            p1.Controls.Add(Cap("Quraşdırılmış platformalar"));
            split.Panel1.Controls.Add(p1);

            Ky.StyleGrid(_base);
            _base.Dock = DockStyle.Fill;
            _base.ReadOnly = true;
            _base.MultiSelect = false;
            _base.AllowUserToAddRows = false;
            _base.Columns.Add("n", "Baza adı");
            _base.Columns.Add("t", "Növ");
            _base.Columns.Add("c", "Qoşulma");
            _base.Columns[0].Width = 200;
            _base.Columns[1].Width = 90;
            _base.Columns[2].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            // Each selection change rebuilds the preview, so the command text follows the chosen
            // base.
            _base.SelectionChanged += (s, e) => BuildCmd();
            var p2 = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, Padding = new Padding(1) };
            p2.Controls.Add(_base);
            p2.Controls.Add(Cap("Bazalar (ibases.v8i)"));
            split.Panel2.Controls.Add(p2);

            // === Alt zolaq: hazır əmr + başlat
            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 120, BackColor = Color.White, Padding = new Padding(12, 8, 12, 10) };
            // The command box is added before the actions row, so the actions row docks to the top
            // first and the box fills the rest of the bottom panel.
            var actions = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 40, WrapContents = false };
            actions.Controls.Add(Ky.Btn("Başlat (göstər)", true, (s, e) => Preview()));
            actions.Controls.Add(Ky.Btn("İcra et", false, (s, e) => Icra()));
            actions.Controls.Add(Ky.Btn("Əmri kopyala", false, (s, e) =>
            {
                // Copies only when there is text; Clipboard.SetText throws on an empty string.
                if (_cmd.TextLength > 0)
                {
                    Clipboard.SetText(_cmd.Text);
                    Status = "Əmr kopyalandı.";
                }
            }));

            _cmd.Multiline = true;
            _cmd.ReadOnly = true;
            _cmd.ScrollBars = ScrollBars.Vertical;
            _cmd.Dock = DockStyle.Fill;
            _cmd.Font = Ky.Mono;
            _cmd.BackColor = Ky.Back;
            _cmd.BorderStyle = BorderStyle.FixedSingle;
            bottom.Controls.Add(_cmd);
            bottom.Controls.Add(actions);

            var accent = new Panel { Dock = DockStyle.Bottom, Height = 3, BackColor = Ky.Yellow };
            // Docking runs from the last-added control: the toolbar takes the top, the command
            // panel the bottom, the yellow accent sits just above it, and the split container
            // fills the middle.
            Body.Controls.Add(split);
            Body.Controls.Add(accent);
            Body.Controls.Add(bottom);
            Body.Controls.Add(top);

            // The lists are filled as soon as the form is built, so it opens with data or with the
            // sample.
            LoadLists();
        }

        private static Panel Cap(string t)
        {
            // A 28-pixel white strip with a bold caption, docked above each grid.
            var p = new Panel { Dock = DockStyle.Top, Height = 28, BackColor = Color.White };
            p.Controls.Add(new Label { Text = t, Font = Ky.UiBold, ForeColor = Ky.Dark, AutoSize = true, Location = new Point(4, 6) });
            return p;
        }

        private void LoadLists()
        {
            try
            {
                // Both lists are fetched before either grid is cleared, so when a fetch throws,
                // the grids keep their previous rows and the error is reported.
                _platforms = KyOneC.Platforms();
                _bases = KyOneC.Bases();
                _plat.Rows.Clear();
                _base.Rows.Clear();
                // The first list entry is labelled newest and recommended; this loop does no
                // sorting of its own.
                for (int i = 0; i < _platforms.Count; i++)
                    _plat.Rows.Add(_platforms[i].Version, _platforms[i].Arch, i == 0 ? "ən yeni (tövsiyə)" : "");
                foreach (var b in _bases)
                {
                    // A null argument is treated as empty, so the type becomes "?" and the
                    // connection cell stays blank.
                    string arg = b.Arg ?? "";
                    // The type comes from the argument prefix: "/F" gives Fayl, "/S" gives Server,
                    // "/WS" gives Veb, and anything else gives "?".
                    string tip = arg.StartsWith("/F") ? "Fayl" : arg.StartsWith("/S") ? "Server" : arg.StartsWith("/WS") ? "Veb" : "?";
                    _base.Rows.Add(b.Name, tip, arg);
                }
                // When both lists are empty, the sample is shown instead, and the method returns
                // before the selection and the count status are set.
                if (_platforms.Count == 0 && _bases.Count == 0)
                {
                    Numune();
                    Status = "Quraşdırılmış platforma və ya baza tapılmadı — nümunə göstərilir.";
                    return;
                }
                // The first row of each grid is selected so that a command is ready without a
                // click.
                if (_plat.Rows.Count > 0) _plat.Rows[0].Selected = true;
                if (_base.Rows.Count > 0) _base.Rows[0].Selected = true;
                // For example, 3 platforms and 2 bases give "3 platforma · 2 baza tapıldı."
                Status = _platforms.Count + " platforma · " + _bases.Count + " baza tapıldı.";
                BuildCmd();
            }
            catch (Exception ex)
            {
                Ky.Error(this, ex, "Siyahı oxunmadı");
            }
        }

        /// <summary>
        /// Falls back to a bare 1cv8.exe and an empty argument when no valid row is current. The
        /// index checks keep a stale row from reading past the list.
        /// </summary>
        private void BuildCmd()
        {
            string exe = "1cv8.exe";
            string arg = "";
            if (_plat.CurrentRow != null && _plat.CurrentRow.Index < _platforms.Count)
                exe = _platforms[_plat.CurrentRow.Index].Exe;
            if (_base.CurrentRow != null && _base.CurrentRow.Index < _bases.Count)
                arg = _bases[_base.CurrentRow.Index].Arg ?? "";
            string modus = _thick.Checked ? "ENTERPRISE /RunModeThick" : "ENTERPRISE";
            // For example, exe C:\1cv8\bin\1cv8.exe with thick mode and argument /Fx gives
            // "C:\1cv8\bin\1cv8.exe" ENTERPRISE /RunModeThick /Fx. With an empty argument, Trim
            // drops the trailing space.
            _cmd.Text = ("\"" + exe + "\" " + modus + " " + arg).Trim();
        }

        private void Preview()
        {
            BuildCmd();
            if (_cmd.TextLength == 0)
            {
                Ky.Info(this, "Platforma və baza seçin.");
                return;
            }
            // The version shown is "?" when no platform row is current.
            string ver = (_plat.CurrentRow != null && _plat.CurrentRow.Index < _platforms.Count)
                ? _platforms[_plat.CurrentRow.Index].Version : "?";
            // The base name is read from the first grid cell, and is "?" when no base row is
            // current.
            string baza = (_base.CurrentRow != null) ? _base.CurrentRow.Cells[0].Value?.ToString() : "?";
            Status = "Başlatma əmri hazırdır: [" + baza + "] bazası " + ver + " versiyası ilə. İcra etmək üçün \"İcra et\" basın.";
        }

        /// <summary>İcra et — seçilmiş platforma + baza ilə 1C-ni işə salır.</summary>
        private void Icra()
        {
            if (Ky.ShotMode) return; // screenshot rejimində 1C başladılmır
            // Rebuilding first keeps the preview text in step with what is about to be started.
            BuildCmd();
            if (_plat.CurrentRow == null || _plat.CurrentRow.Index >= _platforms.Count)
            {
                Ky.Info(this, "Əvvəlcə platforma seçin.");
                return;
            }
            string exe = _platforms[_plat.CurrentRow.Index].Exe;
            // The executable must exist on this machine; the sample paths from Numune may not, and
            // in that case only a message is shown.
            if (!File.Exists(exe))
            {
                Ky.Info(this, "Seçilmiş platforma icra faylı tapılmadı:\n" + exe + "\n\n(Nümunə məlumatı ilə işləyirsinizsə bu gözləniləndir.)");
                return;
            }
            string arg = (_base.CurrentRow != null && _base.CurrentRow.Index < _bases.Count)
                ? _bases[_base.CurrentRow.Index].Arg ?? "" : "";
            try
            {
                string modus = _thick.Checked ? "ENTERPRISE /RunModeThick " : "ENTERPRISE ";
                // The arguments go in separately from the executable, so the path is not quoted
                // here as it is in the preview. With no base selected, only the mode is passed.
                Process.Start(new ProcessStartInfo(exe, modus + arg) { UseShellExecute = true });
                Status = "1C başladıldı: " + _platforms[_plat.CurrentRow.Index].Version;
            }
            catch (Exception ex)
            {
                Ky.Error(this, ex, "1C başladılmadı");
            }
        }

        private void Numune()
        {
            // Replaces both lists with three fixed platforms and three bases, then refills the
            // grids the same way LoadLists does.
            _platforms = new List<KyOneC.Platform>
            {
                new KyOneC.Platform { Version = "8.3.27.1486", Arch = "64-bit", Exe = @"C:\Program Files\1cv8\8.3.27.1486\bin\1cv8.exe" },
                new KyOneC.Platform { Version = "8.3.24.1819", Arch = "64-bit", Exe = @"C:\Program Files\1cv8\8.3.24.1819\bin\1cv8.exe" },
                new KyOneC.Platform { Version = "8.3.21.1644", Arch = "32-bit", Exe = @"C:\Program Files (x86)\1cv8\8.3.21.1644\bin\1cv8.exe" },
            };
            _bases = new List<KyOneC.Base>
            {
                new KyOneC.Base { Name = "Ticarət (iş bazası)", Connect = "Srvr=\"SRV-1C\";Ref=\"ticaret\";" },
                new KyOneC.Base { Name = "Mühasibatlıq", Connect = "Srvr=\"SRV-1C\";Ref=\"buhgalteriya\";" },
                new KyOneC.Base { Name = "Ticarət (test, fayl)", Connect = "File=\"D:\\Bazalar\\ticaret_test\";" },
            };
            _plat.Rows.Clear();
            _base.Rows.Clear();
            for (int i = 0; i < _platforms.Count; i++)
                _plat.Rows.Add(_platforms[i].Version, _platforms[i].Arch, i == 0 ? "ən yeni (tövsiyə)" : "");
            foreach (var b in _bases)
            {
                string arg = b.Arg ?? "";
                // Unlike LoadLists, anything that is neither "/F" nor "/S" is shown as "Veb" here.
                string tip = arg.StartsWith("/F") ? "Fayl" : arg.StartsWith("/S") ? "Server" : "Veb";
                _base.Rows.Add(b.Name, tip, arg);
            }
            // Nümunə: Ticarət bazası üçün tövsiyə olunan (8.3.24.1819) seçili
            if (_platforms.Count > 1) { _plat.CurrentCell = _plat.Rows[1].Cells[0]; _plat.Rows[1].Selected = true; }
            // As for the platform row, CurrentCell is set as well as Selected, because BuildCmd,
            // Preview and Icra read CurrentRow rather than the selection.
            if (_bases.Count > 0) { _base.CurrentCell = _base.Rows[0].Cells[0]; _base.Rows[0].Selected = true; }
            BuildCmd();
            // The status text is fixed and describes this sample's second platform and first base.
            Status = "Nümunə: 3 platforma · 3 baza. Ticarət bazası 8.3.24.1819 ilə başladılmağa hazırdır.";
        }

        /// <summary>
        /// Screenshots use the sample data, so a capture does not depend on what this machine has
        /// installed.
        /// </summary>
        protected override void PrepareShot()
        {
            Numune();
        }
    }

    internal static class Program
    {
        /// <summary>
        /// Windows Forms and the clipboard access in the copy button need a single-threaded
        /// apartment on the main thread.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Ky.Run(() => new MainForm());
        }
    }
}
