using System;
using System.Collections.Generic;
using System.Linq;
using NAudio.CoreAudioApi;

namespace DuckerLibrary
{
    /// <summary>
    /// A capture device, both trigger and target: DuckerASC's members and rules, applied to the
    /// device's endpoint volume and meter.
    /// </summary>
    public class Microphone
    {
        public delegate void MinMaxChangedEventHandler(object sender);
        public event MinMaxChangedEventHandler MinMaxChanged;

        private readonly MMDevice _device;
        private List<DuckFunction> _dfTarget = new List<DuckFunction>();
        private DuckFunction _peakFunction = new DuckFunction(true);
        private DuckFunction _dfTrigger = new DuckFunction(false);
        private PeakFilter _filter = new PeakFilter(true);
        private PeakFilter _defaultFilter = new PeakFilter(false);
        private float _levelOrig;
        private float _levelCur;
        private float _levelAtDuck;
        private float _filteredPeak;
        private float _maxPeak;
        private float _tempMaxPeak;
        private float _minVol;
        private float _maxVol = 1.0f;
        private bool _duckStarted = false;
        private bool _ducked = false;
        private DateTime _lastDuck = DateTime.MinValue;
        private DateTime _foStarted = DateTime.MinValue;

        public bool Trigger { get; set; }
        public bool Target { get; set; }
        public bool TriggerOn { get; set; }
        public bool TargetOn { get; set; }
        public bool DynamicOn { get; set; }
        public bool DefaultTrigger { get; set; }
        public bool DefaultTarget { get; set; }
        public float TriggerThreshold { get; set; }
        public float DuckThreshold { get; set; }
        public float DynamicThreshold { get; set; }
        public float MinReduction { get; set; }

        public Microphone(MMDevice device)
        {
            _device = device;
            _levelOrig = Volume;
            _levelCur = Volume;
            TriggerThreshold = .5f;
            TriggerOn = true;
            TargetOn = true;
        }

        public MMDevice Device { get { return _device; } }

        public string Name { get { return _device.FriendlyName; } }

        public string GetIdentifier()
        {
            return _device.ID;
        }

        public DuckFunction Function { get { return _dfTrigger; } }

        public DuckFunction PeakFunction { get { return _peakFunction; } }

        public PeakFilter Filter { get { return _filter; } }

        /// <summary>
        /// Only the input coefficients are taken, as for DuckerASC.
        /// </summary>
        public PeakFilter DefaultFilter
        {
            get { return _defaultFilter; }
            set { _defaultFilter.SetRawInput(value.InputCoefficients); }
        }

        public float Volume
        {
            get { return _device.AudioEndpointVolume.MasterVolumeLevelScalar; }
            set { _device.AudioEndpointVolume.MasterVolumeLevelScalar = value; }
        }

        public float OriginalVolume { get { return _levelOrig; } }

        public float Peak { get { return _filteredPeak; } }

        public float RawPeak { get { return _device.AudioMeterInformation.MasterPeakValue; } }

        public float MaxPeak { get { return _maxPeak; } }

        public float MinVolume
        {
            get { return _minVol; }
            set
            {
                _minVol = value;
                Volume = Limit(_levelCur);
                _levelCur = Volume;
            }
        }

        public float MaxVolume
        {
            get { return _maxVol; }
            set
            {
                _maxVol = value;
                Volume = Limit(_levelCur);
                _levelCur = Volume;
            }
        }

        /// <summary>
        /// Puts the microphone back to what a new one has, with the settings' default filter.
        /// </summary>
        public void LoadDefaults(Settings settings)
        {
            LoadSettings(DuckerASM.DefaultTemplate(_levelOrig));
            DefaultFilter = settings.DefaultFilter;
        }

        public void LoadSettings(TemplateDASC temp)
        {
            Trigger = temp.Trigger;
            Target = temp.Target;
            TriggerOn = temp.TriggerOn;
            TargetOn = temp.TargetOn;
            DynamicOn = temp.DynamicOn;
            DefaultTarget = temp.DefaultTarget;
            DefaultTrigger = temp.DefaultTrigger;
            _levelOrig = temp.OriginalVolume;
            DynamicThreshold = temp.DynamicThreshold;
            DuckThreshold = temp.DuckThreshold;
            TriggerThreshold = temp.TriggerThreshold;
            MinVolume = temp.MinVolume;
            MaxVolume = temp.MaxVolume;

            _filter = new PeakFilter(false);
            _filter.InputCoefficients = temp.InputCoefficients;
            _filter.OutputCoefficients = temp.OutputCoefficients;
            _filter.Multiplier = temp.Multiplier;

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

        public TemplateDASC GetTemplate()
        {
            return new TemplateDASC(this);
        }

        /// <summary>
        /// A volume other than the one last set here was set outside the program: it becomes the
        /// volume to return to, the limits widen to it and a running duck stops.
        /// </summary>
        public void CheckInterrupt()
        {
            if (_levelCur != Volume)
            {
                _levelOrig = Volume;
                _levelCur = _levelOrig;
                if (_levelCur > _maxVol)
                {
                    _maxVol = _levelCur;
                    MinMaxChanged?.Invoke(this);
                }
                if (_levelCur < _minVol)
                {
                    _minVol = _levelCur;
                    MinMaxChanged?.Invoke(this);
                }
                _lastDuck = DateTime.MinValue;
                _foStarted = DateTime.MinValue;
                _duckStarted = false;
            }
        }

        public void PeakLogic()
        {
            _filteredPeak = _filter.Filter(_peakFunction.ValueAt(RawPeak));

            if (ThresholdExeeded())
            {
                if (_filteredPeak > _tempMaxPeak)
                    _tempMaxPeak = _filteredPeak;
            }
            else
            {
                _tempMaxPeak = 0f;
            }
            UpdateMaxPeak();
        }

        /// <summary>
        /// Through the default filter and the given peak function.
        /// </summary>
        public void PeakLogic(DuckFunction defPeak)
        {
            _filteredPeak = _defaultFilter.Filter(defPeak != null ? defPeak.ValueAt(RawPeak) : 0f);
            UpdateMaxPeak();
        }

        private void UpdateMaxPeak()
        {
            if (_filteredPeak > _maxPeak)
                _maxPeak = _filteredPeak;
            else
                _maxPeak = (float)(0.98 * _maxPeak + 0.02 * _filteredPeak);
        }

        /// <summary>
        /// Over the trigger threshold.
        /// </summary>
        public bool ThresholdExeeded()
        {
            return _filteredPeak > TriggerThreshold;
        }

        private bool DuckThresholdExeeded()
        {
            return _filteredPeak > DuckThreshold;
        }

        private float Limit(float val)
        {
            return Math.Max(Math.Min(val, _maxVol), _minVol);
        }

        private float DynamicLevel()
        {
            if (_tempMaxPeak <= TriggerThreshold)
                return 0f;
            if (_tempMaxPeak > DynamicThreshold)
                return 1f;
            return (_tempMaxPeak - TriggerThreshold) / (DynamicThreshold - TriggerThreshold);
        }

        public DuckFunction GetDuckFunction()
        {
            if (DynamicOn)
            {
                DuckFunction tdf = new DuckFunction(_dfTrigger);
                tdf.DuckPercent = OriginalVolume * (1.0f - MinReduction - DynamicLevel() * (1.0f - tdf.DuckPercent - MinReduction));
                return tdf;
            }
            return _dfTrigger;
        }

        /// <summary>
        /// The mean of the target functions at f.
        /// </summary>
        private float CalculateValueAt(float f)
        {
            float value = 0f;
            foreach (DuckFunction df in _dfTarget)
            {
                if (df != null)
                    value += df.ValueAt(f);
            }
            return value / _dfTarget.Count;
        }

        public void Duck(List<DuckFunction> functions)
        {
            if (Target && TargetOn && functions.Count > 0 && DuckThresholdExeeded())
            {
                if (!_ducked || !(_levelCur < functions.Average(a => a.DuckPercent)))
                    _dfTarget = new List<DuckFunction>(functions);
                Volume = Limit(Math.Min(CalculateValueAt(0f) * _levelOrig, _levelCur));
                _levelCur = Volume;
                _lastDuck = DateTime.Now;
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
        /// Follows the target functions from the start of the duck: the attack from the level at
        /// the duck down to the ducked level, then the rest of the curve, then the original volume.
        /// </summary>
        public void FadeIn()
        {
            if (_dfTarget.Count > 0)
            {
                int length = _dfTarget.Max(a => a.Length);
                float elapsed = (float)(DateTime.Now - _foStarted).TotalMilliseconds / length;
                if (DateTime.Now < _foStarted + TimeSpan.FromMilliseconds((int)(_dfTarget.Max(a => a.AttackLength) * length))
                    && _lastDuck > DateTime.MinValue)
                {
                    float duckPercent = _dfTarget.Average(a => a.DuckPercent);
                    float levelMid = Math.Min(_levelOrig, _maxVol) * duckPercent;
                    float levelFrom = _levelAtDuck - levelMid;
                    float levelCurrent = levelMid + (CalculateValueAt(elapsed) - duckPercent) / (CalculateValueAt(0.0f) - duckPercent) * levelFrom;
                    Volume = Limit(levelCurrent);
                    _levelCur = Volume;
                    return;
                }
                else if (DateTime.Now < _foStarted + TimeSpan.FromMilliseconds(length) && _lastDuck > DateTime.MinValue)
                {
                    _duckStarted = false;
                    Volume = Limit(CalculateValueAt(elapsed) * Math.Min(_levelOrig, _maxVol));
                    _levelCur = Volume;
                    return;
                }
                Volume = Limit(Math.Min(_levelOrig, _maxVol));
                _levelCur = Volume;
                _duckStarted = false;
                _ducked = false;
            }
        }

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

        public override string ToString()
        {
            return Name;
        }
    }
}
