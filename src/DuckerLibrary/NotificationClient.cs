/*
 * Receives Windows audio device notifications through NAudio's callback interface and writes each
 * state change, addition, removal and default device change as one entry in the shared log.
 * Property value changes arrive but are ignored.
 */
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;

namespace DuckerLibrary
{
    /// <summary>
    /// Logs the audio device changes.
    /// </summary>
    class NotificationClient : IMMNotificationClient
    {
        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
            Logger.Log.AddEntry("Device " + deviceId + " state: " + newState);
        }

        public void OnDeviceAdded(string pwstrDeviceId)
        {
            Logger.Log.AddEntry("Device added: " + pwstrDeviceId);
        }

        public void OnDeviceRemoved(string deviceId)
        {
            Logger.Log.AddEntry("Device removed: " + deviceId);
        }

        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
            // Enum values concatenate by name, so a line reads, for example, "Default Render
            // device (Multimedia): " followed by the device identifier.
            Logger.Log.AddEntry("Default " + flow + " device (" + role + "): " + defaultDeviceId);
        }

        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
        }
    }
}
