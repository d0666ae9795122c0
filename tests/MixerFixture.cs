using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DuckerLibrary;
using IOPath = System.IO.Path;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A stand-in mixer file in a new folder, named by DUCKER_MIXER_FILE, whose sessions are owned
    /// by real child processes: copies of sleep under the names that the tests give them.
    /// </summary>
    sealed class MixerFixture : IDisposable
    {
        public readonly string Folder;
        public readonly string Path;
        private readonly List<Process> _processes = new List<Process>();

        public MixerFixture()
        {
            Folder = IOPath.Combine(IOPath.GetTempPath(), "ducker-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Path = IOPath.Combine(Folder, "mixer.txt");
            Environment.SetEnvironmentVariable("DUCKER_MIXER_FILE", Path);
        }

        public int Start(string name)
        {
            string exe = IOPath.Combine(Folder, name);
            if (!File.Exists(exe))
                File.Copy("/bin/sleep", exe);
            Process p = Process.Start(exe, "600");
            _processes.Add(p);
            // Until the child has started the copy, its name reads as the parent's or as a path.
            WaitUntil(() => { using (Process q = Process.GetProcessById(p.Id)) return q.ProcessName == name; });
            return p.Id;
        }

        public void Kill(int pid)
        {
            _processes.Single(p => p.Id == pid).Kill();
        }

        /// <summary>Replaces the file in one step, as an editor that renames does.</summary>
        public void Write(params string[] lines)
        {
            File.WriteAllText(Path + ".new", string.Join("\n", lines));
            if (File.Exists(Path))
                File.Replace(Path + ".new", Path, null);
            else
                File.Move(Path + ".new", Path);
        }

        /// <summary>The volume on the file's line that starts with the given words.</summary>
        public float Volume(string start)
        {
            string line = File.ReadAllLines(Path).Single(l => l.StartsWith(start + " "));
            return float.Parse(line.Split(' ')[2], CultureInfo.InvariantCulture);
        }

        public Ducker NewDucker()
        {
            Ducker ducker = new Ducker();
            ducker.SetFilePath(Folder, "settings.json");
            ducker.Initialize();
            return ducker;
        }

        /// <summary>Ticks every 10 ms until the condition holds, for three seconds at most.</summary>
        public static bool TickUntil(Ducker ducker, Func<bool> condition)
        {
            return WaitUntil(() => { ducker.Tick(); return condition(); });
        }

        public static bool WaitUntil(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 3000)
            {
                Application.DoEvents();
                if (condition())
                    return true;
                Thread.Sleep(10);
            }
            return condition();
        }

        public static void Tick(Ducker ducker, int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                ducker.Tick();
                Thread.Sleep(10);
            }
        }

        /// <summary>Runs a message through the program's message filters, as its message loop does.</summary>
        public static void Send(int msg, long wParam)
        {
            Message m = Message.Create(IntPtr.Zero, msg, new IntPtr(wParam), IntPtr.Zero);
            Application.FilterMessage(ref m);
        }

        public void Dispose()
        {
            foreach (Process p in _processes)
            {
                try { p.Kill(); } catch (Exception) { }
            }
            Directory.Delete(Folder, true);
        }
    }
}
