/*
 * Keeps one Trigger panel per source identifier in a scrolling UserControlList. addTrigger either
 * adds a new panel or gives the source to a matching template panel. Removal goes Trigger.Remove,
 * then Removed, then t_Removed, then RemoveControl.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace UserControls
{
    public partial class TriggerList : UserControlList
    {
        public TriggerList()
        {
            InitializeComponent();
        }

        public void setPeaks()
        {
            foreach(UserControl uc in _controlList)
            {
                ((Trigger)uc).setPeak();
            }
        }

        public void addTrigger(Trigger t)
        {
            // A duplicate of a live panel is dropped without being added.
            Trigger existing = _controlList.FirstOrDefault(a => (a as Trigger).Identifier == t.Identifier) as Trigger;

            if (existing == null)
                AddTriggerBase(t);
            else if (existing.IsTemplate)
            {
                existing.SetSource(t.Source);
            }                
        }

        private void AddTriggerBase(Trigger t)
        {
            t.Width = PanelWidth - 8;

            t.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            t.Removed += new Trigger.RemovedEventHandler(t_Removed);

            AddControl(t);

            Logger.Log.AddEntry("Trigger added: " + t.TriggerName);
        }

        public void ClearTriggers()
        {
            // The paired step leaves i at 0, so each pass removes the first panel; the loop ends
            // because Remove raises Removed, whose handler takes that panel out of _controlList.
            for (int i = 0; i < _controlList.Count; i--, i++)
                (_controlList[i] as Trigger).Remove();

            Logger.Log.AddEntry("Triggers cleared.");

            this.CheckScrollBarVisibility();
            this.CheckControlWidth();

            this.Invalidate();
        }

        private void t_Removed(object sender)
        {
            Trigger t = sender as Trigger;
            RemoveControl(t);

            Logger.Log.AddEntry("Trigger removed: " + t.TriggerName);
        }
    }
}
