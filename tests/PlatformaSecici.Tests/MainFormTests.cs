/*
 * UI tests open the real main window in-process and drive it through its buttons, grids, check
 * box, link and keys. They assert on grid text, status and the command line built. The constructor
 * gives each test a fresh temp folder and points the Program Files variables, XDG_CONFIG_HOME and
 * STUB_LOG into it, so platform and base discovery read only what Tree writes there. Executables
 * copied from the stubs folder are expected to append their command lines to that log; Log polls
 * for them. WithDialog catches modal windows with a timer, because the call that opens one blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ObleRio;
using ObleRio.PlatformaSecici;
using Xunit;

// The tests share the process environment (Program Files roots, ibases.v8i, PATH).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObleRio.Tests
{
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// Found once for the whole run, by walking up from the output folder.
        /// </summary>
        private static readonly string Stubs = FindStubs();
        /// <summary>
        /// Named with a new GUID. xUnit builds one instance per test, so each test gets its own
        /// folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ps-" + Guid.NewGuid().ToString("N"));
        private readonly string _log;

        public MainFormTests()
        {
            Directory.CreateDirectory(_dir);
            _log = Path.Combine(_dir, "stubs.log");
            Environment.SetEnvironmentVariable("STUB_LOG", _log);
            // Cleared so Platforms falls back to ProgramFiles. Otherwise a value set by an earlier
            // test would point at that test's deleted folder.
            Environment.SetEnvironmentVariable("ProgramW6432", null);
            Environment.SetEnvironmentVariable("ProgramFiles", Path.Combine(_dir, "pf"));
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", Path.Combine(_dir, "pf86"));
            // ApplicationData is expected to resolve here, so ibases.v8i is read from
            // _dir/1C/1CEStart.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _dir);
        }

        public void Dispose()
        {
            // Recursive delete. The environment variables still point here until the next
            // constructor overwrites them.
            Directory.Delete(_dir, true);
        }

        private static string FindStubs()
        {
            var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(d.FullName, "stubs"))) d = d.Parent;
            return Path.Combine(d.FullName, "stubs");
        }

        /// <summary>
        /// Two versions and two folders to skip under the 64-bit root, one version under x86, and
        /// an ibases.v8i with a file, a server and a web base and a section without Connect.
        /// </summary>
        private void Tree()
        {
            // common gets a real executable, so it is skipped only because its name does not parse
            // as a version. 8.3.9 and 8.3.22 check numeric rather than text ordering.
            foreach (string v in new[] { "pf/1cv8/8.3.9.2170", "pf/1cv8/8.3.22.1709", "pf/1cv8/common", "pf86/1cv8/8.3.18.1208" })
                Exe(v);
            // A version folder with bin but no 1cv8.exe, which discovery must leave out.
            Directory.CreateDirectory(Path.Combine(_dir, "pf/1cv8/8.3.24.1000/bin"));
            Directory.CreateDirectory(Path.Combine(_dir, "1C/1CEStart"));
            // Written with a byte order mark, which the UTF-8 read strips, so the first line still
            // starts with '['. Köhnə has only an ID line and no Connect.
            File.WriteAllText(Path.Combine(_dir, "1C/1CEStart/ibases.v8i"),
                "[Ticarət]\r\nConnect=File=\"D:\\Bazalar\\ticaret\";\r\nID=1\r\n[Mühasibat]\r\nConnect=Srvr=\"SRV-1C\";Ref=\"buh\";\r\n" +
                "[Anbar]\r\nConnect=ws=\"http://localhost/anbar\";\r\n[Köhnə]\r\nID=4\r\n", new UTF8Encoding(true));
        }

        /// <summary>The 1C client stand-in as &lt;version folder&gt;/bin/1cv8.exe.</summary>
        private string Exe(string version)
        {
            string exe = Path.Combine(_dir, version, "bin", "1cv8.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(exe));
            // Copy without overwrite throws if the same version is created twice in one test.
            File.Copy(Path.Combine(Stubs, "1cv8.exe"), exe);
            return exe;
        }

        private static MainForm Open()
        {
            var f = new MainForm();
            f.Show();
            // Processes the messages queued by Show so the window is laid out and filled before
            // any assertion.
            Application.DoEvents();
            return f;
        }

        private static IEnumerable<Control> All(Control c)
        {
            // Depth-first, with each control listed before its own children.
            return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
        }

        private static void Click(Form f, string text)
        {
            // Single fails the test when the text matches no button or more than one.
            All(f).OfType<Button>().Single(b => b.Text == text).PerformClick();
            Application.DoEvents();
        }

        /// <summary>The grid whose first column has this header: "Versiya" or "Baza adı".</summary>
        private static DataGridView Grid(Form f, string first) => All(f).OfType<DataGridView>().Single(g => g.Columns[0].HeaderText == first);

        private static string Rows(DataGridView g)
        {
            // Rows are joined by newlines and cells by '|'. A null cell value becomes empty, which
            // is why "8.3.18.1208|32-bit|" ends with a bar.
            return string.Join("\n", g.Rows.Cast<DataGridViewRow>().Select(r => string.Join("|", r.Cells.Cast<DataGridViewCell>().Select(c => c.Value))));
        }

        private static void Select(DataGridView g, int row)
        {
            // Moving the current cell selects that whole row, as a user click would.
            g.CurrentCell = g.Rows[row].Cells[0];
            Application.DoEvents();
        }

        /// <summary>Runs open, which shows a modal window; check sees that window, then it is closed.</summary>
        private static void WithDialog(Action open, Action<Form> check)
        {
            Form seen = null;
            Exception failed = null;
            // A Forms timer ticks on the UI thread, inside the modal loop that open starts. It can
            // therefore find and close the dialog while open is still blocked.
            using (var t = new System.Windows.Forms.Timer { Interval = 100 })
            {
                t.Tick += (s, e) =>
                {
                    var d = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Modal);
                    if (d == null) return;
                    // Stopped before check runs, so one dialog is handled only once.
                    t.Stop();
                    seen = d;
                    // A failure is kept rather than thrown inside the message loop, and is
                    // rethrown on the test's own stack after open returns.
                    try { check(d); } catch (Exception ex) { failed = ex; }
                    // Closing the modal form ends its ShowDialog, which lets open return.
                    d.Close();
                };
                t.Start();
                open();
            }
            // Fails when no modal window appeared while open ran.
            Assert.NotNull(seen);
            if (failed != null) throw failed;
        }

        /// <summary>The stand-ins run apart from the program, so their log is waited for.</summary>
        private string[] Log(int lines)
        {
            for (int i = 0; i < 100 && (!File.Exists(_log) || File.ReadAllLines(_log).Length < lines); i++)
                Thread.Sleep(100);
            // Whatever exists after the wait is returned, so a short log shows up in the caller's
            // assertion.
            return File.Exists(_log) ? File.ReadAllLines(_log) : new string[0];
        }

        [Fact]
        public void StartShowsTheBrandedWindow()
        {
            using (var f = Open())
            {
                Assert.Equal("Platforma Seçici – ObleRio", f.Text);
                var labels = All(f).OfType<Label>().Select(l => l.Text).ToList();
                Assert.Contains("Platforma Seçici", labels);
                Assert.Contains("Quraşdırılmış 1C versiyaları ilə bazanı başlat", labels);
                Assert.Contains(All(f).OfType<Button>(), b => b.Text == "ObleRio haqqında");
                Assert.Contains(All(f).OfType<LinkLabel>(), l => l.Text.EndsWith("oblerio.example"));
            }
        }

        [Fact]
        public void PlatformsNewestFirstAndYenileRereads()
        {
            Tree();
            using (var f = Open())
            {
                // Numeric order interleaves the two roots: 8.3.22, then 8.3.18 from x86, then
                // 8.3.9. Only the top row carries the note, and common and the folder without an
                // executable are absent.
                Assert.Equal("8.3.22.1709|64-bit|ən yeni (tövsiyə)\n8.3.18.1208|32-bit|\n8.3.9.2170|64-bit|", Rows(Grid(f, "Versiya")));
                // Four bases are counted, Köhnə included, even though it has no Connect line.
                Assert.Equal("3 platforma · 4 baza tapıldı.", f.Status);
                // Added after the window opened, so it appears only once Yenilə reads the folders
                // again.
                Exe("pf86/1cv8/8.3.27.1486");
                Click(f, "Yenilə");
                Assert.StartsWith("8.3.27.1486|32-bit|ən yeni (tövsiyə)\n8.3.22.1709|64-bit|\n", Rows(Grid(f, "Versiya")));
                Assert.Equal("4 platforma · 4 baza tapıldı.", f.Status);
            }
        }

        [Fact]
        public void BasesInFileOrderWithTypeAndArgument()
        {
            Tree();
            using (var f = Open())
            {
                // Köhnə has no Connect, so its type is '?' and its argument cell is empty.
                Assert.Equal("Ticarət|Fayl|/F\"D:\\Bazalar\\ticaret\"\nMühasibat|Server|/S\"SRV-1C\\buh\"\n" +
                    "Anbar|Veb|/WS\"http://localhost/anbar\"\nKöhnə|?|", Rows(Grid(f, "Baza adı")));
            }
        }

        [Fact]
        public void SampleDataWhenNothingIsFound()
        {
            // Without Tree the temp roots and the ibases.v8i path do not exist, so nothing is
            // found.
            using (var f = Open())
            {
                Assert.Equal("Quraşdırılmış platforma və ya baza tapılmadı — nümunə göstərilir.", f.Status);
                Assert.Equal(3, Grid(f, "Versiya").Rows.Count);
                Assert.Equal("Ticarət (iş bazası)|Server|/S\"SRV-1C\\ticaret\"\nMühasibatlıq|Server|/S\"SRV-1C\\buhgalteriya\"\n" +
                    "Ticarət (test, fayl)|Fayl|/F\"D:\\Bazalar\\ticaret_test\"", Rows(Grid(f, "Baza adı")));
            }
        }

        [Fact]
        public void PreviewBuildsTheCommandForTheSelectedRows()
        {
            Tree();
            using (var f = Open())
            {
                // Row 2 of the version grid is the oldest, 8.3.9.2170, and row 1 of the base grid
                // is Mühasibat.
                string exe = Path.Combine(_dir, "pf", "1cv8", "8.3.9.2170", "bin", "1cv8.exe");
                Select(Grid(f, "Versiya"), 2);
                Select(Grid(f, "Baza adı"), 1);
                Click(f, "Başlat (göstər)");
                var box = All(f).OfType<TextBox>().Single();
                Assert.Equal("\"" + exe + "\" ENTERPRISE /S\"SRV-1C\\buh\"", box.Text);
                Assert.Equal("Başlatma əmri hazırdır: [Mühasibat] bazası 8.3.9.2170 versiyası ilə. İcra etmək üçün \"İcra et\" basın.", f.Status);
                // The ticked box inserts /RunModeThick between ENTERPRISE and the base argument on
                // the next preview.
                All(f).OfType<CheckBox>().Single().Checked = true;
                Click(f, "Başlat (göstər)");
                Assert.Equal("\"" + exe + "\" ENTERPRISE /RunModeThick /S\"SRV-1C\\buh\"", box.Text);
            }
        }

        [Fact]
        public void IcraStartsTheSelectedPlatform()
        {
            Tree();
            using (var f = Open())
            {
                string exe = Path.Combine(_dir, "pf", "1cv8", "8.3.22.1709", "bin", "1cv8.exe");
                // With no row chosen, the newest platform and the first base, Ticarət, are used.
                Click(f, "İcra et");
                Assert.Equal("1C başladıldı: 8.3.22.1709", f.Status);
                // The client gets its arguments split as a program's argv, so the quotes are gone.
                // The first start is waited for, as two clients may log in either order.
                Assert.Equal(new[] { exe + " ENTERPRISE /FD:\\Bazalar\\ticaret" }, Log(1));
                All(f).OfType<CheckBox>().Single().Checked = true;
                Click(f, "İcra et");
                // Last, because the log now holds both starts.
                Assert.Equal(exe + " ENTERPRISE /RunModeThick /FD:\\Bazalar\\ticaret", Log(2).Last());
            }
        }

        [Fact]
        public void IcraWithSampleDataStartsNothing()
        {
            using (var f = Open())
            {
                // With sample data a dialog appears instead of a launch, and the empty check only
                // requires that it appeared.
                WithDialog(() => Click(f, "İcra et"), d => { });
                Assert.StartsWith("Quraşdırılmış platforma", f.Status);
                Assert.Empty(Log(0));
            }
        }

        [Fact]
        public void CopyPutsTheCommandOnTheClipboard()
        {
            using (var f = Open())
            {
                Click(f, "Əmri kopyala");
                // The clipboard must match the preview text box exactly.
                Assert.Equal(All(f).OfType<TextBox>().Single().Text, Clipboard.GetText());
                Assert.Equal("Əmr kopyalandı.", f.Status);
                // Ticking the mode switch without a new preview still copies the current command.
                All(f).OfType<CheckBox>().Single().Checked = true;
                Click(f, "Əmri kopyala");
                Assert.Contains(" ENTERPRISE /RunModeThick /S", Clipboard.GetText());
            }
        }

        [Fact]
        public void AboutOpensFromTheButtonAndF1()
        {
            using (var f = Open())
            {
                Action<Form> about = d =>
                {
                    Assert.IsType<KyAbout>(d);
                    var labels = All(d).OfType<Label>().Select(l => l.Text).ToList();
                    Assert.Contains("Platforma Seçici", labels);
                    // The version must have exactly three dotted numbers, matching the three-part
                    // version.
                    Assert.Contains(labels, l => System.Text.RegularExpressions.Regex.IsMatch(l, @"^Versiya \d+\.\d+\.\d+ · pulsuz tətbiq$"));
                    Assert.Contains("ObleRio – 1C proqramlaşdırma və təhsil mərkəzi", labels);
                    // Escape closes the dialog through its CancelButton.
                    Assert.Same(All(d).OfType<Button>().Single(b => b.Text == "Bağla"), d.CancelButton);
                };
                WithDialog(() => Click(f, "ObleRio haqqında"), about);
                // OnKeyDown is protected, so reflection is used to deliver F1 as if it had been
                // typed.
                var onKeyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance);
                WithDialog(() => onKeyDown.Invoke(f, new object[] { new KeyEventArgs(Keys.F1) }), about);
            }
        }

        [Fact]
        public void SiteLinkOpensTheBrowser()
        {
            string path = Environment.GetEnvironmentVariable("PATH");
            // Put first so that "xdg-open" resolves to the one in the stubs folder, which writes
            // to the log.
            Environment.SetEnvironmentVariable("PATH", Stubs + Path.PathSeparator + path);
            try
            {
                using (var f = Open())
                {
                    var link = All(f).OfType<LinkLabel>().Single();
                    // OnLinkClicked is protected; invoking it raises LinkClicked as a click would.
                    typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
                    Assert.Equal(new[] { "xdg-open https://oblerio.example" }, Log(1));
                }
            }
            finally
            {
                // Restored even on failure, since later tests in the process share PATH.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void ShotWritesThePictureOfTheWindowAndExits()
        {
            string png = Path.Combine(_dir, "shot.png");
            // Run as a separate process, because the shot argument makes the program exit on its
            // own.
            var p = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PlatformaSecici.exe") + "\" \"--kyshot=" + png + "\"") { UseShellExecute = false });
            // Allows up to a minute; exit code 0 shows that the shot path finished.
            Assert.True(p.WaitForExit(60000));
            Assert.Equal(0, p.ExitCode);
            using (var img = Image.FromFile(png))
                Assert.Equal(new Size(1200, 780), img.Size);
        }

        [Theory]
        [InlineData("File=\"C:\\Bazalar\\b\";", "/F\"C:\\Bazalar\\b\"")]
        [InlineData("srvr=\"srv\";ref=\"ref\";", "/S\"srv\\ref\"")]
        [InlineData("WS=\"http://localhost/b\";", "/WS\"http://localhost/b\"")]
        [InlineData("Srvr=\"srv\";", null)]
        [InlineData("Usr=\"admin\";", null)]
        [InlineData("", null)]
        [InlineData(null, null)]
        public void ArgIsBuiltFromConnect(string connect, string arg)
        {
            // The cases cover keys in any case, Srvr without Ref giving null, an unknown key, and
            // empty and null Connect.
            Assert.Equal(arg, new KyOneC.Base { Connect = connect }.Arg);
        }

        [Fact]
        public void PlatformsReadEachRootOnceAndSkipMissingOnes()
        {
            Tree();
            // A 32-bit process on 64-bit Windows: ProgramFiles is the x86 folder, ProgramW6432 the
            // 64-bit one.
            Environment.SetEnvironmentVariable("ProgramW6432", Path.Combine(_dir, "pf"));
            Environment.SetEnvironmentVariable("ProgramFiles", Path.Combine(_dir, "missing"));
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", Path.Combine(_dir, "pf"));
            // ProgramW6432 and ProgramFiles(x86) name the same pf, so that root is read once and
            // its versions appear once. pf86 is no root here, so 8.3.18 is absent.
            Assert.Equal(new[] { "8.3.22.1709 64-bit", "8.3.9.2170 64-bit" }, KyOneC.Platforms().Select(p => p.Version + " " + p.Arch));
        }
    }
}
