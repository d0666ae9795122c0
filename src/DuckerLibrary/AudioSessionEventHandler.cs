/*
 * Implements NAudio's audio-session callback interface and forwards only display-name changes,
 * through the DisplayNameChanged event. Every other session notification is accepted and ignored.
 * The constructor that takes a DuckerASC copies that session's Name into a private field.
 */
using System;
using NAudio.CoreAudioApi;
using NAudio.Wave.SampleProviders;
using NAudio.CoreAudioApi.Interfaces;
using System.Runtime.InteropServices;

namespace DuckerLibrary
{
    class AudioSessionEventHandler : IAudioSessionEventsHandler
    {
        private string name;
        public delegate void DisplayNameChangedEventHandler(string name);
        public event DisplayNameChangedEventHandler DisplayNameChanged;

        public AudioSessionEventHandler() { }

        public AudioSessionEventHandler(DuckerASC dASC)
        {
            name = dASC.Name;
        }

        public void OnChannelVolumeChanged(uint count, IntPtr newVolumes, uint index)
        {

        }

        public void OnDisplayNameChanged(string name)
        {
            // With no subscriber the new display name is dropped. Otherwise every subscriber
            // receives the name exactly as the session reported it.
            if (DisplayNameChanged != null)
                DisplayNameChanged(name);
        }

        public void OnGroupingParamChanged(ref Guid groupingID)
        {

        }

        public void OnIconPathChanged(string iconPath)
        {

        }

        public void OnSessionDisconnected(AudioSessionDisconnectReason reason)
        {

        }

        public void OnStateChanged(AudioSessionState state)
        {

        }

        public void OnVolumeChanged(float volume, bool isMuted)
        {

        }
    }
}
