using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ObleRio
{
    /// <summary>
    /// 1C:Enterprise köməkçiləri: quraşdırılmış platformalar (Program Files\1cv8) və
    /// istifadəçinin bazalar siyahısı (ibases.v8i).
    /// </summary>
    public static class KyOneC
    {
        public class Platform
        {
            public string Version { get; set; }
            public string Arch { get; set; }
            public string Exe { get; set; }
        }

        public class Base
        {
            public string Name { get; set; }
            public string Connect { get; set; }

            /// <summary>
            /// The launch argument for this base, built from Connect: /F"path", /S"server\ref" or
            /// /WS"url"; null when Connect names none of them.
            /// </summary>
            public string Arg
            {
                get
                {
                    // Keys are matched in any case: "ws", "Ws" and "WS" are one key.
                    var v = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (Match m in Regex.Matches(Connect ?? "", "(\\w+)=\"([^\"]*)\""))
                        v[m.Groups[1].Value] = m.Groups[2].Value;
                    if (v.TryGetValue("File", out var file)) return "/F\"" + file + "\"";
                    if (v.TryGetValue("Srvr", out var srvr) && v.TryGetValue("Ref", out var r)) return "/S\"" + srvr + "\\" + r + "\"";
                    if (v.TryGetValue("ws", out var ws)) return "/WS\"" + ws + "\"";
                    return null;
                }
            }
        }

        /// <summary>
        /// Every &lt;root&gt;\1cv8\&lt;version&gt;\bin\1cv8.exe under the 64-bit and the x86
        /// Program Files, newest version first.
        /// </summary>
        public static List<Platform> Platforms()
        {
            var roots = new List<Tuple<string, string>>();
            // ProgramW6432 is the 64-bit folder even for a 32-bit process, where ProgramFiles
            // points at the x86 one.
            foreach (var r in new[]
            {
                Tuple.Create(Environment.GetEnvironmentVariable("ProgramW6432") ?? Environment.GetEnvironmentVariable("ProgramFiles"), "64-bit"),
                Tuple.Create(Environment.GetEnvironmentVariable("ProgramFiles(x86)"), "32-bit")
            })
                if (!string.IsNullOrEmpty(r.Item1) && !roots.Any(x => string.Equals(x.Item1, r.Item1, StringComparison.OrdinalIgnoreCase)))
                    roots.Add(r);

            var found = new List<Tuple<Version, Platform>>();
            foreach (var root in roots)
            {
                string dir = Path.Combine(root.Item1, "1cv8");
                if (!Directory.Exists(dir)) continue;
                foreach (string d in Directory.GetDirectories(dir))
                {
                    string name = Path.GetFileName(d);
                    string exe = Path.Combine(d, "bin", "1cv8.exe");
                    // Folders such as "common" or "conf" are not versions.
                    if (Version.TryParse(name, out var ver) && File.Exists(exe))
                        found.Add(Tuple.Create(ver, new Platform { Version = name, Arch = root.Item2, Exe = exe }));
                }
            }
            // Compared as numbers, so 8.3.22 comes before 8.3.9.
            return found.OrderByDescending(x => x.Item1).Select(x => x.Item2).ToList();
        }

        /// <summary>Each [Name] section of the user's ibases.v8i in file order; no file, no bases.</summary>
        public static List<Base> Bases()
        {
            var list = new List<Base>();
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "1C", "1CEStart", "ibases.v8i");
            if (!File.Exists(path)) return list;
            Base cur = null;
            foreach (string raw in File.ReadAllLines(path, Encoding.UTF8))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    list.Add(cur = new Base { Name = line.Substring(1, line.Length - 2) });
                else if (cur != null && line.StartsWith("Connect=", StringComparison.OrdinalIgnoreCase))
                    cur.Connect = line.Substring(line.IndexOf('=') + 1);
            }
            return list;
        }
    }
}
