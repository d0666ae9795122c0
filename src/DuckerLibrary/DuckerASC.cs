using DuckerLibrary.Functions;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;

namespace DuckerLibrary
{
    public class DuckerASC
    {
        /// <summary>
        /// Audio Session control ASC objekt, amit követ és úgymond manipulál
        /// </summary>
        private AudioSessionControl _asc = null;
        private AudioSessionEventHandler _aseh = null;
        /// <summary>
        /// Eseményleíró tag. Ha a Trigger peak, vagy ha a self peak be van kapcsolva
        /// </summary>
        List<DuckFunction> _dfTarget = new List<DuckFunction>();
        private DuckFunction _peakFunction = null;
        /// <summary>
        /// Trigger esemény leírása
        /// </summary>
        private DuckFunction _dfTrigger = null;
        /// <summary>
        /// Eredeti volume, amit a Ducking kezdetekor lementünk
        /// </summary>
        private float _levelOrig;
        private PeakFilter _filter = new PeakFilter(false);
        private PeakFilter _defaultFilter = new PeakFilter(false);
        /// <summary>
        /// Az ASC-t tartalmazó eszköz által mért peak, a magasságához adott szűrőn áthaladt peak (default, tehát az általános szűrőt használja)
        /// </summary>
        private float _filteredPeak;
        /// <summary>
        /// Korábbi peakek közül a legnagyobb (idővel lecsökken), elsősorban a Visualizerben használatos
        /// </summary>
        private float _maxPeak;
        /// <summary>
        /// Maximum volume az apphoz
        /// </summary>
        private float _maxVol = 1.0f;
        /// <summary>
        /// Aktuálisan beállított volume
        /// </summary>
        private float _levelCur;
        /// <summary>
        /// Ducking indításakor mért volume
        /// </summary>
        private float _levelAtDuck;
        /// <summary>
        /// A trigger threshold feletti szakasz alatt mért legnagyobb peak (a dinamikus szinthez)
        /// </summary>
        private float _tempMaxPeak;
        /// <summary>
        /// App minimum volume
        /// </summary>
        private float _minVol;
        /// <summary>
        /// Egyedi trigger threshold
        /// </summary>
        private float _triggerThreshold;
        private bool _defaultTrigger = false;
        /// <summary>
        /// Ducking event elindult
        /// </summary>
        private bool _duckStarted = false;
        /// <summary>
        /// Ducking event teljes volume belassult
        /// </summary>
        private bool _ducked = false;
        /// <summary>
        /// Utolsó ducking időpontja
        /// </summary>
        private DateTime _lastDuck = DateTime.MinValue;
        /// <summary>
        /// Ducking kezdetének időpontja
        /// </summary>
        private DateTime _foStarted = DateTime.MinValue;
        /// <summary>
        /// App élő processze
        /// </summary>
        Process p;
        /// <summary>
        /// Parent ID
        /// </summary>
        private string _parentID = "";
        private string _parentName = "";
        /// <summary>
        /// Megjelenített név
        /// </summary>
        private string _displayName = "";
        /// <summary>
        /// Ha a trigger peak az ASC-be kerül. Ekkor hallgatjuk a peakjét és ducking eseményt küldünk le mindenkinek
        /// </summary>
        public bool Trigger { get; set; }
        /// <summary>
        /// Ha az ASC beáll (ugyanúgy Ducking esemény történik, mintha Trigger volna) leduckolódunk valamennyire
        /// </summary>
        public bool Target { get; set; }
        /// <summary>
        /// Trigger funckiók engedélyezése
        /// </summary>
        public bool TriggerOn { get; set; }
        /// <summary>
        /// Ducking alacsony szinten tartási hatásának engedélyezése
        /// </summary>
        public bool TargetOn { get; set; }
        /// <summary>
        /// ASC indítási threshold értéke - alatta nem kezdődik el Ducking események, illetve ez alá lassul vissza hangja az ASC-nek
        /// </summary>
        public float TriggerThreshold
        {
            get
            {
                return _triggerThreshold;
            }
            set
            {
                // The value is stored before the event fires, so handlers read the new threshold.
                // Exceptions thrown by handlers are swallowed.
                _triggerThreshold = value;
                if (ThresholdChanged != null)
                {
                    try
                    {
                        ThresholdChanged();
                    }
                    catch (Exception) { }
                }
            }
        }
        /// <summary>
        /// Szint, amit eltérve elkezdjük lenyomni az ASC hangját
        /// </summary>
        public float DuckThreshold { get; set; }
        /// <summary>
        /// A mostani egyedi trigger threshold felülírva - a Duck funckiós lenyomás mértékét a peak alapján számítja
        /// </summary>
        public bool DynamicOn { get; set; }
        /// <summary>
        /// Ez feletti peak elérésekor vesszük le minimum a volumot (a trigger és a dinamikus threshold közötti peak estén értékes)
        /// </summary>
        public float DynamicThreshold { get; set; }
        /// <summary>
        /// Minimális csökkentés a dinamikus duckingnál
        /// </summary>
        public float MinReduction { get; set; }
        /// <summary>
        /// Default trigger beállítás
        /// </summary>
        public bool DefaultTrigger
        {
            get
            {
                return _defaultTrigger;
            }
            set
            {
                _defaultTrigger = value;
            }
        }
        /// <summary>
        /// Default target beállítás
        /// </summary>
        public bool DefaultTarget { get; set; }

        /// <summary>
        /// Min/max volume változásának leírása
        /// </summary>
        public delegate void MinMaxChangedEventHandler(object sender);
        /// <summary>
        /// Min/max volume változás esemény
        /// </summary>
        public event MinMaxChangedEventHandler MinMaxChanged;

        /// <summary>
        /// Beolvassa, ha a belefoglalt objektum processe leállt (pl.: lezárás)
        /// </summary>
        public delegate void ProcessClosedEventHandler(DuckerASC dasc);
        /// <summary>
        /// Beolvassa belefoglalt objektum processes lezárását
        /// </summary>
        public event ProcessClosedEventHandler ProcessClosed;

        public delegate void NameChangedEventHandler(String name);
        /// <summary>
        /// Belefoglalt objektum névcserélése esemény
        /// </summary>
        public event NameChangedEventHandler NameChanged;

        public delegate void ThresholdChangedEventHandler();
        /// <summary>
        /// Trigger threshold változás esemény
        /// </summary>
        public event ThresholdChangedEventHandler ThresholdChanged;

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                _displayName = value;
            }
        }

        /// <summary>
        /// Default (Master Volume) szűrő beállítása - az ASC-kre ezt alkalmazza, amíg nincs egyedi szűrője
        /// </summary>
        public PeakFilter DefaultFilter
        {
            get
            {
                return _defaultFilter;
            }
            set
            {
                // Only the input coefficients are copied into the existing default filter. The
                // Multiplier and output coefficients of the given filter are not carried over.
                _defaultFilter.SetRawInput(value.InputCoefficients);
            }
        }
        /// <summary>
        /// Saját szűrő beállítása
        /// </summary>
        public PeakFilter Filter { get { return _filter; }
            set
            {
                setFilter(value);
            }
        }

        private void _aseh_DisplayNameChanged(string name)
        {
            
        }

        /// <summary>
        /// Létrehozza a classt
        /// </summary>
        /// <param name="id">Parent ID</param>
        /// <param name="name">Parent neve</param>
        /// <param name="asc">Hozzárendelt ASC</param>
        public DuckerASC(AudioSessionControl asc, string id = "", string name = "")
        {
            _asc = asc;
            _parentID = id;
            _parentName = name;
            //register process callback
            try { p = Process.GetProcessById(ProcessID); }
            catch (ArgumentException ae)
            {
                Logger.Log.AddEntry(ae.Message);
                throw new ProcessNotFoundException(String.Format("{0} not found.", ProcessID));
            }

            if (p != null)
            {
                _asc.DisplayName = getProcessName((int)_asc.GetProcessID);
                DisplayName = _asc.DisplayName;

                // Exit events are not registered for the system sounds session.
                if (_asc.IsSystemSoundsSession)
                {
                    Logger.Log.AddEntry(p.ProcessName + " is system process.");
                }
                else
                {
                    try
                    {
                        // EnableRaisingEvents must be set before Exited is raised. Access can be
                        // denied, which throws Win32Exception and is only logged.
                        p.EnableRaisingEvents = true;
                        p.Exited += P_Exited;
                        Logger.Log.AddEntry(p.ProcessName + " registered for process exited event.");
                    }
                    catch (Win32Exception e1)
                    {
                        Logger.Log.AddEntry(Name + " could not register to exit event: " + e1.Message);
                    }
                }
            }
            else
            {
                Logger.Log.AddEntry("Process with id " + ProcessID + " doesn't exist.");
            }

            //register un-/registering for session ending callback
            _aseh = new AudioSessionEventHandler(this);
            _aseh.DisplayNameChanged += _aseh_DisplayNameChanged;
            _asc.RegisterEventClient(_aseh);

            // The volume at creation is taken both as the level to restore and as the level last
            // set by this object, so CheckInterrupt does not see a change at first.
            _levelOrig = _asc.SimpleAudioVolume.Volume;
            _levelCur = _asc.SimpleAudioVolume.Volume;

            _peakFunction = new DuckFunction(true);
            _peakFunction.PeakDefaults();

            _dfTrigger = new DuckFunction(false);
            _dfTrigger.DuckDefaults();

            TriggerThreshold = .5f;
            DuckThreshold = .0f;

            Trigger = false;
            Target = false;
            TargetOn = true;
            TriggerOn = true;

            DefaultTrigger = false;
            DefaultTarget = false;

            // This replaces the filter created at declaration with one built using true.
            _filter = new PeakFilter(true);
        }

        private void P_Exited(object sender, EventArgs e)
        {
            Logger.Log.AddEntry(Name+ " process exited.");

            // ProcessClosed is raised before the volume is restored and before the session is
            // disposed, so handlers can still reach the session.
            p.Exited -= P_Exited;

            if (ProcessClosed != null)
            {
                ProcessClosed(this);
            }

            try
            {
                ReturnOriginalVolume();
            }
            catch(Exception e1) { Logger.Log.AddEntry(Name + "couldn't return original volume: " + e1.Message); }
            // After this point _asc is null, and members that read it return defaults.
            _asc.Dispose();
            _asc = null;
        }

        public void Unregister()
        {
            if (p != null)
                p.Exited -= P_Exited;
            if (_asc != null)
                _asc.UnRegisterEventClient(_aseh);
        }

        public TemplateDASC GetTemplate()
        {
            return new TemplateDASC(this);
        }

        /// <summary>
        /// Default ducking settinges be/kiolvasás
        /// </summary>
        public DuckFunction Function
        {
            get { return _dfTrigger; }
            set
            {
                _dfTrigger.AttackFormula = value.AttackFormula;
                _dfTrigger.AttackLength = value.AttackLength;
                _dfTrigger.AttackPower = value.AttackPower;
                _dfTrigger.DuckPercent = value.DuckPercent;
                _dfTrigger.Length = value.Length;
                _dfTrigger.ReleaseFormula = value.ReleaseFormula;
                _dfTrigger.ReleaseLength = value.ReleaseLength;
                _dfTrigger.ReleasePower = value.ReleasePower;
                // ReleasePower2 is always forced to 0 for the trigger function, whatever the given
                // value holds.
                _dfTrigger.ReleasePower2 = 0f;
                _dfTrigger.SustainLength = value.SustainLength;
                _dfTrigger.LimitControl = value.LimitControl;
            }
        }

        /// <summary>
        /// Default peak fiterre vonatkozó függvény
        /// </summary>
        public DuckFunction PeakFunction
        {
            get { return _peakFunction; }
            set
            {
                _peakFunction.AttackFormula = value.AttackFormula;
                _peakFunction.AttackLength = value.AttackLength;
                _peakFunction.AttackPower = value.AttackPower;
                _peakFunction.DuckPercent = value.DuckPercent;
                _peakFunction.Length = value.Length;
                _peakFunction.ReleaseFormula = value.ReleaseFormula;
                _peakFunction.ReleaseLength = value.ReleaseLength;
                _peakFunction.ReleasePower = value.ReleasePower;
                _peakFunction.ReleasePower2 = value.ReleasePower2;
                _peakFunction.SustainLength = value.SustainLength;
                _peakFunction.LimitControl = value.LimitControl;
            }
        }

        /// <summary>
        /// ASC Név lering
        /// </summary>
        public string Name
        {
            get
            {
                if (_asc != null)
                {
                    return DisplayName;
                }
                return "";
            }
        }

        /// <summary>
        /// Process név, amihez az ASC data szól
        /// </summary>
        public string ProcessName
        {
            get
            {
                if (p != null)
                {
                    return p.ProcessName;
                }
                return "";
            }
        }

        /// <summary>
        /// Parent név lering
        /// </summary>
        public string ParentName
        {
            get
            {
                return _parentName;
            }
        }

        /// <summary>
        /// ASC nevének frissítése
        /// </summary>
        public void SetName()
        {
            if (_asc != null)
            {
                string name = getProcessName((int)_asc.GetProcessID);
                // An empty name, which getProcessName returns on failure, leaves the current name
                // unchanged.
                if (!String.IsNullOrWhiteSpace(name))
                {
                    _asc.DisplayName = name;
                    DisplayName = _asc.DisplayName;
                    if (NameChanged != null)
                        NameChanged(Name);
                }
            }
        }

        /// <summary>
        /// ASC nevének frissítése appcím meghatározásával
        /// </summary>
        public void SetName(String title)
        {
            if (_asc != null && p != null)
            {
                String name = p.ProcessName;
                // The title is appended only when it is not empty and differs from the process
                // name. The result matches getProcessName's "name: title" form.
                if (!String.IsNullOrWhiteSpace(title) && title != p.ProcessName)
                {
                    name += ": " + title;
                }
                if (!String.IsNullOrWhiteSpace(name))
                {
                    _asc.DisplayName = name;
                    DisplayName = _asc.DisplayName;
                    if (NameChanged != null)
                        NameChanged(Name);
                }
            }
        }

        /// <summary>
        /// Benn van-e a Trigger thresholdban
        /// </summary>
        /// <returns></returns>
        public bool TriggerThresholdExeeded()
        {
            if (_filteredPeak > TriggerThreshold)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Benne van-e a ducking thresholdben
        /// </summary>
        /// <returns></returns>
        public bool DuckThresholdExeeded()
        {
            if (_filteredPeak > DuckThreshold)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Aktuális hangerő lekérése és beállítása
        /// </summary>
        public float Volume
        {
            get
            {
                if (_asc != null)
                    return _asc.SimpleAudioVolume.Volume;
                return 0f;
            }
            set
            {
                if (_asc != null)
                {
                    _asc.SimpleAudioVolume.Volume = value;
                }
            }
        }

        /// <summary>
        /// Eredeti hangerő lekérése
        /// </summary>
        public float OriginalVolume
        {
            get
            {
                return _levelOrig;
            }
        }

        /// <summary>
        /// Saját szűrő beállítása
        /// </summary>
        private void setFilter(PeakFilter f)
        {
            if (f != null)
            {
                // Copies the coefficients and Multiplier into the existing filter instance, so the
                // caller's list is not shared.
                _filter.InputCoefficients.Clear();
                for (int i = 0; i < f.InputCoefficients.Count; i++)
                {
                    _filter.InputCoefficients.Add(f.InputCoefficients[i]);
                }

                _filter.Multiplier = f.Multiplier;
            }
        }

        /// <summary>
        /// Aktív-e az ASC
        /// </summary>
        public bool isActive
        {
            get
            {
                if (_asc != null && _asc.State == AudioSessionState.AudioSessionStateActive)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Inaktív-e
        /// </summary>
        public bool isInActive
        {
            get
            {
                if (_asc != null && _asc.State == AudioSessionState.AudioSessionStateInactive)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Hangerő visszaállítása
        /// </summary>
        public void ReturnOriginalVolume()
        {
            try
            {
                Volume = OriginalVolume;
            }
            catch (Exception e)
            {
                Logger.Log.AddEntry(Name + " volume return error: " + e.Message);
            }
        }

        /// <summary>
        /// Leképzi a kapott függvény alapján a volumot
        /// </summary>
        /// <param name="functions"></param>
        public void Duck(List<DuckFunction> functions)
        {
            // An empty list is rejected here, so the Average call below never runs on an empty
            // sequence and never throws.
            if (Target && TargetOn && functions.Count > 0 && DuckThresholdExeeded())
            {
                // The target function list is replaced unless the session is already ducked and
                // its current level is below the mean DuckPercent. This keeps an ongoing duck from
                // restarting on a shallower set of functions.
                if (!_ducked || !(_levelCur < functions.Average(a => a.DuckPercent)))
                    _dfTarget = new List<DuckFunction>(functions);
                // CalculateValueAt(0) gives the curve value at its start. Taking the minimum with
                // _levelCur means a repeated Duck call can only keep the volume where it is or
                // lower it, never raise it.
                Volume = Limit(Math.Min(CalculateValueAt(0f) * _levelOrig, _levelCur));
                _levelCur = Volume;
                _lastDuck = DateTime.Now;
                // The start time and start level are recorded only on the first call of a duck.
                // FadeIn measures its timeline from this point, so later calls must not move it.
                if (!_duckStarted)
                {
                    _foStarted = DateTime.Now;
                    _levelAtDuck = Volume;
                }
                _duckStarted = true;
                _ducked = true;
            }
        }

        /// <summary>
        /// Felerősítés (ducking nélküli haladás)
        /// </summary>
        public void FadeIn()
        {
            if (_dfTarget.Count > 0)
            {
                // First phase: for AttackLength × Length milliseconds after the duck started, the
                // volume follows the rescaled curve below. Example: AttackLength 0.2 and Length
                // 2000 give 400 ms. The largest values across the target functions set the window.
                if (DateTime.Now < _foStarted + new TimeSpan(0, 0, 0, 0, (int)(_dfTarget.Max(a => a.AttackLength) * (_dfTarget.Max(a => a.Length))))
                    && _lastDuck > DateTime.MinValue)
                {
                    var duckPercent = _dfTarget.Average(a => a.DuckPercent);
                    float levelMid = Math.Min(_levelOrig, _maxVol) * duckPercent;
                    float levelFrom = _levelAtDuck - levelMid;
                    float pos = CalculateValueAt((float)(DateTime.Now - _foStarted).TotalMilliseconds / (_dfTarget.Max(a => a.Length)));

                    /*Transzformálás az eltérésre =*/
                    float levelCurrent = levelMid + (pos - duckPercent) / (CalculateValueAt(0.0f) - duckPercent) * levelFrom;
                    Volume = Limit(levelCurrent);
                    _levelCur = Volume;
                    return;
                }
                else if (DateTime.Now < _foStarted + new TimeSpan(0, 0, 0, 0, (_dfTarget.Max(a => a.Length)))
                    && _lastDuck > DateTime.MinValue)
                {
                    _duckStarted = false;
                    Volume = Limit(CalculateValueAt((float)(DateTime.Now - _foStarted).TotalMilliseconds / (_dfTarget.Max(a => a.Length))) * Math.Min(_levelOrig, _maxVol));
                    _levelCur = Volume;
                    return;
                }
                // Past the whole curve, or when no duck was ever recorded, the session goes back
                // to its original volume within the limits and all duck state is cleared.
                Volume = Limit(Math.Min(_levelOrig, _maxVol));
                _levelCur = Volume;
                _duckStarted = false;
                _ducked = false;
            }
        }

        /// <summary>
        /// Ellenőrzi, hogy nem változott-e volume, hogy felüldefiniálja a mostanit. Ha externális változás van.
        /// </summary>
        public void CheckInterrupt()
        {
            // Any difference from the last volume this object set is treated as a change made
            // outside it. The new value becomes the baseline to restore, the min and max limits
            // widen to include it, and any running duck is cancelled.
            if (_levelCur != Volume && _asc != null)
            {
                _levelOrig = Volume;
                _levelCur = _levelOrig;
                if (_levelCur > _maxVol)
                {
                    _maxVol = _levelCur;
                    if (MinMaxChanged != null)
                        MinMaxChanged(this);
                }
                if (_levelCur < _minVol)
                {
                    _minVol = _levelCur;
                    if (MinMaxChanged != null)
                        MinMaxChanged(this);
                }
                // With _lastDuck reset to MinValue, FadeIn skips both timed phases and goes
                // straight to restoring the original volume.
                _lastDuck = DateTime.MinValue;
                _foStarted = DateTime.MinValue;
                _duckStarted = false;
            }
        }

        /// <summary>
        /// Trigger logika lefuttatása és szűrőrekalkulálása
        /// </summary>
        public void PeakLogic()
        {
            if (_asc != null)
            {
                // The raw meter value is shaped by the peak function and then passed through this
                // session's own filter. When the session is gone, 0 is fed in so the filter still
                // decays.
                _filteredPeak = _filter.Filter(_peakFunction.ValueAt(_asc.AudioMeterInformation.MasterPeakValue));
            }
            else
            {
                _filteredPeak = _filter.Filter(0f);
            }

            // _tempMaxPeak holds the highest filtered peak only while the trigger threshold stays
            // exceeded. It resets to 0 as soon as the peak drops below, which makes DynamicLevel
            // return 0.
            if (TriggerThresholdExeeded())
            {
                if (_filteredPeak > _tempMaxPeak)
                {
                    _tempMaxPeak = _filteredPeak;
                }
            }
            else { _tempMaxPeak = 0f; }

            if (_filteredPeak > _maxPeak)
            {
                _maxPeak = _filteredPeak;
            }
            else
            {
                // When the peak is not rising, the maximum decays slowly toward the current peak:
                // each call keeps 98% of the old maximum. Example: max 1.0 and peak 0 give 0.98.
                _maxPeak = (float)(0.98 * _maxPeak + 0.02 * _filteredPeak);
            }
        }

        /// <summary>
        /// Más metódus (de mint a fentsebbi) és default szűrőt futtat le
        /// </summary>
        public void PeakLogic(DuckFunction defPeak)
        {
            if (_asc != null && defPeak != null && DefaultFilter != null)
            {
                // Same as PeakLogic(), but uses the shared default filter and the given peak
                // function, and leaves _tempMaxPeak unchanged.
                _filteredPeak = DefaultFilter.Filter(defPeak.ValueAt(_asc.AudioMeterInformation.MasterPeakValue));
            }
            else
            {
                _filteredPeak = DefaultFilter.Filter(0f);
            }

            if (_filteredPeak > _maxPeak)
            {
                _maxPeak = _filteredPeak;
            }
            else
            {
                _maxPeak = (float)(0.98 * _maxPeak + 0.02 * _filteredPeak);
            }
        }

        /// <summary>
        /// Kapott idő alapján meghatározza a volumot
        /// </summary>
        /// <param name="f">adott idő milliszekundumban</param>
        /// <returns></returns>
        public float CalculateValueAt(float f)
        {
            if (_dfTarget != null)
            {
                float value = 0f;
                for (int i = 0; i < _dfTarget.Count; i++)
                {
                    if (_dfTarget[i] != null)
                        value += _dfTarget[i].ValueAt(f);
                }
                // Returns the mean over all entries, with null entries counted as 0. An empty list
                // divides 0 by 0, which gives NaN for a float.
                return value / _dfTarget.Count;
            }
            return 1f;
        }

        /// <summary>
        /// Limitbe belerakja az értéket
        /// </summary>
        /// <param name="val">Adott érték</param>
        /// <returns></returns>
        private float Limit(float val)
        {
            // Clamps the value to [_minVol, _maxVol]. If _minVol is above _maxVol, the minimum
            // wins.
            return Math.Max(Math.Min(val, _maxVol), _minVol);
        }

        /// <summary>
        /// Dinamikus thresholdhoz kalkulál
        /// </summary>
        /// <returns></returns>
        private float DynamicLevel()
        {
            if (_tempMaxPeak <= TriggerThreshold)
            {
                return 0f;
            }
            else if (_tempMaxPeak > DynamicThreshold)
            {
                return 1f;
            }
            else
            {
                // Maps a peak between TriggerThreshold and DynamicThreshold linearly onto 0..1.
                // Example: trigger 0.5, dynamic 0.9 and peak 0.7 give 0.5. If the two thresholds
                // are equal, this branch is never reached, because the checks above return first.
                return (_tempMaxPeak - TriggerThreshold) / (DynamicThreshold - TriggerThreshold);
            }
        }

        /// <summary>
        /// Jelenlegi Ducking event leírása
        /// </summary>
        /// <returns>DuckFunction, amit lejátszik</returns>
        public DuckFunction GetDuckFunction()
        {
            if (DynamicOn)
            {
                // Returns a copy so that the dynamic DuckPercent is never written into the stored
                // trigger function.
                var tdf = new DuckFunction(_dfTrigger);
                // The reduction rises linearly from MinReduction at level 0 to 1 − DuckPercent at
                // level 1. Example: original 1, MinReduction 0.1, DuckPercent 0.3 and level 0.5
                // give 1 − 0.1 − 0.5·0.6 = 0.6.
                tdf.DuckPercent = OriginalVolume * (1.0f - MinReduction - DynamicLevel() * (1.0f - tdf.DuckPercent - MinReduction));
                return tdf;
            }
            return _dfTrigger;
        }

        /// <summary>
        /// Szűrt peak (indításhoz)
        /// </summary>
        public float Peak
        {
            get
            {
                return _filteredPeak;
            }
        }

        /// <summary>
        /// Nyers peak (indításhoz)
        /// </summary>
        public float RawPeak
        {
            get
            {
                if (_asc != null)
                {
                    return _asc.AudioMeterInformation.MasterPeakValue;
                }
                return 0f;
            }
        }

        /// <summary>
        /// Max peak lekérése (visualizer használja)
        /// </summary>
        public float MaxPeak
        {
            get
            {
                return _maxPeak;
            }
        }

        /// <summary>
        /// ASC minimum volume
        /// </summary>
        public float MinVolume
        {
            get
            {
                return _minVol;
            }
            set
            {
                _minVol = value;
                // Reapplies the clamp right away, so a new limit moves the current session volume
                // into range.
                Volume = Limit(_levelCur);
                _levelCur = Volume;
            }
        }

        /// <summary>
        /// ASC maximum volume
        /// </summary>
        public float MaxVolume
        {
            get
            {
                return _maxVol;
            }
            set
            {
                _maxVol = value;
                Volume = Limit(_levelCur);
                _levelCur = Volume;
            }
        }

        /// <summary>
        /// ASC lekérése
        /// </summary>
        public AudioSessionControl ASC
        {
            get
            {
                return _asc;
            }
        }
        
        /// <summary>
        /// Process ID
        /// </summary>
        public int ProcessID
        {
            get
            {
                if (_asc != null)
                {
                    return (int)_asc.GetProcessID;
                }
                return -1;
            }
        }

        /// <summary>
        /// ProcessUint lekérése
        /// </summary>
        public uint ProcessIDuint
        {
            get
            {
                if (_asc != null)
                {
                    return _asc.GetProcessID;
                }
                return 0;
            }
        }

        public string SessionIdentifier {
            get {
                return _asc != null ? _asc.GetSessionIdentifier : "";
            }
        }

        public string PreciseIdentifier {
            get {
                return _asc != null ? _asc.GetSessionIdentifier + _asc.GetSessionInstanceIdentifier : "";
            }
        }

        /// <summary>
        /// Icon file path
        /// </summary>
        public string IconPath
        {
            get
            {
                if (_asc != null)
                {
                    return _asc.IconPath;
                }
                return "";
            }
        }

        /// <summary>
        /// Beolvasás TemplateDASC alapján
        /// </summary>
        /// <param name="temp"></param>
        public void LoadSettings(TemplateDASC temp)
        {
            Trigger = temp.Trigger;
            Target = temp.Target;
            TriggerOn = temp.TriggerOn;
            TargetOn = temp.TargetOn;
            DynamicOn = temp.DynamicOn;
            DefaultTarget = temp.DefaultTarget;
            DefaultTrigger = temp.DefaultTrigger;
            // The restored original volume becomes the level FadeIn and ReturnOriginalVolume go
            // back to.
            _levelOrig = temp.OriginalVolume;
            DynamicThreshold = temp.DynamicThreshold;
            DuckThreshold = temp.DuckThreshold;
            TriggerThreshold = temp.TriggerThreshold;
            MinVolume = temp.MinVolume;
            MaxVolume = temp.MaxVolume;

            // Unlike the Filter setter, this replaces the filter, and the coefficient lists from
            // the template are assigned, not copied.
            _filter = new PeakFilter(false);
            _filter.InputCoefficients = temp.InputCoefficients;
            _filter.OutputCoefficients = temp.OutputCoefficients;
            _filter.Multiplier = temp.Multiplier;

            if (_dfTrigger == null)
                _dfTrigger = new DuckFunction(false);
            _dfTrigger.DuckPercent = temp.DF_DuckLevel;
            _dfTrigger.Length = temp.DF_TotalLength;
            _dfTrigger.AttackLength = temp.DF_AttackLength;
            _dfTrigger.SustainLength = temp.DF_SustainLength;
            _dfTrigger.ReleaseLength = temp.DF_ReleaseLength;
            _dfTrigger.AttackPower = temp.DF_AttackPower;
            _dfTrigger.ReleasePower = temp.DF_ReleasePower;
            _dfTrigger.ReleasePower2 = 0f;
            _dfTrigger.AttackFormula = (Functions.Function.Formula)temp.DF_AttackFormula;
            _dfTrigger.ReleaseFormula = (Functions.Function.Formula)temp.DF_ReleaseFormula;
            _dfTrigger.LimitControl = temp.DF_LimitControl;

            if (_peakFunction == null)
                _peakFunction = new DuckFunction(false);
            _peakFunction.DuckPercent = temp.Peak_DuckLevel;
            _peakFunction.Length = temp.Peak_TotalLength;
            _peakFunction.AttackLength = temp.Peak_AttackLength;
            _peakFunction.SustainLength = temp.Peak_SustainLength;
            _peakFunction.ReleaseLength = temp.Peak_ReleaseLength;
            _peakFunction.AttackPower = temp.Peak_AttackPower;
            _peakFunction.ReleasePower = temp.Peak_ReleasePower;
            _peakFunction.ReleasePower2 = temp.Peak_ReleasePower2;
            _peakFunction.AttackFormula = (Functions.Function.Formula)temp.Peak_AttackFormula;
            _peakFunction.ReleaseFormula = (Functions.Function.Formula)temp.Peak_ReleaseFormula;
            _peakFunction.LimitControl = temp.Peak_LimitControl;
        }

        /// <summary>
        /// Process névlekérés
        /// </summary>
        /// <param name="id">Adott process ID</param>
        /// <returns></returns>
        private string getProcessName(int id)
        {
            try
            {
                string name = "";
                using (Process p = Process.GetProcessById(id))
                {
                    if (p != null)
                    {
                        name = p.ProcessName;
                        // The window title is appended only when it is not blank and differs from
                        // the process name.
                        if (!String.IsNullOrWhiteSpace(p.MainWindowTitle) && p.MainWindowTitle != p.ProcessName)
                        {
                            name += ": " + p.MainWindowTitle;
                        }
                    }
                }
                return name;
            }
            catch (Exception e) { Logger.Log.AddEntry(e.Message); }
            return "";
        }

        public override string ToString()
        {
            string display = String.Format("[{0}]", ParentName);

            display += " " + Name;

            // A session whose process has exited is shown as Expired.
            switch (_asc != null ? _asc.State : AudioSessionState.AudioSessionStateExpired)
            {
                case AudioSessionState.AudioSessionStateInactive:
                    display += " (Inactive)";
                    break;
                case AudioSessionState.AudioSessionStateActive:
                    display += " (Active)";
                    break;
                case AudioSessionState.AudioSessionStateExpired:
                    display += " (Expired)";
                    break;
            }
            return display;
        }
    }
}
