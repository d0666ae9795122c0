/*
 * Holds a flat, serializable snapshot of the ducking settings for one audio session or microphone:
 * main flags and volume thresholds, the filter multiplier and coefficients, and two sets of
 * envelope parameters prefixed DF_ and Peak_. Three constructors fill it from a DuckerASC, a
 * Microphone or another template, and each sets Save to true; the parameterless one leaves every
 * value at its default. Equality and hashing walk all public properties by reflection, so any
 * property added later joins both comparisons automatically. The == and != operators handle nulls
 * and then defer to that reflective Equals.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DuckerLibrary
{
	// An individual ASC that keeps track of all the relevant data for the audio.
	[Serializable]
	public class TemplateDASC : IEquatable<TemplateDASC>
	{
		/// <summary>
		/// Skipped by JSON but still a public property, so Equals and GetHashCode include it; a
		/// template from the parameterless constructor has Save false and compares unequal to one
		/// built by the other constructors unless Save is set afterwards.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public bool Save { get; set; }

		// Main
		public string DisplayName { get; set; }
		public string SessionIdentifier { get; set; }
		public bool isMicrophone { get; set; }
		public bool Trigger { get; set; }
		public bool Target { get; set; }
		public bool TriggerOn { get; set; }
		public bool TargetOn { get; set; }
		public bool DynamicOn { get; set; }
		public bool DefaultTarget { get; set; }
		public bool DefaultTrigger { get; set; }
		public float OriginalVolume { get; set; }
		public float DuckThreshold { get; set; }
		public float DynamicThreshold { get; set; }
		public float TriggerThreshold { get; set; }
		public float MinVolume { get; set; }
		public float MaxVolume { get; set; }

		// Filter
		public float Multiplier { get; set; }
		/// <summary>
		/// Neither List&lt;float&gt; nor float[] overrides Equals, so the reflective Equals
		/// compares these two by reference and not by element.
		/// </summary>
		public List<float> InputCoefficients { get; set; }
		public float[] OutputCoefficients { get; set; }

		// Duck Function
		public float DF_DuckLevel { get; set; }
		public int DF_TotalLength { get; set; }
		public float DF_AttackLength { get; set; }
		public float DF_SustainLength { get; set; }
		public float DF_ReleaseLength { get; set; }
		public float DF_AttackPower { get; set; }
		public float DF_ReleasePower { get; set; }
		public float DF_ReleasePower2 { get; set; }
		public int DF_AttackFormula { get; set; }
		public int DF_ReleaseFormula { get; set; }
		public bool DF_LimitControl { get; set; }

		// Peak Function
		public float Peak_DuckLevel { get; set; }
		public int Peak_TotalLength { get; set; }
		public float Peak_AttackLength { get; set; }
		public float Peak_SustainLength { get; set; }
		public float Peak_ReleaseLength { get; set; }
		public float Peak_AttackPower { get; set; }
		public float Peak_ReleasePower { get; set; }
		public float Peak_ReleasePower2 { get; set; }
		public int Peak_AttackFormula { get; set; }
		public int Peak_ReleaseFormula { get; set; }
		public bool Peak_LimitControl { get; set; }

		// Interface

		// Empty, should never be used by itself but needed.
		public TemplateDASC()
		{
			
		}

		// Create a new template from a DASC.
		public TemplateDASC(DuckerASC _asc)
		{
			// Save (always)
			Save = true;

			// Main
			DisplayName = _asc.ProcessName;
			SessionIdentifier = _asc.SessionIdentifier;
			// A DuckerASC is never recorded as a microphone here; only the Microphone constructor
			// sets this to true.
			isMicrophone = false;
			Trigger = _asc.Trigger;
			Target = _asc.Target;
			TriggerOn = _asc.TriggerOn;
			TargetOn = _asc.TargetOn;
			DynamicOn = _asc.DynamicOn;
			DefaultTarget = _asc.DefaultTarget;
			DefaultTrigger = _asc.DefaultTrigger;
			OriginalVolume = _asc.OriginalVolume;
			DuckThreshold = _asc.DuckThreshold;
			DynamicThreshold = _asc.DynamicThreshold;
			TriggerThreshold = _asc.TriggerThreshold;
			MinVolume = _asc.MinVolume;
			MaxVolume = _asc.MaxVolume;

			// Filter
			Multiplier = _asc.Filter.Multiplier;
			// Assigned directly from the filter's properties, with no explicit copy made here.
			InputCoefficients = _asc.Filter.InputCoefficients;
			OutputCoefficients = _asc.Filter.OutputCoefficients;

			// DF
			DF_DuckLevel = _asc.Function.DuckPercent;
			DF_TotalLength = _asc.Function.Length;
			DF_AttackLength = _asc.Function.AttackLength;
			DF_SustainLength = _asc.Function.SustainLength;
			DF_ReleaseLength = _asc.Function.ReleaseLength;
			DF_AttackPower = _asc.Function.AttackPower;
			DF_ReleasePower = _asc.Function.ReleasePower;
			// The DF_ release has no second power taken from the source function, so this is 0 for
			// every template built from a DuckerASC.
			DF_ReleasePower2 = 0;
			// Formula choices are stored as their integer enum values.
			DF_AttackFormula = (int)_asc.Function.AttackFormula;
			DF_ReleaseFormula = (int)_asc.Function.ReleaseFormula;
			DF_LimitControl = _asc.Function.LimitControl;

			// Peak
			Peak_DuckLevel = _asc.PeakFunction.DuckPercent;
			Peak_TotalLength = _asc.PeakFunction.Length;
			Peak_AttackLength = _asc.PeakFunction.AttackLength;
			Peak_SustainLength = _asc.PeakFunction.SustainLength;
			Peak_ReleaseLength = _asc.PeakFunction.ReleaseLength;
			Peak_AttackPower = _asc.PeakFunction.AttackPower;
			Peak_ReleasePower = _asc.PeakFunction.ReleasePower;
			Peak_ReleasePower2 = _asc.PeakFunction.ReleasePower2;
			Peak_AttackFormula = (int)_asc.PeakFunction.AttackFormula;
			Peak_ReleaseFormula = (int)_asc.PeakFunction.ReleaseFormula;
			Peak_LimitControl = _asc.PeakFunction.LimitControl;
		}

		// Create a new template from a mic
		public TemplateDASC(Microphone _mic)
		{
			// Save (always)
			Save = true;

			// Main
			DisplayName = _mic.Name;
			// For a microphone, the session identifier is the audio device's ID and not a process
			// session.
			SessionIdentifier = _mic.Device.ID;
			isMicrophone = true;
			Trigger = _mic.Trigger;
			TriggerOn = _mic.TriggerOn;
			Target = _mic.Target;
			TargetOn = _mic.TargetOn;
			DynamicOn = _mic.DynamicOn;
			DefaultTrigger = _mic.DefaultTrigger;
			DefaultTarget = _mic.DefaultTarget;
			OriginalVolume = _mic.OriginalVolume;
			DuckThreshold = _mic.DuckThreshold;
			DynamicThreshold = _mic.DynamicThreshold;
			TriggerThreshold = _mic.TriggerThreshold;
			MinVolume = _mic.MinVolume;
			MaxVolume = _mic.MaxVolume;

			// Filter
			Multiplier = _mic.Filter.Multiplier;
			InputCoefficients = _mic.Filter.InputCoefficients;
			OutputCoefficients = _mic.Filter.OutputCoefficients;

			// DF
			DF_DuckLevel = _mic.Function.DuckPercent;
			DF_TotalLength = _mic.Function.Length;
			DF_AttackLength = _mic.Function.AttackLength;
			DF_SustainLength = _mic.Function.SustainLength;
			DF_ReleaseLength = _mic.Function.ReleaseLength;
			DF_AttackPower = _mic.Function.AttackPower;
			DF_ReleasePower = _mic.Function.ReleasePower;
			// As with the DuckerASC constructor, the DF_ second release power is always 0 here.
			DF_ReleasePower2 = 0;
			DF_AttackFormula = (int)_mic.Function.AttackFormula;
			DF_ReleaseFormula = (int)_mic.Function.ReleaseFormula;
			DF_LimitControl = _mic.Function.LimitControl;

			// Peak
			Peak_DuckLevel = _mic.PeakFunction.DuckPercent;
			Peak_TotalLength = _mic.PeakFunction.Length;
			Peak_AttackLength = _mic.PeakFunction.AttackLength;
			Peak_SustainLength = _mic.PeakFunction.SustainLength;
			Peak_ReleaseLength = _mic.PeakFunction.ReleaseLength;
			Peak_AttackPower = _mic.PeakFunction.AttackPower;
			Peak_ReleasePower = _mic.PeakFunction.ReleasePower;
			Peak_ReleasePower2 = _mic.PeakFunction.ReleasePower2;
			Peak_AttackFormula = (int)_mic.PeakFunction.AttackFormula;
			Peak_ReleaseFormula = (int)_mic.PeakFunction.ReleaseFormula;
			Peak_LimitControl = _mic.PeakFunction.LimitControl;
		}

		// Creates a copy of another template
		public TemplateDASC(TemplateDASC source)
		{
			// Save (always)
			Save = true;

			// Main
			DisplayName = source.DisplayName;
			SessionIdentifier = source.SessionIdentifier;
			isMicrophone = source.isMicrophone;
			Trigger = source.Trigger;
			TriggerOn = source.TriggerOn;
			Target = source.Target;
			TargetOn = source.TargetOn;
			DynamicOn = source.DynamicOn;
			DefaultTrigger = source.DefaultTrigger;
			DefaultTarget = source.DefaultTarget;
			OriginalVolume = source.OriginalVolume;
			DuckThreshold = source.DuckThreshold;
			DynamicThreshold = source.DynamicThreshold;
			TriggerThreshold = source.TriggerThreshold;
			MinVolume = source.MinVolume;
			MaxVolume = source.MaxVolume;

			// Filter
			Multiplier = source.Multiplier;
			// Both coefficient collections are shared with the source template, not duplicated. A
			// copy therefore compares equal to its source on these properties, and a change to one
			// template's list or array is seen by the other.
			InputCoefficients = source.InputCoefficients;
			OutputCoefficients = source.OutputCoefficients;

			// DF
			DF_DuckLevel = source.DF_DuckLevel;
			DF_TotalLength = source.DF_TotalLength;
			DF_AttackLength = source.DF_AttackLength;
			DF_SustainLength = source.DF_SustainLength;
			DF_ReleaseLength = source.DF_ReleaseLength;
			DF_AttackPower = source.DF_AttackPower;
			DF_ReleasePower = source.DF_ReleasePower;
			DF_ReleasePower2 = source.DF_ReleasePower2;
			DF_AttackFormula = source.DF_AttackFormula;
			DF_ReleaseFormula = source.DF_ReleaseFormula;
			DF_LimitControl = source.DF_LimitControl;

			// Peak
			Peak_DuckLevel = source.Peak_DuckLevel;
			Peak_TotalLength = source.Peak_TotalLength;
			Peak_AttackLength = source.Peak_AttackLength;
			Peak_SustainLength = source.Peak_SustainLength;
			Peak_ReleaseLength = source.Peak_ReleaseLength;
			Peak_AttackPower = source.Peak_AttackPower;
			Peak_ReleasePower = source.Peak_ReleasePower;
			Peak_ReleasePower2 = source.Peak_ReleasePower2;
			Peak_AttackFormula = source.Peak_AttackFormula;
			Peak_ReleaseFormula = source.Peak_ReleaseFormula;
			Peak_LimitControl = source.Peak_LimitControl;
		}

		/// <summary>
		/// Returns true only when every public property matches by object.Equals, which boxes value
		/// types and compares collections by reference.
		/// </summary>
		public bool Equals(TemplateDASC other)
		{
			// This calls the overloaded == operator, which returns true for a null argument, so a
			// null other yields false without recursion.
			if (other == null)
				return false;

			foreach (var prop in this.GetType().GetProperties())
			{
				if (object.Equals(prop.GetValue(this), prop.GetValue(other)) == false)
				{
					// Only the first mismatching property is logged, with both values, before
					// returning; later differences are not reported.
					Logger.Log.AddEntry($"Inequality: {prop.Name}, {prop.GetValue(this)} != {prop.GetValue(other)}");
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Combines each property's hash as hash * 31 + valueHash, starting from 17, with null
		/// counting as 0. For example, if the first property is Save with value true (bool hash 1),
		/// the running value becomes 17 * 31 + 1 = 528. In the default unchecked context, overflow
		/// wraps around instead of throwing.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 17;

			foreach (var prop in GetType().GetProperties())
			{
				object value = prop.GetValue(this);
				hash = hash * 31 + (value == null ? 0 : value.GetHashCode());
			}

			return hash;
		}
		/// <summary>
		/// Rejects null and any object that is not a TemplateDASC, then uses the reflective
		/// comparison.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			TemplateDASC dasc = obj as TemplateDASC;

			if (dasc == null)
				return false;

			return this.Equals(dasc);
		}

		public static bool operator == (TemplateDASC a, TemplateDASC b)
		{
			// Covers the same instance and also both sides null.
			if (object.ReferenceEquals(a, b))
				return true;
			// The casts to object keep these null checks from calling this operator again.
			if (((object)a == null) || ((object)b == null))
				return false;

			return a.Equals(b);
		}

		public static bool operator !=(TemplateDASC a, TemplateDASC b)
		{
			// Defined as the negation of == so both operators always agree.
			return !(a == b);
		}
	}
}
