// Stand-in for the Office command bars (Microsoft.Office.Core) of the host program: the ribbon
// commands by idMso, their enabled and pressed states, the ribbon's height and the update event.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Core
{
    public class CommandBar
    {
        public int Height { get; set; }
    }

    public class CommandBars
    {
        public const int RibbonExpandedHeight = 140, RibbonMinimizedHeight = 55;
        private CommandBar ribbon = new CommandBar { Height = RibbonExpandedHeight };
        private HashSet<string> toggles = new HashSet<string> { "Bold", "Italic", "Underline", "AlignTopExcel", "AlignMiddleExcel", "AlignBottomExcel", "AlignLeft", "AlignCenter", "AlignRight" };
        private HashSet<string> pressed = new HashSet<string>();
        // Paste stays disabled until Cut or Copy has run, as while the clipboard is empty.
        private HashSet<string> disabled = new HashSet<string> { "Paste" };

        /// <summary>Raised when the main window shows, after each command and each change of the selection.</summary>
        public event EventHandler OnUpdate;

        public CommandBar this[string name]
        {
            get { return name == "Ribbon" ? ribbon : null; }
        }

        public void SetEnabled(string idMso, bool enabled)
        {
            if (enabled)
                disabled.Remove(idMso);
            else
                disabled.Add(idMso);
            RaiseUpdate();
        }

        public string GetLabelMso(string idMso)
        {
            return Regex.Replace(idMso, "(?<=[a-z])(?=[A-Z])", " ");
        }

        public string GetScreentipMso(string idMso)
        {
            return GetLabelMso(idMso);
        }

        public string GetSupertipMso(string idMso)
        {
            return "Runs the command " + GetLabelMso(idMso) + ".";
        }

        /// <summary>No picture: turning an IPictureDisp into a bitmap needs Windows GDI.</summary>
        public object GetImageMSO(string idMso, int width, int height)
        {
            return null;
        }

        public bool GetEnabledMso(string idMso)
        {
            return !disabled.Contains(idMso);
        }

        public bool GetPressedMso(string idMso)
        {
            return pressed.Contains(idMso);
        }

        public void ExecuteMso(string idMso)
        {
            Console.WriteLine("ExecuteMso " + idMso);
            if (idMso == "MinimizeRibbon")
                ribbon.Height = ribbon.Height == RibbonExpandedHeight ? RibbonMinimizedHeight : RibbonExpandedHeight;
            if (idMso == "Cut" || idMso == "Copy")
                disabled.Remove("Paste");
            if (toggles.Contains(idMso) && !pressed.Remove(idMso))
                pressed.Add(idMso);
            RaiseUpdate();
        }

        internal void RaiseUpdate()
        {
            if (OnUpdate != null)
                OnUpdate(this, EventArgs.Empty);
        }
    }
}
