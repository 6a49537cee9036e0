// Stand-in for the add-in framework's core (AddinExpress.MSO): the add-in module that the host
// connects, starts and disconnects, its messages to the UI thread, and the ribbon components that
// the host shows as plain buttons on its ribbon strip.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.XL;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddinExpress.MSO
{
    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);
    public delegate void ADXSendMessage_EventHandler(object sender, ADXSendMessageEventArgs e);
    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);

    public enum ADXStartMode { Application, Automation }
    public enum ADXRibbons { msrExcelWorkbook }
    public enum ADXRibbonXControlSize { Regular, Large }

    public class ADXSendMessageEventArgs : EventArgs
    {
        public int Message;
        public IntPtr WParam, LParam;
    }

    public class ADXAddinModule
    {
        private const int WM_USER = 0x400;
        private Container container = new Container();

        public static ADXAddinModule CurrentInstance { get; private set; }
        public object HostApplication { get; private set; }
        public ADXStartMode StartMode { get; private set; }

        public event ADXEvents_EventHandler AddinInitialize, AddinStartupComplete, AddinFinalize;
        public event ADXSendMessage_EventHandler OnSendMessage;
        public event EventHandler CommandBarsUpdate;

        public IContainer GetContainer()
        {
            return container;
        }

        public IntPtr NativeWindowHandle
        {
            get { return ((Excel.Application)HostApplication).MainWindow.Handle; }
        }

        /// <summary>The host connects the add-in: its events are hooked, then AddinInitialize.</summary>
        public void OnConnection(object application)
        {
            Excel.Application app = (Excel.Application)application;
            CurrentInstance = this;
            HostApplication = app;
            StartMode = app.UserControl ? ADXStartMode.Application : ADXStartMode.Automation;
            app.CommandBars.OnUpdate += (sender, e) => { if (CommandBarsUpdate != null) CommandBarsUpdate(this, e); };
            foreach (ADXExcelAppEvents events in container.Components.OfType<ADXExcelAppEvents>())
                events.Connect(app);
            raise(AddinInitialize);
        }

        /// <summary>The host loads the ribbon: each tab, group and button becomes a plain button.</summary>
        public void LoadRibbon()
        {
            FlowLayoutPanel ribbon = ((Excel.Application)HostApplication).Ribbon;
            foreach (ADXRibbonTab tab in container.Components.OfType<ADXRibbonTab>())
            {
                ribbon.Controls.Add(new Button { Text = tab.Caption, AutoSize = true });
                foreach (ADXRibbonGroup group in tab.Controls)
                {
                    ribbon.Controls.Add(new Button { Text = group.Caption, AutoSize = true });
                    foreach (ADXRibbonButton button in group.Controls)
                    {
                        Button hostButton = new Button { Text = button.Caption, AutoSize = true, TextImageRelation = TextImageRelation.ImageAboveText };
                        hostButton.Image = button.ImageList.Images[button.Image];
                        hostButton.Click += (sender, e) => button.Click();
                        ribbon.Controls.Add(hostButton);
                    }
                }
            }
        }

        public void OnStartupComplete()
        {
            raise(AddinStartupComplete);
        }

        public void OnDisconnection()
        {
            raise(AddinFinalize);
        }

        /// <summary>Posts the message to the UI thread; it arrives as WM_USER + msg.</summary>
        public void SendMessage(int msg, IntPtr wParam, IntPtr lParam)
        {
            ADXSendMessageEventArgs e = new ADXSendMessageEventArgs { Message = WM_USER + msg, WParam = wParam, LParam = lParam };
            Control.FromHandle(NativeWindowHandle).BeginInvoke(new Action(() => { if (OnSendMessage != null) OnSendMessage(this, e); }));
        }

        private void raise(ADXEvents_EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }

    public interface IRibbonControl
    {
        string Id { get; }
    }

    public class ADXRibbonTab : Component
    {
        public ADXRibbonTab(IContainer container)
        {
            container.Add(this);
            Controls = new List<ADXRibbonGroup>();
        }

        public string Caption { get; set; }
        public List<ADXRibbonGroup> Controls { get; private set; }
    }

    public class ADXRibbonGroup : Component
    {
        public ADXRibbonGroup(IContainer container)
        {
            container.Add(this);
            Controls = new List<ADXRibbonButton>();
        }

        public string Caption { get; set; }
        public string Id { get; set; }
        public bool Shared { get; set; }
        public Color ImageTransparentColor { get; set; }
        public ADXRibbons Ribbons { get; set; }
        public List<ADXRibbonButton> Controls { get; private set; }
    }

    public class ADXRibbonButton : Component, IRibbonControl
    {
        public ADXRibbonButton(IContainer container)
        {
            container.Add(this);
        }

        public string Caption { get; set; }
        public string Id { get; set; }
        public ADXRibbonXControlSize Size { get; set; }
        public string ScreenTip { get; set; }
        public string SuperTip { get; set; }
        public Color ImageTransparentColor { get; set; }
        public ImageList ImageList { get; set; }
        public int Image { get; set; }
        public ADXRibbons Ribbons { get; set; }
        public event ADXRibbonOnAction_EventHandler OnClick;

        internal void Click()
        {
            if (OnClick != null)
                OnClick(this, this, false);
        }
    }

    /// <summary>
    /// Both are empty in this stub, whereas the framework's ADXCommandBar and ADXCommandBarPopup
    /// carry captions, controls and other settings.
    /// </summary>
    public class ADXCommandBar
    {
    }

    public class ADXCommandBarPopup
    {
    }

    public interface IPictureDisp
    {
        int Handle { get; }
    }
}
