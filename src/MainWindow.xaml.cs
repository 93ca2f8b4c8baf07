/*
 * Hides the current foreground window behind a global hotkey and brings it back on the next press.
 * Window_Loaded hooks the window procedure, and HwndSourceHookF handles WM_HOTKEY. The first press
 * hides the window in WndCurrent and may show it in the ncW tray icon and toggle system mute. The
 * next press, or that icon's menu, restores it through DisplayW or closes it through CloseClick,
 * and undoes the mute recorded in bmt. Closing or minimizing this window sends it to the ncself
 * tray icon instead of ending the program. The file also holds the generated resource and settings
 * accessors.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Input;
using System.Windows.Controls;

namespace WndHider
{
	/// <summary>
	/// MainWindow.xaml 的交互逻辑
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// The mute command travels in the high word of lParam, so APPCOMMAND_VOLUME_MUTE (8)
		/// shifted left by 16 gives 0x80000.
		/// </summary>
		const int WM_APPCOMMAND=0x0319;
		const int APPCOMMAND_VOLUME_MUTE=0x80000;


		/// <summary>
		/// The one window that is hidden right now. Null means nothing is hidden, so the next
		/// hotkey press hides the foreground window.
		/// </summary>
		Wnd WndCurrent=null;

		[DllImport("User32.dll")]
		static extern int SendNotifyMessage(IntPtr h,uint msg,IntPtr w,IntPtr l);


		/// <summary>
		/// Kept so Window_Closed can dispose the source that carries the hotkey hook.
		/// </summary>
		System.Windows.Interop.HwndSource HW;

		[DllImport("User32.dll")]
		static extern int RegisterHotKey(IntPtr h,int id,MainWindow.Modifyer mod,uint vk);

		[DllImport("User32.dll")]
		static extern int UnregisterHotKey(IntPtr h,int id);

		/// <summary>
		/// These flags are passed to RegisterHotKey. MOD_NOREPEAT stops a held-down key from firing
		/// the hotkey again and again.
		/// </summary>
		[Flags]
		enum Modifyer : uint
		{
			MOD_ALT=0x1,
			MOD_CONTROL=0x2,
			MOD_NOREPEAT=0x4000,
			MOD_SHIFT=0x4,
			MOD_WIN=0x8
		}

		/// <summary>
		/// ncW stands for the hidden window. ncself stands for this program's own window while it
		/// is hidden.
		/// </summary>
		System.Windows.Forms.NotifyIcon ncW=new System.Windows.Forms.NotifyIcon();
		System.Windows.Forms.NotifyIcon ncself=new System.Windows.Forms.NotifyIcon();

		/// <summary>
		/// True while this program has toggled mute. The command toggles and does not set, so each
		/// toggle on hide must be matched by exactly one toggle back.
		/// </summary>
		bool bmt=false;
		/// <summary>
		/// Zero means no key has been chosen yet, and SetHK then registers nothing.
		/// </summary>
		uint VKcode=0;

		public MainWindow()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Takes w by ref so the caller's field itself becomes null at the end, which arms the next
		/// hotkey press to hide a new window.
		/// </summary>
		void DisplayW(ref Wnd w,ref System.Windows.Forms.NotifyIcon ntic)
		{
			if(w==null) return;

			if(w.Exist){
				if(!w.Visible){
					w.Visible=true;
					w.Activate();
				}
			}else MessageBox.Show("窗口已关闭。");
			this.ncW.Visible=false;
			if(bmt){
				this.MuteTog();
				this.bmt=false;
			}

			w=null;
		}

		void DisplayClick(object sender,EventArgs e)
		{
			this.DisplayW(ref this.WndCurrent,ref ncW);
		}
		/// <summary>
		/// Shows the hidden window and asks it to close, so one that prompts or refuses stays in
		/// reach, then resets the same state DisplayW does.
		/// </summary>
		void CloseClick(object sender,EventArgs e)
		{
			this.ncW.Visible=false;
			if(WndCurrent!=null){
				if(WndCurrent.Exist){
					WndCurrent.Visible=true;
					WndCurrent.Close();
				}
			}
			if(bmt){
				this.MuteTog();
				this.bmt=false;
			}
			WndCurrent=null;
		}

		/// <summary>
		/// Acts only on a window that still exists and is visible. Hiding an already hidden window
		/// changes nothing.
		/// </summary>
		void HideW(ref Wnd w,bool showic,ref System.Windows.Forms.NotifyIcon ntic,bool mute)
		{
			if(w==null) return;

			if(w.Exist){
				if(w.Visible){
					w.Visible=false;
					if(showic){
						// The old tray icon is disposed after the swap, so each hide does not
						// leave an icon handle behind.
						System.Drawing.Icon old=ntic.Icon;
						ntic.Icon=w.Logo;
						if(old!=null) old.Dispose();
						// The tray tooltip takes at most 63 characters. For example, an
						// 80-character title keeps only its first 63.
						if(w.Title.Length<64) ntic.Text=w.Title;
						else ntic.Text=w.Title.Substring(0,63);
						ntic.DoubleClick+=this.DisplayClick;
						System.Windows.Forms.MenuItem msd=new System.Windows.Forms.MenuItem("显示",this.DisplayClick);
						System.Windows.Forms.MenuItem msc=new System.Windows.Forms.MenuItem("关闭",this.CloseClick);
						ntic.ContextMenu=new System.Windows.Forms.ContextMenu(new System.Windows.Forms.MenuItem[]{msd,msc});
						ntic.Visible=true;

					}
					// Mutes only if this program has not already muted, so a second toggle cannot
					// unmute by accident.
					if(mute&&!bmt){
						this.MuteTog();
						this.bmt=true;
					}
				}
			}
		}
		/// <summary>
		/// Sends the mute command to this window's own handle, with the same handle as the source
		/// window in wParam.
		/// </summary>
		void MuteTog()
		{
			IntPtr si=new System.Windows.Interop.WindowInteropHelper(this).Handle;
			SendNotifyMessage(si,WM_APPCOMMAND,si,(IntPtr)(APPCOMMAND_VOLUME_MUTE));
		}

		//我也要隐藏
		void HideMe()
		{
			this.Visibility=System.Windows.Visibility.Hidden;
			System.Drawing.Icon old=ncself.Icon;
			ncself.Icon=new Wnd(new System.Windows.Interop.WindowInteropHelper(this).Handle).Logo;
			if(old!=null) old.Dispose();
			ncself.Text=this.Title;
			ncself.DoubleClick+=((sender, e) => DisPlayMe());
			System.Windows.Forms.MenuItem msd=new System.Windows.Forms.MenuItem("显示",((sender, e) => DisPlayMe()));
			// Undoes any pending mute and clears bmt before shutting down, so Window_Closed does
			// not toggle it a second time.
			System.Windows.Forms.MenuItem msc=new System.Windows.Forms.MenuItem("退出",((sender, e) =>
			                                                                         {
			                                                                         	if(this.bmt){
			                                                                         		this.MuteTog();
			                                                                         		this.bmt=false;
			                                                                         	}
			                                                                         	System.Windows.Application.Current.Shutdown();
			                                                                         }));
			System.Windows.Forms.MenuItem msabout=new System.Windows.Forms.MenuItem("关于...",(sender,e)=>
			                                                                         Label_MouseLeftButtonDown(null,null));
			ncself.ContextMenu=new System.Windows.Forms.ContextMenu(new System.Windows.Forms.MenuItem[]{msd,msc,msabout});
			ncself.Visible=true;
		}

		/// <summary>
		/// Also restores the normal state, because minimizing is what hid the window. Without this
		/// it would come back minimized.
		/// </summary>
		void DisPlayMe()
		{
			this.Visibility=System.Windows.Visibility.Visible;
			new Wnd(new System.Windows.Interop.WindowInteropHelper(this).Handle).ShowStatus=Wnd.WndShowStat.Norm;
			ncself.Visible=false;
		}

		/// <summary>
		/// Combo index 0 adds no modifier, 1 adds Ctrl and 2 adds Shift. Any other index leaves
		/// only MOD_NOREPEAT.
		/// </summary>
		void SetHK()
		{
			if(this.VKcode==0) return;

			Modifyer mod=Modifyer.MOD_NOREPEAT;

			switch(this.comModifyer.SelectedIndex){
				case 0:
					mod=Modifyer.MOD_NOREPEAT;
					break;
				case 1:
					mod=Modifyer.MOD_CONTROL|Modifyer.MOD_NOREPEAT;
					break;
				case 2:
					mod=Modifyer.MOD_NOREPEAT|Modifyer.MOD_SHIFT;
					break;
			}

			// The old registration with the same id is removed first, so a change of key or
			// modifier replaces the hotkey instead of adding a second one.
			try{
				UnregisterHotKey(new System.Windows.Interop.WindowInteropHelper(this).Handle,0x02418FBE);
			}finally{
				RegisterHotKey(new System.Windows.Interop.WindowInteropHelper(this).Handle,0x02418FBE,mod,this.VKcode);
			}
		}

		void txtHotK_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Every key is swallowed, so the text box shows only the chosen key's name and never
			// the typed text.
			e.Handled=true;
			if(e.Key.ToString().ToUpper().Contains("APP")){
				Clipboard.Clear();
			}

			if(!e.IsRepeat){
				// Rejects F1, F12, the key already shown, and any key whose name contains a
				// modifier, APP or SYS. For example, pressing A shows "A", sets VKcode to 0x41 and
				// registers it.
				if(e.Key!=Key.F1 && e.Key!=Key.F12  && e.Key.ToString()!=txtHotK.Text
				  && !e.Key.ToString().ToUpper().Contains("CTRL") && !e.Key.ToString().ToUpper().Contains("SHIFT")
				  && !e.Key.ToString().ToUpper().Contains("ALT")  && !e.Key.ToString().ToUpper().Contains("WIN")
				  && !e.Key.ToString().ToUpper().Contains("APP")  && !e.Key.ToString().ToUpper().Contains("SYS")
				  )
				{
					this.txtHotK.Text=e.Key.ToString();
					this.VKcode=(uint)KeyInterop.VirtualKeyFromKey(e.Key);
					this.SetHK();
				}
			}
		}

		void comModifyer_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.SetHK();
		}

		/// <summary>
		/// The hook can be installed only once the window handle exists. It is the only path by
		/// which hotkey messages reach this code.
		/// </summary>
		void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.HW=HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
			this.HW.AddHook(this.HwndSourceHookF);
		}

		void Label_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			WAbout wa=new WAbout();
			wa.Owner=this;
			wa.ShowDialog();
		}

		void txtHotK_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Marking the event handled keeps the text box from opening its own context menu.
			e.Handled=true;
			Clipboard.Clear();
		}

		void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Closing is cancelled, so the close button only hides the program to the tray. It
			// ends only through the tray menu's exit item.
			e.Cancel=true;
			this.HideMe();
		}

		void Window_Closed(object sender, EventArgs e)
		{
			this.HW.Dispose();
			this.ncself.Dispose();
			// A window still hidden when the program ends is shown again first, so it is not left
			// invisible with no way back.
			if(this.WndCurrent!=null) if(this.WndCurrent.Exist){
				this.DisplayW(ref this.WndCurrent,ref ncW);
			}
			this.ncW.Dispose();
			if(this.bmt) this.MuteTog();
		}

		void Window_StateChanged(object sender, EventArgs e)
		{
			if(this.WindowState==System.Windows.WindowState.Minimized){
				this.HideMe();
			}
		}
		
		private IntPtr HwndSourceHookF(IntPtr h,int msgid,IntPtr w, IntPtr l, ref bool handled)
		{
			// 0x0312 is WM_HOTKEY. The id is not checked because SetHK registers only one hotkey.
			if(msgid==0x0312){
				if(WndCurrent==null){

					Wnd wtmp=Wnd.GetForeground();
					// The desktop and this program's own window are skipped, so the hotkey never
					// hides either of them.
					if(wtmp.Handle!=Wnd.GetDesk().Handle && wtmp.Handle!=(new System.Windows.Interop.WindowInteropHelper(this).Handle)  )
					{
						WndCurrent=wtmp;
						this.HideW(ref WndCurrent,this.chkNotifyIcon.IsChecked==true,ref ncW,this.chkMute.IsChecked==true);
					}
				}
				else {
					this.DisplayW(ref WndCurrent,ref ncW);
				}

				handled=true;
			}
			return IntPtr.Zero;
		}

	}
}
namespace WndHider.Properties {
	
	
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	internal class Resources {
		
		private static global::System.Resources.ResourceManager resourceMan;
		
		private static global::System.Globalization.CultureInfo resourceCulture;
		
		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal Resources() {
		}

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager {
			get {
				// The ResourceManager is created on first use and then reused.
				if (object.ReferenceEquals(resourceMan, null)) {
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("WndHider.Properties.Resources", typeof(Resources).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}
		
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture {
			get {
				return resourceCulture;
			}
			set {
				resourceCulture = value;
			}
		}
	}
}
namespace WndHider.Properties {
	
	
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
	internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
		
		/// <summary>
		/// Synchronized wraps the single settings instance so that it can be used from more than
		/// one thread.
		/// </summary>
		private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
		
		public static Settings Default {
			get {
				return defaultInstance;
			}
		}
	}
}
