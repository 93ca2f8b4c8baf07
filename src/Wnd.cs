/*
 * Wraps a raw window handle and reads or changes that window through User32 calls. A Wnd holds
 * nothing but the handle, so every property asks the system for its current state each time. A
 * handle can outlive its window, so callers check Exist before acting. GetForeground and GetDesk
 * are the ways to get one from the system.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace WndHider
{
	internal class Wnd
	{
		readonly public System.IntPtr Handle;
		[DllImport("User32.dll", CharSet = CharSet.Unicode)]
		static extern int GetWindowText(System.IntPtr hdl,System.Text.StringBuilder text,int maxlen);
		[DllImport("User32.dll", CharSet = CharSet.Unicode)]
		static extern int SetWindowText(System.IntPtr hdl,string newtit);
		[DllImport("User32.dll")]
		static extern int GetWindowThreadProcessId(System.IntPtr hdl,out int proid);
		enum showflag
		{
			SW_HIDE=0,
			SW_UNHIDE=8,
			SW_MAXIMIZE=3,
			SW_SHOWMINNOACTIVE=7,
			SW_RESTORE=9,
			SW_SHOWDEFAULT=10
		}
		[DllImport("User32.dll")]
		static extern int ShowWindow(System.IntPtr hdl,showflag sf);
		[DllImport("User32.dll")]
		static extern int IsWindowVisible(System.IntPtr hdl);
		[DllImport("User32.dll")]
		static extern int IsZoomed(System.IntPtr hdl);
		[DllImport("User32.dll")]
		static extern int IsIconic(System.IntPtr hdl);
		[DllImport("User32.dll")]
		static extern int IsWindow(System.IntPtr hdl);
		[DllImport("User32.dll")]
		static extern IntPtr GetDesktopWindow();
		[DllImport("User32.dll")]
		static extern IntPtr GetForegroundWindow();

		[DllImport("User32.dll")]
		static extern int SendNotifyMessage(IntPtr h,uint msg,IntPtr w,IntPtr l);

		[DllImport("User32.dll")]
		static extern int BringWindowToTop(IntPtr h);

		public Wnd(IntPtr hdl)
		{
			Handle=hdl;
		}
		public IntPtr h
		{
			get{return Handle;}
		}
		public string Title
		{
			set{
				SetWindowText(Handle,value);
			}
			// The buffer holds 128 characters including the terminator, so longer titles come back
			// cut to 127. Zero, meaning no title or a failed call, gives an empty string.
			get{
				StringBuilder s=new StringBuilder();
				s.Capacity=128;
				if(GetWindowText(Handle,s,s.Capacity)==0)return string.Empty;
				return s.ToString();
			}
		}
		public int ProcessID
		{
			// Gives 0 if the lookup throws.
			get{
				try{
					int id;
					GetWindowThreadProcessId(Handle,out id);
					return id;
				}catch{
					return 0;
				}
			}
		}
		public string ModuleFileName
		{
			// Gives an empty string when the process cannot be opened or its main module cannot be
			// read.
			get{
				try{
					using(System.Diagnostics.Process p=System.Diagnostics.Process.GetProcessById(this.ProcessID))
					return p.MainModule.FileName;
				}catch{
					return string.Empty;
				}
			}
		}
		public bool Visible
		{
			// ShowWindow is called only when the wanted state differs from the current one.
			set{
				if(value && !this.Visible) ShowWindow(Handle,showflag.SW_UNHIDE);
				if(!value && this.Visible) ShowWindow(Handle,showflag.SW_HIDE);
			}
			get{
				if(IsWindowVisible(Handle)==0) return false;
				else return true;
			}
		}
		public WndShowStat ShowStatus
		{
			set{
				switch(value){
					case WndShowStat.Max:
						if(this.ShowStatus!=WndShowStat.Max)ShowWindow(Handle,showflag.SW_MAXIMIZE);
						break;
					case WndShowStat.Min:
						if(this.ShowStatus!=WndShowStat.Min)ShowWindow(Handle,showflag.SW_SHOWMINNOACTIVE);
						break;
					case WndShowStat.Norm:
						if(this.ShowStatus!=WndShowStat.Norm)ShowWindow(Handle,showflag.SW_RESTORE);
						break;
				}
			}
			// Maximized is checked before minimized. A window that is neither counts as normal.
			get{
				if(IsZoomed(Handle)!=0) return WndShowStat.Max;
				if(IsIconic(Handle)!=0) return WndShowStat.Min;
				return WndShowStat.Norm;
			}
		}
		public enum WndShowStat
		{
			Max=0,
			Min=1,
			Norm=2
		}
		public System.Drawing.Icon Logo
		{
			// Null when the module path is empty or the icon cannot be extracted, and then the
			// tray icon simply has no image.
			get{
				try{
					return Icon.ExtractAssociatedIcon(this.ModuleFileName);
				}catch{
					return null;
				}
			}
		}
		public bool Exist
		{
			get{if(IsWindow(Handle)==0) return false;else return true;}
		}
		
		public static Wnd GetDesk()
		{
			return new Wnd(GetDesktopWindow());
		}
		public static Wnd GetForeground()
		{
			return new Wnd(GetForegroundWindow());
		}
		
		public void Close()
		{

			// 0x010 is WM_CLOSE. SendNotifyMessage does not wait for a window on another thread to
			// handle it, so a window that prompts cannot block this call.
			SendNotifyMessage(Handle,0x010,IntPtr.Zero,IntPtr.Zero);
		}

		public void Activate()
		{
			BringWindowToTop(Handle);
		}
	}
}
