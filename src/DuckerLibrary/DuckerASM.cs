using System.Collections.Generic;
using System.Linq;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;

namespace DuckerLibrary
{
    /// <summary>
    /// The sessions of one playback device, each wrapped in a DuckerASC. Sessions come in and go
    /// on the audio system's and the processes' threads, so the list is only read through copies.
    /// </summary>
    public class DuckerASM
    {
        public delegate void NewSessionEventHandler(DuckerASC newSession);
        public event NewSessionEventHandler NewSession;
        public delegate void ProcessClosedEventHandler(DuckerASC session);
        public event ProcessClosedEventHandler ProcessClosed;

        private readonly MMDevice _device;
        private readonly AudioSessionManager _manager;
        private readonly List<DuckerASC> _sessions = new List<DuckerASC>();
        private Settings _settings;
        private List<TemplateDASC> _templates;

        public DuckerASM(MMDevice device)
        {
            _device = device;
            _manager = device.AudioSessionManager;
            _manager.OnSessionCreated += _manager_OnSessionCreated;

            SessionCollection sessions = _manager.Sessions;
            for (int i = 0; i < sessions.Count; i++)
            {
                Add(sessions[i]);
            }
        }

        private DuckerASC Add(AudioSessionControl asc)
        {
            try
            {
                DuckerASC session = new DuckerASC(asc, _device.ID, _device.FriendlyName);
                session.ProcessClosed += Session_ProcessClosed;
                lock (_sessions)
                    _sessions.Add(session);
                return session;
            }
            catch (ProcessNotFoundException e)
            {
                Logger.Log.AddEntry("Session skipped: " + e.Message);
                return null;
            }
        }

        private void _manager_OnSessionCreated(object sender, IAudioSessionControl newSession)
        {
            DuckerASC session = Add(new AudioSessionControl(newSession));
            if (session == null)
                return;

            if (_settings != null)
                session.DefaultFilter = _settings.DefaultFilter;
            LoadSettings(session);

            Logger.Log.AddEntry("New session: " + session.Name);
            if (NewSession != null)
                NewSession(session);
        }

        private void Session_ProcessClosed(DuckerASC session)
        {
            lock (_sessions)
                _sessions.Remove(session);

            if (ProcessClosed != null)
                ProcessClosed(session);
        }

        public List<DuckerASC> AudioSessions
        {
            get
            {
                lock (_sessions)
                    return _sessions.ToList();
            }
        }

        public void SetSettings(Settings settings)
        {
            _settings = settings;
        }

        public void SetSettings(List<TemplateDASC> templates)
        {
            _templates = templates;
        }

        /// <summary>
        /// Puts each session back to what a new DuckerASC has, with the settings' default filter.
        /// The defaults come in through a template, so that the filter is replaced and not
        /// cleared: its coefficients may be those of a saved template.
        /// </summary>
        public void LoadDefaults(Settings settings)
        {
            foreach (DuckerASC session in AudioSessions)
            {
                session.LoadSettings(DefaultTemplate(session.OriginalVolume));
                session.DefaultFilter = settings.DefaultFilter;
            }
        }

        internal static TemplateDASC DefaultTemplate(float originalVolume)
        {
            PeakFilter filter = new PeakFilter(true);
            DuckFunction duck = new DuckFunction(false);
            DuckFunction peak = new DuckFunction(true);
            return new TemplateDASC
            {
                TriggerOn = true,
                TargetOn = true,
                OriginalVolume = originalVolume,
                TriggerThreshold = .5f,
                MaxVolume = 1f,
                Multiplier = filter.Multiplier,
                InputCoefficients = filter.InputCoefficients,
                OutputCoefficients = filter.OutputCoefficients,
                DF_DuckLevel = duck.DuckPercent,
                DF_TotalLength = duck.Length,
                DF_AttackLength = duck.AttackLength,
                DF_SustainLength = duck.SustainLength,
                DF_ReleaseLength = duck.ReleaseLength,
                DF_AttackPower = duck.AttackPower,
                DF_ReleasePower = duck.ReleasePower,
                DF_AttackFormula = (int)duck.AttackFormula,
                DF_ReleaseFormula = (int)duck.ReleaseFormula,
                DF_LimitControl = duck.LimitControl,
                Peak_DuckLevel = peak.DuckPercent,
                Peak_TotalLength = peak.Length,
                Peak_AttackLength = peak.AttackLength,
                Peak_SustainLength = peak.SustainLength,
                Peak_ReleaseLength = peak.ReleaseLength,
                Peak_AttackPower = peak.AttackPower,
                Peak_ReleasePower = peak.ReleasePower,
                Peak_ReleasePower2 = peak.ReleasePower2,
                Peak_AttackFormula = (int)peak.AttackFormula,
                Peak_ReleaseFormula = (int)peak.ReleaseFormula,
                Peak_LimitControl = peak.LimitControl
            };
        }

        /// <summary>
        /// Gives each session the template entry with its SessionIdentifier.
        /// </summary>
        public void LoadSettings()
        {
            foreach (DuckerASC session in AudioSessions)
            {
                LoadSettings(session);
            }
        }

        private void LoadSettings(DuckerASC session)
        {
            TemplateDASC template = _templates == null ? null : _templates.FirstOrDefault(t => t.SessionIdentifier == session.SessionIdentifier);
            if (template != null)
                session.LoadSettings(template);
        }

        /// <summary>
        /// Peak logic, through the default trigger's peak function where the session uses it, and
        /// the check for volume changes made outside the program.
        /// </summary>
        public void Logic()
        {
            foreach (DuckerASC session in AudioSessions)
            {
                if (session.DefaultTrigger)
                    session.PeakLogic(_settings.TriggerPeakFunction);
                else
                    session.PeakLogic();

                session.CheckInterrupt();
            }
        }

        /// <summary>
        /// The duck functions of the triggers over their threshold.
        /// </summary>
        public List<DuckFunction> GetDuckFunctions()
        {
            List<DuckFunction> functions = new List<DuckFunction>();
            foreach (DuckerASC session in AudioSessions)
            {
                if (session.TriggerThresholdExeeded() && session.Trigger && session.TriggerOn)
                {
                    if (session.DefaultTrigger)
                        functions.Add(_settings.TriggerDuckFunction);
                    else
                        functions.Add(session.GetDuckFunction());
                }
            }
            return functions;
        }

        public void Duck(List<DuckFunction> functions)
        {
            foreach (DuckerASC session in AudioSessions)
            {
                session.Duck(functions);
            }
        }

        public void FadeIn()
        {
            foreach (DuckerASC session in AudioSessions)
            {
                session.FadeIn();
            }
        }

        public void ReturnVolumes()
        {
            foreach (DuckerASC session in AudioSessions)
            {
                session.ReturnOriginalVolume();
            }
        }

        public void Unregister()
        {
            _manager.OnSessionCreated -= _manager_OnSessionCreated;
            foreach (DuckerASC session in AudioSessions)
            {
                session.Unregister();
            }
        }

        public void UpdateName(uint pid, string title)
        {
            foreach (DuckerASC session in AudioSessions.Where(s => s.ProcessIDuint == pid))
            {
                session.SetName(title);
            }
        }
    }
}
