using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace UserControls
{
    public partial class TargetList : UserControlList
    {
        public TargetList()
        {
            InitializeComponent();

        }
        public void setVolumes()
        {
            // Every control in the list is assumed to be a Target.
            foreach (UserControl thisControl in _controlList)
            {
                (thisControl as Target).Tick();
            }
        }

        /// <summary>
        /// Adds a row only when no row has the same Identifier; a matching template row is rebound
        /// to the new source, and a matching live row is left alone.
        /// </summary>
        public void addTarget(Target t)
        {
            Target existing = _controlList.FirstOrDefault(a => (a as Target).Identifier == t.Identifier) as Target;
            if (existing == null)
            {
                AddTargetBase(t);
            }
            else
            {
                if (existing.IsTemplate)
                {
                    existing.SetSource(t.Source);
                }
            }
        }

        void AddTargetBase(Target t)
        {
            t.Width = PanelWidth - 10;
            t.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            t.Removed += new Target.RemovedEventHandler(t_Removed);
            AddControl(t);
            Logger.Log.AddEntry("Target added: " + t.TargetName);
        }

        /// <summary>
        /// Remove raises Removed, whose handler takes the control out of _controlList, so index 0
        /// is read on each pass until the list is empty.
        /// </summary>
        public void ClearTargets()
        {
            // i--, i++ leaves i at 0, since each removal shifts the next row into slot 0.
            for (int i = 0; i < _controlList.Count; i--, i++)
            {
                (_controlList[i] as Target).Remove();
            }
            Logger.Log.AddEntry("Targets cleared.");
            // Layout is rechecked once after all rows are gone rather than per removal.
            CheckScrollBarVisibility();
            CheckControlWidth();
            SetControlLocations();
        }

        private void t_Removed(object sender)
        {
            Target t = sender as Target;
            RemoveControl(t);
            Logger.Log.AddEntry("Target removed: " + t.TargetName);
        }
    }
}
