/*
 * Lets only one copy of the program run, using a named system mutex as the marker. The first copy
 * creates and holds the mutex until it exits. Any later copy finds it, shows a notice and shuts
 * down.
 */
using System;
using System.Windows;

namespace WndHider
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App
    {
        public App()
        {
            this.InitializeComponent();
            
            System.Threading.Mutex mut=null;
            
            try{
				
				// OpenExisting succeeds only when another running copy already created this mutex.
				mut = System.Threading.Mutex.OpenExisting("WndHdr_Morgan");
				
				// The notice runs on its own thread, so the constructor goes on to Shutdown
				// without waiting for the box to be dismissed.
				new System.Threading.Thread(() => 
				                            MessageBox.Show("已有“达人窗口隐藏器”在运行。")).Start();
				
				Shutdown();
				
			}catch(Exception ex){
				// This exception means no other copy holds the mutex, so this one creates and owns
				// it. Any other failure also ends the program.
				if(ex is System.Threading.WaitHandleCannotBeOpenedException){
					
					mut=new System.Threading.Mutex(true,"WndHdr_Morgan");
					
					this.Exit+=((sender, e) => {
					           	mut.Dispose();
					           });
					
				}
				else Shutdown();
				
			}
        }
        
    }
}
