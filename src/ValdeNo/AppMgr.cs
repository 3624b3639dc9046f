using System;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace ValdeNo
{
    internal class AppMgr
	{

		private readonly frmSESSubscriptionManager m_mainForm;

		[STAThread]
		public static void Main( string[] strArgs )
        {
			// Must be hooked before any type from the installed libraries is touched, so their
			// assemblies resolve from the install folder.
			AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
			// Enable visual styles.
			System.Windows.Forms.Application.EnableVisualStyles();
			System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
			SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());

			try
			{
				try
				{
					AppMgr p_appmgr = new AppMgr();
					p_appmgr.ExitRequested += p_ExitRequested;

					Task startup = p_appmgr.StartAsync( strArgs );
					// Not awaited here: the message loop must start first, and any fault from
					// startup then closes the application instead of going unobserved.
					HandleExceptions( startup );

					// Runs without a form; the loop ends only through ExitRequested or a startup
					// failure.
					System.Windows.Forms.Application.Run();
				}
				catch( Exception )
				{
					System.Windows.Forms.MessageBox.Show( "TBEST SES Hosting Manager has stopped working.", "TBEST SES Hosting Manager", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation );
				}
			}
			finally
			{
				// Forces the process to end even if other threads are still running.
				Environment.Exit(0);
			}
		}

		private AppMgr()
        {
			// Instantiate main form
			m_mainForm = new frmSESSubscriptionManager();
			// Specify a function to be called when the main form is closed
			m_mainForm.FormClosed += m_mainForm_FormClosed;
		}

		/// <summary>
		/// Event handler to notify a close request has been made.
		/// </summary>
		public event EventHandler<EventArgs> ExitRequested;

		/// <summary>
		/// Handler for the main form close action.
		/// </summary>
		private void m_mainForm_FormClosed( object sender, FormClosedEventArgs e )
        {
			OnExitRequested( EventArgs.Empty );
		}

		/// <summary>
		/// Inform external observers that the main app loop has exited.
		/// </summary>
		/// <param name="e">Event information.</param>
		protected virtual void OnExitRequested(EventArgs e)
		{
			ExitRequested?.Invoke( this, e );
		}

		public async Task StartAsync( string[] strArgs )
        {
			await TBESTApplicationFunctions.InitializeApp( strArgs );

			// Show the main form
			m_mainForm.Show();
		}

		private static void p_ExitRequested( object sender, EventArgs e )
        {
			System.Windows.Forms.Application.ExitThread();
		}

		/// <summary>
		/// async void is used here because nothing awaits this method; exceptions are caught inside
		/// it.
		/// </summary>
		private static async void HandleExceptions(Task task)
		{
			try
			{
				// Yield lets Main reach Application.Run before the task's outcome is handled.
				await Task.Yield();
				await task;
			}
			catch( Exception )
            {
				System.Windows.Forms.Application.Exit();
            }
		}

		private static string GetTBESTInstallLocation()
		{
			try
			{
				RegistryKey prgKey;
				string pth = "";

				var localKey = RegistryKey.OpenBaseKey( RegistryHive.LocalMachine, RegistryView.Registry64 );
				// The 64-bit view is tried first, then the 32-bit node; no key yields an empty
				// path.
				prgKey = localKey.OpenSubKey( @"SOFTWARE\TBEST\5.0" );
				if( prgKey == null)
				{
					prgKey = localKey.OpenSubKey( @"SOFTWARE\WOW6432Node\TBEST\5.0" );
					//Check to see if the registry key exists; if not, return
					if(prgKey == null) { return ""; }
				}
				if( prgKey.GetValue("InstallPath") != null ) pth = prgKey.GetValue("InstallPath").ToString();

				localKey.Close();
                prgKey.Close();

				return pth;
			}
			catch( Exception )
			{
				return "";
			}
		}


		static Assembly OnAssemblyResolve( object sender, ResolveEventArgs args )
		{
			string pth;
			// An empty install location makes this a relative "bin" folder.
			pth = Path.Combine( GetTBESTInstallLocation(), "bin" );

			AssemblyName objAsmName = new AssemblyName( args.Name );
			// Look in the installation's bin folder
			string p_strFilename = Path.Combine( pth, objAsmName.Name + ".dll" );

			Console.WriteLine( p_strFilename );

			// Returning null lets the runtime report the assembly as not found.
			if( File.Exists( p_strFilename ) )
			{
				return Assembly.LoadFrom( p_strFilename );
			}

			return null;
		}
	}
}
