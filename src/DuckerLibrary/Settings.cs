using System.Collections.Generic;
using System.Linq;

namespace DuckerLibrary
{
    /// <summary>
    /// What the program saves: hotkeys, the default trigger's functions and filter, the templates
    /// and the working template.
    /// </summary>
    public class Settings
    {
        public KeyData HotkeyPTD { get; set; }
        public KeyData HotkeyToggleOnOff { get; set; }
        public DuckFunction TriggerPeakFunction { get; set; }
        public DuckFunction TriggerDuckFunction { get; set; }
        /// <summary>The filter of the sources that use the default trigger.</summary>
        public PeakFilter DefaultFilter { get; set; }
        public bool UpdateNames { get; set; }
        public string CurrentTemplateName { get; set; }
        /// <summary>The template that Initialize loads.</summary>
        public string DefaultTemplate { get; set; }
        public List<TemplateDASC> RealCurrentTemplate { get; set; }
        public Dictionary<string, List<TemplateDASC>> TemplateDictionary { get; set; }

        /// <param name="defaults">true: unbound hotkeys and the default functions and filter.</param>
        public Settings(bool defaults)
        {
            CurrentTemplateName = "";
            DefaultTemplate = "";
            RealCurrentTemplate = new List<TemplateDASC>();
            TemplateDictionary = new Dictionary<string, List<TemplateDASC>>();
            if (defaults)
            {
                HotkeyPTD = new KeyData();
                HotkeyToggleOnOff = new KeyData();
                TriggerPeakFunction = new DuckFunction(true);
                TriggerDuckFunction = new DuckFunction(false);
                DefaultFilter = new PeakFilter(true);
                UpdateNames = true;
            }
        }

        /// <summary>
        /// Stores copies, so that later changes to the working entries leave the saved template.
        /// </summary>
        public void ReplaceTemplate(string name, List<TemplateDASC> templates)
        {
            TemplateDictionary[name] = templates.Select(t => new TemplateDASC(t)).ToList();
        }
    }
}
