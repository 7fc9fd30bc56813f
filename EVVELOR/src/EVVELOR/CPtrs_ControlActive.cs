using System.Collections.Generic;
using System.Windows.Forms;

namespace EVVELOR
{
    /// <summary>
    /// The control of one option with its definition and live value: the controls it enables
    /// (children), the labels that follow it (associates), its radio buttons and its own layout
    /// cursor.
    /// </summary>
    public class CPtrs_ControlActive
    {
        public COptionDataItem odi;
        public COptionDataItem_Live odil;
        public Control control;
        public CPtrs_ControlActive pc_parent;
        public List<Control> children = new List<Control>();
        public List<Control> associates = new List<Control>();
        public List<RadioButton> radioButtons = new List<RadioButton>();
        public CCoords coords = new CCoords();
        public CPtrs_Widget pw = new CPtrs_Widget();
    }
}
