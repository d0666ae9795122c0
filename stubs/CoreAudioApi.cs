// Stand-in for Windows' audio system (NAudio.CoreAudioApi, which reaches Windows COM). It keeps
// NAudio's names and types, with only the members the project calls, and plays the mixer that the
// text file named by DUCKER_MIXER_FILE describes (see MixerFile.cs and the README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NAudio.CoreAudioApi.Interfaces;

namespace NAudio.CoreAudioApi.Interfaces
{
    public enum AudioSessionState
    {
        AudioSessionStateInactive = 0,
        AudioSessionStateActive = 1,
        AudioSessionStateExpired = 2
    }

    public enum AudioSessionDisconnectReason
    {
        DisconnectReasonDeviceRemoval = 0,
        DisconnectReasonServerShutdown = 1,
        DisconnectReasonFormatChanged = 2,
        DisconnectReasonSessionLogoff = 3,
        DisconnectReasonSessionDisconnected = 4,
        DisconnectReasonExclusiveModeOverride = 5
    }

    /// <summary>A session as the audio service hands it to OnSessionCreated.</summary>
    public interface IAudioSessionControl
    {
    }

    public interface IAudioSessionEventsHandler
    {
        void OnVolumeChanged(float volume, bool isMuted);
        void OnDisplayNameChanged(string displayName);
        void OnIconPathChanged(string iconPath);
        void OnChannelVolumeChanged(uint channelCount, IntPtr newVolumes, uint channelIndex);
        void OnGroupingParamChanged(ref Guid groupingId);
        void OnStateChanged(AudioSessionState state);
        void OnSessionDisconnected(AudioSessionDisconnectReason disconnectReason);
    }

    public interface IMMNotificationClient
    {
        void OnDeviceStateChanged(string deviceId, DeviceState newState);
        void OnDeviceAdded(string pwstrDeviceId);
        void OnDeviceRemoved(string deviceId);
        void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId);
        void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key);
    }
}

namespace NAudio.CoreAudioApi
{
    public enum DataFlow { Render, Capture, All }

    public enum Role { Console, Multimedia, Communications }

    [Flags]
    public enum DeviceState
    {
        Active = 1,
        Disabled = 2,
        NotPresent = 4,
        Unplugged = 8,
        All = 15
    }

    public struct PropertyKey
    {
        public Guid formatId;
        public int propertyId;
    }

    public class MMDeviceEnumerator
    {
        private readonly MixerFile _mixer = MixerFile.Current;

        public MMDeviceCollection EnumerateAudioEndPoints(DataFlow dataFlow, DeviceState dwStateMask)
        {
            // Every device the file names is active.
            if ((dwStateMask & DeviceState.Active) == 0)
                return new MMDeviceCollection(new List<MMDevice>());
            return new MMDeviceCollection(_mixer.Devices(dataFlow).Select(d => new MMDevice(d)).ToList());
        }

        public int RegisterEndpointNotificationCallback(IMMNotificationClient client)
        {
            _mixer.Register(client);
            return 0;
        }

        public int UnregisterEndpointNotificationCallback(IMMNotificationClient client)
        {
            _mixer.Unregister(client);
            return 0;
        }
    }

    public class MMDeviceCollection : IEnumerable<MMDevice>
    {
        private readonly List<MMDevice> _devices;

        internal MMDeviceCollection(List<MMDevice> devices) { _devices = devices; }

        public int Count { get { return _devices.Count; } }

        public MMDevice this[int index] { get { return _devices[index]; } }

        public IEnumerator<MMDevice> GetEnumerator() { return _devices.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class MMDevice
    {
        private readonly MixerDevice _device;

        internal MMDevice(MixerDevice device) { _device = device; }

        public string ID { get { return _device.Id; } }

        public string FriendlyName { get { return _device.Name; } }

        public AudioSessionManager AudioSessionManager { get { return _device.Manager; } }

        public AudioEndpointVolume AudioEndpointVolume { get { return new AudioEndpointVolume(_device); } }

        public AudioMeterInformation AudioMeterInformation { get { return new AudioMeterInformation(_device); } }
    }

    public class AudioEndpointVolume
    {
        private readonly MixerItem _item;

        internal AudioEndpointVolume(MixerItem item) { _item = item; }

        public float MasterVolumeLevelScalar
        {
            get { _item.Mixer.Refresh(); return _item.Volume; }
            set { _item.Mixer.SetVolume(_item, value); }
        }
    }

    public class SimpleAudioVolume
    {
        private readonly MixerItem _item;

        internal SimpleAudioVolume(MixerItem item) { _item = item; }

        public float Volume
        {
            get { _item.Mixer.Refresh(); return _item.Volume; }
            set { _item.Mixer.SetVolume(_item, value); }
        }
    }

    public class AudioMeterInformation
    {
        private readonly MixerItem _item;

        internal AudioMeterInformation(MixerItem item) { _item = item; }

        public float MasterPeakValue { get { return _item.Peak; } }
    }

    public class AudioSessionManager
    {
        public delegate void SessionCreatedDelegate(object sender, IAudioSessionControl newSession);

        public event SessionCreatedDelegate OnSessionCreated;

        private readonly MixerDevice _device;

        internal AudioSessionManager(MixerDevice device) { _device = device; }

        public SessionCollection Sessions
        {
            get { return new SessionCollection(_device.Mixer.Sessions(_device)); }
        }

        internal void RaiseSessionCreated(MixerSession session)
        {
            OnSessionCreated?.Invoke(this, session);
        }
    }

    public class SessionCollection
    {
        private readonly List<MixerSession> _sessions;

        internal SessionCollection(List<MixerSession> sessions) { _sessions = sessions; }

        public int Count { get { return _sessions.Count; } }

        public AudioSessionControl this[int index] { get { return new AudioSessionControl(_sessions[index]); } }
    }

    public class AudioSessionControl : IDisposable
    {
        private readonly MixerSession _session;

        public AudioSessionControl(IAudioSessionControl audioSessionControl)
        {
            // This accepts only sessions from this mixer, and any other IAudioSessionControl
            // throws InvalidCastException here. NAudio, by contrast, wraps any COM session.
            _session = (MixerSession)audioSessionControl;
        }

        public AudioMeterInformation AudioMeterInformation { get { return new AudioMeterInformation(_session); } }

        public SimpleAudioVolume SimpleAudioVolume { get { return new SimpleAudioVolume(_session); } }

        public AudioSessionState State { get { return _session.State; } }

        public string DisplayName
        {
            get { return _session.DisplayName; }
            set { _session.DisplayName = value; }
        }

        /// <summary>
        /// This is always empty in this stub, unlike NAudio, which returns the icon path the
        /// session reports.
        /// </summary>
        public string IconPath { get { return ""; } }

        /// <summary>The same for the same device and process name, from run to run.</summary>
        public string GetSessionIdentifier { get { return _session.Device.Id + "|" + _session.ProcessName; } }

        public string GetSessionInstanceIdentifier { get { return GetSessionIdentifier + "|" + _session.ProcessId; } }

        public uint GetProcessID { get { return (uint)_session.ProcessId; } }

        public bool IsSystemSoundsSession { get { return _session.ProcessId == 0; } }

        public void RegisterEventClient(IAudioSessionEventsHandler eventClient)
        {
            lock (_session.Clients)
                _session.Clients.Add(eventClient);
        }

        public void UnRegisterEventClient(IAudioSessionEventsHandler eventClient)
        {
            lock (_session.Clients)
                _session.Clients.Remove(eventClient);
        }

        public void Dispose()
        {
        }
    }
}
