// Stand-in for Windows' audio service: the mixer that CoreAudioApi.cs shows, read from the plain
// text file named by the environment variable DUCKER_MIXER_FILE. One item a line:
//   playback <device id> <name>
//   session <process id or process name> <volume 0..1> <peak 0..1>   (of the playback device above)
//   capture <device id> <volume 0..1> <peak 0..1> <name>
// Lines starting with # are comments. The file is read again when it changes; the volumes that
// the program sets are written back into it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using NAudio.CoreAudioApi.Interfaces;

namespace NAudio.CoreAudioApi
{
    internal class MixerItem
    {
        public MixerFile Mixer;
        /// <summary>The item's line in the file, -1 when the file no longer holds it.</summary>
        public int Line = -1;
        public float Volume;
        /// <summary>The volume as the file last held it.</summary>
        public string VolumeText;
        public float Peak;
    }

    internal class MixerDevice : MixerItem
    {
        public string Id;
        public string Name;
        public DataFlow Flow;
        public AudioSessionManager Manager;
    }

    internal class MixerSession : MixerItem, IAudioSessionControl
    {
        public MixerDevice Device;
        /// <summary>The process as the file names it: an id or a name.</summary>
        public string Token;
        public int ProcessId;
        public string ProcessName;
        public string DisplayName = "";
        public readonly List<IAudioSessionEventsHandler> Clients = new List<IAudioSessionEventsHandler>();

        public AudioSessionState State
        {
            get
            {
                try
                {
                    using (Process p = Process.GetProcessById(ProcessId))
                        if (p.HasExited)
                            return AudioSessionState.AudioSessionStateExpired;
                }
                catch (Exception)
                {
                    return AudioSessionState.AudioSessionStateExpired;
                }
                return Peak > 0 ? AudioSessionState.AudioSessionStateActive : AudioSessionState.AudioSessionStateInactive;
            }
        }
    }

    internal class MixerFile
    {
        public const string Variable = "DUCKER_MIXER_FILE";

        private static readonly Dictionary<string, MixerFile> Open = new Dictionary<string, MixerFile>();

        /// <summary>The mixer of the file that the environment variable names now.</summary>
        public static MixerFile Current
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(Variable) ?? "";
                lock (Open)
                {
                    MixerFile mixer;
                    if (!Open.TryGetValue(path, out mixer))
                        Open[path] = mixer = new MixerFile(path);
                    return mixer;
                }
            }
        }

        private readonly string _path;
        private readonly object _sync = new object();
        private string _content;
        private string[] _lines = new string[0];
        private readonly List<MixerDevice> _devices = new List<MixerDevice>();
        private readonly List<MixerSession> _sessions = new List<MixerSession>();
        private readonly List<IMMNotificationClient> _clients = new List<IMMNotificationClient>();
        private readonly Timer _timer;

        private MixerFile(string path)
        {
            _path = path;
            Refresh();
            _timer = new Timer(state => Refresh(), null, 100, 100);
        }

        public List<MixerDevice> Devices(DataFlow flow)
        {
            lock (_sync)
                return _devices.Where(d => flow == DataFlow.All || d.Flow == flow).ToList();
        }

        public List<MixerSession> Sessions(MixerDevice device)
        {
            lock (_sync)
                return _sessions.Where(s => s.Device == device).ToList();
        }

        public void Register(IMMNotificationClient client)
        {
            lock (_sync)
                _clients.Add(client);
        }

        public void Unregister(IMMNotificationClient client)
        {
            lock (_sync)
                _clients.Remove(client);
        }

        /// <summary>
        /// Applies the file when it has changed. The volume getters call it first, so that a volume
        /// changed in the file is what a read returns at once, as in Windows' mixer.
        /// </summary>
        public void Refresh()
        {
            List<Action> raised;
            lock (_sync)
                raised = Read();
            raised.ForEach(a => a());
        }

        /// <summary>
        /// Reads the file first, so that a change made to it since the last read is not written
        /// over, then writes the new volume into the item's line.
        /// </summary>
        public void SetVolume(MixerItem item, float volume)
        {
            List<Action> raised;
            lock (_sync)
            {
                raised = Read();
                if (item.Volume != volume)
                {
                    item.Volume = volume;
                    if (item.Line >= 0)
                    {
                        item.VolumeText = volume.ToString("0.###", CultureInfo.InvariantCulture);
                        string[] tokens = Tokens(_lines[item.Line]);
                        tokens[2] = item.VolumeText;
                        _lines[item.Line] = string.Join(" ", tokens);
                        _content = string.Join("\n", _lines);
                        // Replaced in one step, so that no reader sees half a file.
                        File.WriteAllText(_path + ".tmp", _content);
                        File.Replace(_path + ".tmp", _path, null);
                    }
                }
            }
            raised.ForEach(a => a());
        }

        private static string[] Tokens(string line)
        {
            return line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        }

        private static bool TryNumbers(string[] tokens, out float volume, out float peak)
        {
            peak = 0;
            return float.TryParse(tokens[2], NumberStyles.Float, CultureInfo.InvariantCulture, out volume)
                && float.TryParse(tokens[3], NumberStyles.Float, CultureInfo.InvariantCulture, out peak);
        }

        /// <summary>
        /// Applies the file when it has changed and returns the notifications to raise once the
        /// lock is released.
        /// </summary>
        private List<Action> Read()
        {
            List<Action> raised = new List<Action>();
            string text;
            try { text = File.Exists(_path) ? File.ReadAllText(_path) : ""; }
            catch (IOException) { return raised; }
            if (text == _content)
                return raised;

            bool first = _content == null;
            _content = text;
            _lines = text.Split('\n');
            _devices.ForEach(d => d.Line = -1);
            _sessions.ForEach(s => s.Line = -1);
            List<IMMNotificationClient> clients = _clients.ToList();

            MixerDevice playback = null;
            for (int i = 0; i < _lines.Length; i++)
            {
                string[] t = Tokens(_lines[i]);
                float volume, peak;
                if (t.Length >= 2 && (t[0] == "playback" || t[0] == "capture"))
                {
                    DataFlow flow = t[0] == "playback" ? DataFlow.Render : DataFlow.Capture;
                    if (flow == DataFlow.Capture && (t.Length < 4 || !TryNumbers(t, out volume, out peak)))
                        continue;
                    MixerDevice device = _devices.FirstOrDefault(d => d.Id == t[1] && d.Flow == flow);
                    if (device == null)
                    {
                        device = new MixerDevice { Mixer = this, Id = t[1], Flow = flow };
                        device.Manager = new AudioSessionManager(device);
                        _devices.Add(device);
                        string id = device.Id;
                        if (!first)
                            clients.ForEach(c => raised.Add(() => c.OnDeviceAdded(id)));
                    }
                    device.Line = i;
                    device.Name = string.Join(" ", t.Skip(flow == DataFlow.Render ? 2 : 4));
                    if (flow == DataFlow.Capture)
                        Update(device, t, raised);
                    else
                        playback = device;
                }
                else if (t.Length >= 4 && t[0] == "session" && playback != null && TryNumbers(t, out volume, out peak))
                {
                    MixerSession session = _sessions.FirstOrDefault(s => s.Device == playback && s.Token == t[1]);
                    if (session == null)
                    {
                        session = NewSession(playback, t[1]);
                        if (session == null)
                            continue;
                        _sessions.Add(session);
                        AudioSessionManager manager = playback.Manager;
                        raised.Add(() => manager.RaiseSessionCreated(session));
                    }
                    session.Line = i;
                    Update(session, t, raised);
                }
            }

            foreach (MixerDevice gone in _devices.Where(d => d.Line < 0).ToList())
            {
                _devices.Remove(gone);
                clients.ForEach(c => raised.Add(() => c.OnDeviceRemoved(gone.Id)));
            }
            return raised;
        }

        /// <summary>
        /// A volume that differs from what the file last held was changed outside the program.
        /// </summary>
        private static void Update(MixerItem item, string[] tokens, List<Action> raised)
        {
            float volume, peak;
            TryNumbers(tokens, out volume, out peak);
            item.Peak = peak;
            if (item.VolumeText == tokens[2])
                return;
            bool changed = item.VolumeText != null;
            item.Volume = volume;
            item.VolumeText = tokens[2];
            MixerSession session = item as MixerSession;
            if (changed && session != null)
            {
                List<IAudioSessionEventsHandler> clients;
                lock (session.Clients)
                    clients = session.Clients.ToList();
                clients.ForEach(c => raised.Add(() => c.OnVolumeChanged(volume, false)));
            }
        }

        /// <summary>
        /// A session given by process name waits until a process of that name runs.
        /// </summary>
        private MixerSession NewSession(MixerDevice device, string token)
        {
            MixerSession session = new MixerSession { Mixer = this, Device = device, Token = token, ProcessName = token };
            if (int.TryParse(token, out session.ProcessId))
            {
                try
                {
                    using (Process p = Process.GetProcessById(session.ProcessId))
                        session.ProcessName = p.ProcessName;
                }
                catch (Exception) { }
                return session;
            }
            Process[] running = Process.GetProcessesByName(token);
            if (running.Length == 0)
                return null;
            session.ProcessId = running[0].Id;
            Array.ForEach(running, p => p.Dispose());
            return session;
        }
    }
}
