using System;
using System.Windows.Forms;

namespace AddinExpress.AddIns.xlSmartToolbar 
{
	public class NeedCloseFormEventArgs : EventArgs
	{
	}

	/// <summary>
	/// Raises NeedCloseForm when a mouse button goes down outside the tracked form. It watches the
	/// messages of Windows Forms itself, so it needs no Win32 hook.
	/// </summary>
	public class ToolbarPopupHook : IMessageFilter, IDisposable
	{
		private const int WM_NCLBUTTONDOWN = 0xA1;
		private const int WM_LBUTTONDOWN = 0x201;
		private const int WM_RBUTTONDOWN = 0x204;
		private const int WM_MBUTTONDOWN = 0x207;

		private Form form;
		private bool filterAdded;

		public event EventHandler<NeedCloseFormEventArgs> NeedCloseForm;

		public void TrackForm(Form form)
		{
			this.form = form;
			if (!this.filterAdded)
				Application.AddMessageFilter(this);
			this.filterAdded = true;
		}

		/// <summary>
		/// Stops watching. The filter itself stays, as it may not be removed while it runs.
		/// </summary>
		public void Dispose()
		{
			this.form = null;
		}

		public bool PreFilterMessage(ref Message m)
		{
			if (this.form == null || (m.Msg != WM_LBUTTONDOWN && m.Msg != WM_RBUTTONDOWN && m.Msg != WM_MBUTTONDOWN && m.Msg != WM_NCLBUTTONDOWN))
				return false;
			Control target = Control.FromHandle(m.HWnd);
			if ((target == null || target.FindForm() != this.form) && this.NeedCloseForm != null)
				this.NeedCloseForm(this, new NeedCloseFormEventArgs());
			return false;
		}
	}
}
