using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using AddinExpress.AddIns.Common;
using AddinExpress.AddIns.xlSmartToolbar;
using Excel = Microsoft.Office.Interop.Excel;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The Excel stand-in with the add-in connected as the example connects it; what the host prints
/// is kept in Output.
/// </summary>
sealed class Host : IDisposable
{
    public readonly Excel.Application Excel = new Excel.Application();
    public readonly AddinModule Module = new AddinModule();
    public readonly StringWriter Output = new StringWriter();
    private TextWriter console = Console.Out;

    public Host(bool paneVisible = true, bool ribbonMinimized = true, string version = "16.0", bool userControl = true, int dpi = 96, int windowWidth = 1280)
    {
        DPIUtils.DPI = dpi;
        Excel.MainWindow.Width = windowWidth;
        Excel.MainWindow.Show();
        // Settings are written before the module connects so that its startup reads them. They are
        // not reloaded between hosts, so a later test sees them unless it sets them again.
        Settings.Default.PaneVisible = paneVisible;
        Settings.Default.FristRibbonMinimized = ribbonMinimized;
        Excel.Version = version;
        Excel.UserControl = userControl;
        // Redirected before connecting, so whatever the host and the add-in print from startup
        // onward lands in Output.
        Console.SetOut(Output);
        // OnConnection must come first: it sets CurrentInstance and HostApplication, which
        // LoadRibbon and ShowTaskPane read, and it hooks the workbook and selection events.
        Module.OnConnection(Excel);
        Module.LoadRibbon();
        Module.OnStartupComplete();
    }

    public Excel.Range Range
    {
        // Throws InvalidCastException when the selection is not a Range, for example the "Chart 1"
        // entry of the selector.
        get { return (Excel.Range)Excel.Selection; }
    }

    public TaskPane Pane
    {
        // Null until a pane has been shown. Throws if the window holds two TaskPane controls.
        get { return Excel.MainWindow.Controls.OfType<TaskPane>().SingleOrDefault(); }
    }

    public ToolbarControl[] Toolbar
    {
        // Cast throws if the pane holds a control that is not a ToolbarControl.
        get { return Pane.Controls.Cast<ToolbarControl>().ToArray(); }
    }

    public ToolbarDropDown DropDown(string idMso)
    {
        // Throws InvalidOperationException when no drop-down has this idMso.
        return Toolbar.OfType<ToolbarDropDown>().First(d => d.IDMSO == idMso);
    }

    /// <summary>The popup item with this idMso, or with this Tag.</summary>
    public ToolbarControl Item(ToolbarDropDown dropDown, string name)
    {
        // Equals copes with a null Tag, so items without a Tag are skipped rather than throwing.
        return dropDown.PopupForm.PopupControls.First(c => c.IDMSO == name || Equals(c.Tag, name));
    }

    public int RibbonHeight
    {
        get { return Excel.CommandBars["Ribbon"].Height; }
    }

    public void Dispose()
    {
        // The add-in is told first, while the window and its panes still exist. The console is
        // restored last, so anything printed during disconnection still goes to Output.
        Module.OnDisconnection();
        Excel.MainWindow.Dispose();
        Console.SetOut(console);
    }

    public static void Click(Control control)
    {
        // DoEvents lets work queued with BeginInvoke run before the test asserts, such as messages
        // posted through ADXAddinModule.SendMessage.
        call(control, "OnClick", typeof(EventArgs), EventArgs.Empty);
        Application.DoEvents();
    }

    public static void MouseClick(Control control, int x, int y)
    {
        // Left button, one click, at x and y in the control's own coordinates.
        call(control, "OnMouseClick", typeof(MouseEventArgs), new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        Application.DoEvents();
    }

    /// <summary>A mouse button pressed on the target, as the popup's hook sees it.</summary>
    public static void PressOn(object popupOwner, Control target)
    {
        // Reads the private field named hook from the popup owner; this throws
        // NullReferenceException if that type has no such field.
        var hook = (IMessageFilter)popupOwner.GetType().GetField("hook", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(popupOwner);
        // 0x201 is the Windows left-button-down message, addressed to the target's handle.
        var message = Message.Create(target.Handle, 0x201, IntPtr.Zero, IntPtr.Zero);
        // Calling the filter directly skips the message loop, and its return value is ignored.
        hook.PreFilterMessage(ref message);
    }

    public static void Choose(ComboBox combo, int index)
    {
        combo.SelectedIndex = index;
        // Setting SelectedIndex alone does not raise SelectionChangeCommitted, so it is raised as
        // a user's pick would raise it. ComboBoxEdit's override then copies the item into
        // EditValue.
        call(combo, "OnSelectionChangeCommitted", typeof(EventArgs), EventArgs.Empty);
    }

    /// <summary>Runs the action on the next modal form that opens, until disposed.</summary>
    public static IDisposable OnModal(Action<Form> action)
    {
        // A Windows Forms timer ticks on the UI thread only while messages are pumped, for example
        // inside a modal form's ShowDialog loop. It polls every 100 ms.
        var timer = new Timer { Interval = 100 };
        timer.Tick += (sender, e) =>
        {
            Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
            if (form == null)
                return;
            // Disposed before the action runs, so the action fires at most once. Disposing the
            // returned handle stops the polling if no modal form ever opened.
            timer.Dispose();
            action(form);
        };
        timer.Start();
        return timer;
    }

    private static void call(Control control, string name, Type argType, EventArgs args)
    {
        try
        {
            // NonPublic with Instance also finds protected handlers declared on a base class, such
            // as Control.OnClick.
            control.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { argType }, null).Invoke(control, new object[] { args });
        }
        catch (TargetInvocationException e)
        {
            // Rethrows the handler's own exception with its stack, so Assert.Throws sees for
            // example Win32Exception rather than TargetInvocationException.
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
    }
}
