/*
 * Coordinates volume ducking across active playback and capture endpoints. The constructor
 * registers an endpoint notification client. Initialize builds one DuckerASM per active render
 * device and one Microphone per active capture device, then loads settings and applies the default
 * template; SetFilePath must come first. InitializePhase2 hooks global keyboard and mouse input
 * and window-title changes, and the hotkey handlers share press flags that Tick reads. Each Tick
 * gathers DuckFunctions from the push-to-duck hotkey, the sessions and the microphones, ducks
 * while Ducking is on, then fades everything back in.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using System.Windows.Forms;

using NAudio.CoreAudioApi;

namespace DuckerLibrary
{
    public class Ducker
    {
        /// <summary>
        /// Used both to enumerate devices and to register and later unregister _notificationClient,
        /// so UnRegister must use this same instance.
        /// </summary>
        private MMDeviceEnumerator _enum;
        private NotificationClient _notificationClient;

        public delegate void NewSessionEventHandler(DuckerASC newSession);
        public event NewSessionEventHandler NewSession;
        public delegate void ProcessClosedEventHandler(DuckerASC Session);
        public event ProcessClosedEventHandler ProcessClosed;
        public delegate void DuckingChangedEventHandler(bool state);
        public event DuckingChangedEventHandler DuckingChanged;

        MouseKeyboardHook Hook;
        NameChangeEventProvider _ncep;

        private List<Microphone> _microphones = new List<Microphone>();
        private List<DuckerASM> _asmList = new List<DuckerASM>();

        private string _settingsPath = "";
        private string _fileName = "";

        /// <summary>
        /// SetSettings replaces this whole object during Initialize. Until then the hotkey handlers
        /// and Tick read this starting instance.
        /// </summary>
        private Settings _set = new Settings(true);
        /// <summary>
        /// Both values are read by SetSettings and SaveSettings, so this must be called before
        /// Initialize.
        /// </summary>
        public void SetFilePath(string path, string filename)
        {
            _settingsPath = path;
            _fileName = filename;
        }

        public Settings Settings { get { return _set; } set { _set = value; } }

        /// <summary>
        /// When false, Tick still collects duck functions and fades volumes in, but applies no
        /// ducking.
        /// </summary>
        private bool _ducking = true;

        public Ducker()
        {
            _enum = new MMDeviceEnumerator();
            _notificationClient = new NotificationClient();

            if (_enum != null && _notificationClient != null)
            {
                // A registration failure is only logged, so construction still finishes and
                // devices can still be enumerated.
                try
                {
                    _enum.RegisterEndpointNotificationCallback(_notificationClient);
                }
                catch (Exception e)
                {
                    Logger.Log.AddEntry("Nofitication callback registration error: " + e.Message);
                }
            }
            else
            {
                Logger.Log.AddEntry("ERROR: notificationClient");
            }
        }

        /// <summary>
        /// The order matters: the device lists must be filled before SetSettings, because
        /// LoadDefaults and LoadSettings walk them. It returns true whatever happens, since device
        /// errors are only logged.
        /// </summary>
        public bool Initialize()
        {
            SetPlayback();
            SetMics();
            SetSettings();
            return true;
        }

        /// <summary>
        /// UnRegister disposes Hook and unhooks _ncep, so this must have run before UnRegister is
        /// called.
        /// </summary>
        public void InitializePhase2()
        {
            Hook = new MouseKeyboardHook();
            Hook.KeyDown += new MouseKeyboardHook.KeyboardEventHandler(HookManager_KeyDown);
            Hook.KeyUp += new MouseKeyboardHook.KeyboardEventHandler(HookManager_KeyUp);
            Hook.MouseDown += new MouseKeyboardHook.MouseEventExtHandler(HookManager2_MouseDown);
            Hook.MouseUp += new MouseKeyboardHook.MouseEventHandler(HookManager2_MouseUp);

            _ncep = new NameChangeEventProvider();
            if (_ncep != null)
                _ncep.NameChanged += _ncep_NameChanged;
        }

        public void ClearCurrentTemplate()
        {
            _set.CurrentTemplateName = "";
            // Empties the working copy but leaves the stored templates in TemplateDictionary
            // untouched.
            _set.RealCurrentTemplate.Clear();
        }

        private void SetSettings()
        {
            // Replaces the working settings object wholesale. Every device is then reset to
            // defaults, and the DefaultTemplate is applied; a null or empty name there only logs.
            _set = SaveLoad.LoadSettings(_settingsPath, _fileName);
            LoadDefaults();
            LoadSettings(_set.DefaultTemplate);
        }

        public void LoadDefaults()
        {
            for (int i = 0; i < _microphones.Count; i++)
            {
                _microphones[i].LoadDefaults(_set);
            }
            foreach (DuckerASM enumerator in _asmList)
            {
                // Each enumerator receives the settings object before its defaults load, so
                // LoadDefaults sees the current settings.
                enumerator.SetSettings(_set);
                enumerator.LoadDefaults(_set);
            }
        }

        #region Set Audio Sessions
        private void SetPlayback()
        {
            try
            {
                // The try wraps the whole loop, so an exception stops enumeration but keeps the
                // devices already added.
                MMDeviceCollection deviceCollection = _enum.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active);

                foreach (MMDevice device in deviceCollection)
                {
                    DuckerASM newSesionEnumerator = new DuckerASM(device);
                    // Session creation and process exit from every device are relayed outward
                    // through this class's NewSession and ProcessClosed events.
                    newSesionEnumerator.NewSession += _asm_NewSession;
                    newSesionEnumerator.ProcessClosed += _asm_ProcessClosed;
                    _asmList.Add(newSesionEnumerator);

                    Logger.Log.AddEntry("Playback device: " + device.FriendlyName);
                }
            }
            catch (Exception e)
            {
                Logger.Log.AddEntry("Playback device error: " + e.Message);
            }

        }

        private void SetMics()
        {
            try
            {
                // As with playback, a failure mid-loop keeps the microphones already added.
                MMDeviceCollection deviceCollection = _enum.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active);

                foreach (MMDevice device in deviceCollection)
                {
                    Microphone mic = new Microphone(device);
                    _microphones.Add(mic);

                    Logger.Log.AddEntry("Recording device: " + device.FriendlyName);
                }
            }
            catch (Exception e)
            {
                Logger.Log.AddEntry("Recording device error: " + e.Message);
            }
        }
        #endregion

        #region Save & Load
        public void SaveSettings()
        {
            SaveLoad.SaveSettings(_settingsPath, _fileName, _set, true);
        }

        private void _asm_ProcessClosed(DuckerASC Session)
        {
            if (ProcessClosed != null)
                ProcessClosed(Session);
        }

        private void _asm_NewSession(DuckerASC newSession)
        {
            if (NewSession != null)
                NewSession(newSession);
        }
        #endregion

        #region Hotkeys        
        /// <summary>
        /// _duckHotkeyPressed is held true between press and release and read by every Tick.
        /// _toggleHotkeyPressed guards the keyboard toggle against repeats.
        /// </summary>
        bool _duckHotkeyPressed = false;
        bool _toggleHotkeyPressed = false;
        void HookManager_KeyDown(KeyEventArgs e)
        {
            // Push-to-duck matches either an exact key plus modifiers or the special Control,
            // Shift and Alt handling.
            if (KeydataEqualsEvent(_set.HotkeyPTD, e) || SpecialKeyDataCases(_set.HotkeyPTD, e))
            {
                _duckHotkeyPressed = true;
            }

            // Key auto-repeat sends more key downs while the key is held: only the first flips.
            if (KeydataEqualsEvent(_set.HotkeyToggleOnOff, e) && !_toggleHotkeyPressed)
            {
                _toggleHotkeyPressed = true;
                Ducking = !Ducking;

                if (DuckingChanged != null)
                    DuckingChanged(Ducking);
            }
        }

        void HookManager_KeyUp(KeyEventArgs e)
        {
            if (KeydataEqualsEvent(_set.HotkeyPTD, e) || SpecialKeyDataCases(_set.HotkeyPTD, e))
            {
                _duckHotkeyPressed = false;
            }

            // Release matches on the key code alone, ignoring modifiers, so the guard clears even
            // if a modifier was let go first.
            if (_set.HotkeyToggleOnOff != null && e.KeyCode == _set.HotkeyToggleOnOff.Key)
                _toggleHotkeyPressed = false;
        }

        void HookManager2_MouseUp(MouseEventArgs e)
        {
            if (KeydataEqualsEvent(_set.HotkeyPTD, e))
            {
                _duckHotkeyPressed = false;
            }
        }
        void HookManager2_MouseDown(MouseEventArgs e)
        {
            if (KeydataEqualsEvent(_set.HotkeyPTD, e))
            {
                _duckHotkeyPressed = true;
            }

            // Unlike the keyboard path, this has no repeat guard, so each matching mouse press
            // flips ducking and raises DuckingChanged.
            if (KeydataEqualsEvent(_set.HotkeyToggleOnOff, e))
            {
                Ducking = !Ducking;
                if (DuckingChanged != null)
                    DuckingChanged(Ducking);
            }
        }

        /// <summary>
        /// Both the modifiers and the key code must be equal. For example, a Ctrl+F hotkey does not
        /// match Ctrl+Shift+F. Null input or any exception gives false.
        /// </summary>
        private bool KeydataEqualsEvent(KeyData kd, KeyEventArgs kea)
        {
            try
            {
                if (kd != null && kea != null)
                {
                    if (kea.Modifiers.Equals(kd.Modifiers))
                    {
                        if (kea.KeyCode.Equals(kd.Key))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e) { }

            return false;
        }

        // Key data that treat Control and Alt as individual keys and not just Modifiers.
        // If a combination with Control is selected, KeyDown event doesn't get fired.
        private bool SpecialKeyDataCases(KeyData kd, KeyEventArgs kea)
        {
            try
            {
                if (kd != null && kea != null)
                {
                    // A hotkey with no modifiers matches when it is a left or right Control, Shift
                    // or Menu key and the event carries that same key code.
                    if (kd.Modifiers.Equals(Keys.None))
                    {
                        if (kd.Key.Equals(Keys.LControlKey) && kea.KeyCode.Equals(Keys.LControlKey) || kd.Key.Equals(Keys.RControlKey) && kea.KeyCode.Equals(Keys.RControlKey) && kea.Control)
                        {
                            return true;
                        }
                        else if (kd.Key.Equals(Keys.LShiftKey) && kea.KeyCode.Equals(Keys.LShiftKey) || kd.Key.Equals(Keys.RShiftKey) && kea.KeyCode.Equals(Keys.RShiftKey) && kea.Shift)
                        {
                            return true;
                        }
                        else if (kd.Key.Equals(Keys.LMenu) && kea.KeyCode.Equals(Keys.LMenu) || kd.Key.Equals(Keys.RMenu) && kea.KeyCode.Equals(Keys.RMenu) && kea.Alt)
                        {
                            return true;
                        }
                    }
                    else if (kd.Modifiers.Equals(kea.Modifiers))
                    {
                        // With modifiers configured and matching, this checks whether the
                        // configured key is held now, rather than comparing the event's key code.
                        if (MouseKeyboardActivityMonitor.KeyboardState.GetCurrent().IsDown(kd.Key))
                            return true;
                    }
                }
            }
            catch (Exception e) { }
            return false;
        }

        private bool KeydataEqualsEvent(KeyData kd, MouseEventArgs mea)
        {
            try
            {
                // Matches only when the pressed button equals the stored MouseButtons value.
                if (kd != null && mea != null)
                    if (mea.Button.Equals(kd.MouseButtons))
                        return true;
            }
            catch (Exception e) { }


            return false;
        }
        #endregion

        #region Name Change
        private void _ncep_NameChanged(uint pid, string title)
        {
            // Title changes are ignored unless UpdateNames is set. Otherwise each DuckerASM
            // receives the process id and the new title.
            if (_set.UpdateNames)
            {
                for (int i = 0; i < _asmList.Count; i++)
                {
                    _asmList[i].UpdateName(pid, title);
                }
            }
        }
        #endregion

        #region Logic
        /// <summary>
        /// The order of a tick is: session logic, microphone peak and interrupt checks, gathering
        /// duck functions, removing nulls, ducking while on, and fading in.
        /// </summary>
        public void Tick()
        {
            for (int i = 0; i < _asmList.Count; i++)
            {
                // Audio & Hotkey Logic
                _asmList[i].Logic();
            }

            for (int i = 0; i < _microphones.Count; i++)
            {
                // Mic Logic
                if (_microphones[i].DefaultTrigger)
                    _microphones[i].PeakLogic(_set.TriggerPeakFunction);
                else
                    _microphones[i].PeakLogic();

                // Interrupt Logic
                _microphones[i].CheckInterrupt();
            }

            // Rebuilt every tick, so a source that stops requesting ducking drops out on the next
            // tick.
            List<DuckFunction> currentDuckFunctions = new List<DuckFunction>();

            // Trigger DuckFunction based on Hotkey
            if (_duckHotkeyPressed)
                currentDuckFunctions.Add(_set.TriggerDuckFunction);

            // Get all DuckFunctions from AudioSessions
            for (int i = 0; i < _asmList.Count; i++)
            {
                currentDuckFunctions.AddRange(_asmList[i].GetDuckFunctions());
            }

            // Get all DuckFunctions from microphone
            for (int i = 0; i < _microphones.Count; i++)
            {
                // A microphone contributes only when its threshold is exceeded and both Trigger
                // and TriggerOn are set.
                if (_microphones[i].ThresholdExeeded() && _microphones[i].Trigger && _microphones[i].TriggerOn)
                {
                    // Use default TriggerDuckFunction if scanned is using it. Dirty Fix...  
                    if (_microphones[i].DefaultTrigger)
                        currentDuckFunctions.Add(_set.TriggerDuckFunction);
                    else
                        currentDuckFunctions.Add(_microphones[i].GetDuckFunction());
                }
            }

            // Remove all null DuckFunctions
            for (int i = 0; i < currentDuckFunctions.Count; i++)
            {
                // Stepping i back after RemoveAt rechecks the element that shifted into slot i.
                // For example, [null, null, f] shrinks to [f].
                if (currentDuckFunctions[i] == null)
                {
                    currentDuckFunctions.RemoveAt(i);
                    i--;
                }
            }

            // FadeIn below runs even when ducking is off, so switching ducking off lets volumes
            // recover.
            if (_ducking)
            {
                // Handle AudioSessions
                for (int i = 0; i < _asmList.Count; i++)
                {
                    _asmList[i].Duck(currentDuckFunctions);
                }

                // Handle Microphones
                for (int i = 0; i < _microphones.Count; i++)
                {
                    _microphones[i].Duck(currentDuckFunctions);
                }
            }

            for (int i = 0; i < _asmList.Count; i++)
            {
                _asmList[i].FadeIn();
            }

            // Handle Microphones
            for (int i = 0; i < _microphones.Count; i++)
            {
                _microphones[i].FadeIn();
            }
        }
        #endregion

        public void ReturnVolumes()
        {
            Logger.Log.AddEntry("Returning volumes");
            foreach (DuckerASM enumerator in _asmList)
            {
                // Each enumerator restores its sessions first, then each microphone restores its
                // original volume.
                enumerator.ReturnVolumes();
            }

            foreach (Microphone mic in _microphones)
            {
                mic.ReturnOriginalVolume();
            }
            Logger.Log.AddEntry("Returning volumes - Complete");
        }

        public void UnRegister()
        {
            foreach (DuckerASM enumerator in _asmList)
            {
                enumerator.Unregister();
            }
            Hook.Dispose();
            _ncep.Unhook();
            _enum.UnregisterEndpointNotificationCallback(_notificationClient);
        }

        /// <summary>
        /// Builds a new list on each read, merging the sessions of every enumerator.
        /// </summary>
        public List<DuckerASC> AudioSessions
        {
            get
            {
                List<DuckerASC> sessions = new List<DuckerASC>();
                foreach (DuckerASM enumerator in _asmList)
                {
                    sessions.AddRange(enumerator.AudioSessions);
                }

                return sessions;
            }
        }

        /// <summary>
        /// Returns the live list itself, so callers see devices as stored here.
        /// </summary>
        public List<Microphone> Mics { get { return _microphones; } }

        public void ReplaceTemplate(string name, List<TemplateDASC> templates)
        {
            _set.ReplaceTemplate(name, templates);
        }

        #region Currrent Template
        // Loads the selected settings from the template Dictionary into the working settings
        // and applies them to all AudioSessions and microphones.
        public void LoadSettings(string selected)
        {
            try
            {
                if (!String.IsNullOrEmpty(selected))
                {
                    // The name and defaults are applied before the dictionary lookup. An unknown
                    // name therefore still leaves CurrentTemplateName set and defaults loaded when
                    // KeyNotFoundException is caught below.
                    _set.CurrentTemplateName = selected;
                    LoadDefaults();
                    // Copying makes later edits to RealCurrentTemplate leave the stored template
                    // unchanged.
                    _set.RealCurrentTemplate = DeepCopyTemplateList(_set.TemplateDictionary[selected]);

                    List<TemplateDASC> RCT = _set.RealCurrentTemplate;

                    // Load Microphone Settings
                    int i = 0;
                    while (i < _microphones.Count)
                    {
                        // A microphone is matched by its Device.ID against SessionIdentifier, and
                        // only the first match is applied.
                        if (RCT.Any(a => a.SessionIdentifier == _microphones[i].Device.ID))
                        {
                            TemplateDASC DASC = RCT.Where(a => a.SessionIdentifier == _microphones[i].Device.ID).FirstOrDefault();
                            if (DASC != null && _microphones[i] != null)
                            {
                                _microphones[i].LoadSettings(DASC);
                            }
                        }
                        i++;
                    }

                    // Load AudioSession settings
                    foreach (DuckerASM enumerator in _asmList)
                    {
                        try
                        {
                            // Every enumerator gets the working copy. A KeyNotFoundException from
                            // one is logged while the others still load.
                            enumerator.SetSettings(_set.RealCurrentTemplate);
                            enumerator.LoadSettings();
                        }
                        catch (KeyNotFoundException e)
                        {
                            Logger.Log.AddEntry(e.Message);
                        }
                    }

                    Logger.Log.AddEntry("Settings loaded.");
                }
                else
                    Logger.Log.AddEntry("No setting selected.");
            }
            catch (KeyNotFoundException e)
            {
                Logger.Log.AddEntry(e.Message);
            }
        }
        #endregion

        #region RealCurrentTemplate
        /// <summary>
        /// Setting this directly does not raise DuckingChanged; only the hotkey handlers raise it.
        /// </summary>
        public bool Ducking
        {
            get { return _ducking; }
            set { _ducking = value; }
        }

        // Adds a TemplateDASC to the RealCurrentTemplate.
        public void AddRealCurrentTemplate(TemplateDASC template)
        {
            // Adds without checking for an existing entry with the same SessionIdentifier.
            _set.RealCurrentTemplate.Add(template);
        }

        // Get TemplateDASC by SessionIdentifier from the RealCurrentTemplate.
        public TemplateDASC GetRealCurrentTemplate(string SessionIdentifier)
        {
            // Returns the first entry with that identifier, or null if there is none.
            return _set.RealCurrentTemplate.Where(a => a.SessionIdentifier == SessionIdentifier).FirstOrDefault();
        }

        // Returns the selected template from the template dictionary.
        public List<TemplateDASC> CurrentTemplate()
        {
            // An empty or unknown name gives a fresh empty list. Otherwise it returns the stored
            // list itself, so changes to it alter the template.
            if(_set.CurrentTemplateName != "" && _set.TemplateDictionary.ContainsKey(_set.CurrentTemplateName))
            {
                return _set.TemplateDictionary[_set.CurrentTemplateName];
            }
            return new List<TemplateDASC>();       
        }

        public List<TemplateDASC> RealCurrentTemplate()
        {
            var RCT = _set.RealCurrentTemplate;
            if (RCT != null)
                return RCT;
            // The fallback list is not stored in settings, so adding to it has no effect on the
            // working template.
            return new List<TemplateDASC>();
        }
        #endregion

        private List<TemplateDASC> DeepCopyTemplateList(List<TemplateDASC> source)
        {
            List<TemplateDASC> list = new List<TemplateDASC>();
            for (int i = 0; i < source.Count; i++)
            {
                // Builds a new TemplateDASC per element, so neither the list nor its element
                // references are shared with source.
                list.Add(new TemplateDASC(source[i]));
            }
            return list;
        }
    }
}
