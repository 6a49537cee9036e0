// Stand-in for Excel (Microsoft.Office.Interop.Excel), the host program: the selection and its
// formats, the workbook palette, the edit-colour dialog, the workbook events and a main window
// with a ribbon strip, a selector of a few cells and a chart, a label that shows the selection and
// room for task panes at its edges.
// It prints each command it runs and each change to the selection.
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public interface _Application
    {
        CommandBars CommandBars { get; }
        bool UserControl { get; set; }
        Dialogs Dialogs { get; }
    }

    public class Application : _Application
    {
        private object selection;
        private Label status = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
        private ComboBox selector = new ComboBox { Dock = DockStyle.Left, DropDownStyle = ComboBoxStyle.DropDownList };

        public Form MainWindow = new Form { Text = "Excel", Size = new Size(1280, 480) };
        public FlowLayoutPanel Ribbon = new FlowLayoutPanel { Dock = DockStyle.Top, Height = CommandBars.RibbonExpandedHeight };

        public event Action<Workbook> NewWorkbook, WorkbookOpen;
        public event Action<object, object> SheetSelectionChange;

        public Application()
        {
            CommandBars = new CommandBars();
            CommandBars.OnUpdate += (sender, e) => showState();
            MainWindow.Shown += (sender, e) => CommandBars.RaiseUpdate();
            Dialogs = new Dialogs(this);
            UserControl = true;
            Version = "16.0";
            MainWindow.Controls.AddRange(new Control[] { status, selector, Ribbon });
            selection = new Range("A1") { Application = this };
            selector.Items.AddRange(new object[] { selection, new Range("B2"), new Range("C3"), "Chart 1" });
            selector.SelectedIndex = 0;
            selector.SelectionChangeCommitted += (sender, e) => Selection = selector.SelectedItem;
            showState();
        }

        public CommandBars CommandBars { get; private set; }
        public Dialogs Dialogs { get; private set; }
        public bool UserControl { get; set; }
        public string Version { get; set; }
        public Workbook ActiveWorkbook { get; private set; }

        /// <summary>A Range, or any other selected object such as a chart or a shape.</summary>
        public object Selection
        {
            get { return selection; }
            // Settable in this stub, whereas Excel's Application.Selection is read-only. Setting
            // it raises SheetSelectionChange with ActiveWorkbook as the sheet and any object as
            // the target, whereas Excel passes a worksheet and a Range.
            set
            {
                selection = value;
                if (value is Range)
                    ((Range)value).Application = this;
                if (SheetSelectionChange != null)
                    SheetSelectionChange(ActiveWorkbook, value);
                Changed("Selection " + value);
            }
        }

        public Workbook AddWorkbook()
        {
            ActiveWorkbook = new Workbook();
            Console.WriteLine("New workbook");
            if (NewWorkbook != null)
                NewWorkbook(ActiveWorkbook);
            return ActiveWorkbook;
        }

        public Workbook OpenWorkbook()
        {
            ActiveWorkbook = new Workbook();
            Console.WriteLine("Open workbook");
            if (WorkbookOpen != null)
                WorkbookOpen(ActiveWorkbook);
            return ActiveWorkbook;
        }

        internal void Changed(string change)
        {
            Console.WriteLine(change);
            CommandBars.RaiseUpdate();
        }

        private void showState()
        {
            Ribbon.Height = CommandBars["Ribbon"].Height;
            Range range = selection as Range;
            status.Text = range == null ? "Selection: " + selection : string.Format(
                "{0}   Number format: {1}   Font: {2} {3}   Font colour: {4}   Fill colour: {5}",
                range, range.NumberFormat, range.Font.Name, range.Font.Size, range.Font.Color, range.Interior.Color);
        }
    }

    public class Range
    {
        private string address;
        private object numberFormat = "General";
        internal Application Application;

        public Range(string address)
        {
            this.address = address;
            Font = new Font(this);
            Interior = new Interior(this);
        }

        public Font Font { get; private set; }
        public Interior Interior { get; private set; }

        public object NumberFormat
        {
            get { return numberFormat; }
            set { numberFormat = value; Changed("NumberFormat", value); }
        }

        internal void Changed(string property, object value)
        {
            if (Application != null)
                Application.Changed(address + " " + property + " = " + value);
        }

        public override string ToString()
        {
            return address;
        }
    }

    public class Font
    {
        private Range range;
        private object name = "Calibri", size = 11.0, color = 0;

        internal Font(Range range)
        {
            this.range = range;
        }

        public object Name
        {
            get { return name; }
            set { name = value; range.Changed("Font.Name", value); }
        }

        public object Size
        {
            get { return size; }
            set { size = value; range.Changed("Font.Size", value); }
        }

        public object Color
        {
            get { return color; }
            set { color = value; range.Changed("Font.Color", value); }
        }
    }

    public class Interior
    {
        private Range range;
        private object color = 16777215;

        internal Interior(Range range)
        {
            this.range = range;
        }

        public object Color
        {
            get { return color; }
            set { color = value; range.Changed("Interior.Color", value); }
        }
    }

    /// <summary>The workbook's palette of 56 OLE colours, numbered from 1.</summary>
    public class _Workbook
    {
        /// <summary>
        /// Every slot starts null in this stub, which Convert.ToInt32 turns into 0 in Dialog.Show,
        /// whereas Excel's palette starts with its 56 default colours.
        /// </summary>
        private object[] colors = new object[56];

        public object get_Colors(object index)
        {
            return colors[Convert.ToInt32(index) - 1];
        }

        public void set_Colors(object index, object color)
        {
            colors[Convert.ToInt32(index) - 1] = color;
        }
    }

    public class Workbook : _Workbook
    {
    }

    public enum XlBuiltInDialog
    {
        xlDialogEditColor = 223
    }

    public class Dialogs
    {
        private Dialog editColor;

        internal Dialogs(Application application)
        {
            editColor = new Dialog(application);
        }

        public Dialog this[XlBuiltInDialog index]
        {
            // Gives null for any other dialog in this stub, whereas Excel returns a dialog for
            // every built-in one.
            get { return index == XlBuiltInDialog.xlDialogEditColor ? editColor : null; }
        }
    }

    /// <summary>The edit-colour dialog: a ColorDialog on one slot of the active workbook's palette.</summary>
    public class Dialog
    {
        private Application application;
        public ColorDialog ColorDialog = new ColorDialog { FullOpen = true };

        internal Dialog(Application application)
        {
            this.application = application;
        }

        /// <summary>The first argument is the palette slot; returns whether OK was pressed.</summary>
        public bool Show(params object[] args)
        {
            Workbook workbook = application.ActiveWorkbook;
            // Reads only args[0] and ignores further arguments, which Excel's edit-colour dialog
            // takes as red, green and blue values.
            ColorDialog.Color = ColorTranslator.FromOle(Convert.ToInt32(workbook.get_Colors(args[0])));
            if (ColorDialog.ShowDialog(application.MainWindow) != DialogResult.OK)
                return false;
            workbook.set_Colors(args[0], ColorTranslator.ToOle(ColorDialog.Color));
            return true;
        }
    }
}
