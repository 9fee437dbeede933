// Stand-in for the DSkin skin library, which no registry serves here: plain Windows Forms
// subclasses with only the members this program calls. It builds as DSkin.dll, the file the
// installer copies out of its own folder.
using System.Windows.Forms;

namespace DSkin.Forms
{
    public class DSkinForm : Form
    {
        /// <summary>The DirectUI elements of the form; here they are its ordinary child controls.</summary>
        public Control.ControlCollection DUIControls => Controls;
    }
}

namespace DSkin.DirectUI
{
    /// <summary>The base of DirectUI elements, here a plain control.</summary>
    public class DuiBaseControl : Control
    {
        public bool DesignModeCanMove { get; set; }
        public bool DesignModeCanResize { get; set; }
    }
}

namespace DSkin.Controls
{
    public class DSkinProgressBar : ProgressBar { }

    public class DSkinLabel : Label { }
}
