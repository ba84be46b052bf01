using System;
using System.Windows.Forms;	

namespace Prerequisite
{
	//
	// This class is used to create a MessageBox that is parented to
	// another window that is not part of this process.
	//
	public class WindowWrapper : IWin32Window
	{
		/// <summary>
		/// Raw handle from FindWindow; it is never closed here.
		/// </summary>
		private IntPtr _hwnd;
		public WindowWrapper(IntPtr handle)
		{
			_hwnd=handle;
		}

		public IntPtr Handle
		{
			get
			{
				return _hwnd;
			}
		}
	}
}
