namespace Ixviro.Cooltweak.Install.Web
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : System.Windows.Application
	{
		/// <summary>
		/// Runs on the Startup event named in App.xaml: runs the install action, which shows the
		/// download window with its view model and launches the downloaded package.
		/// </summary>
		protected void Application_Startup(
			object sender,
			System.Windows.StartupEventArgs e)
		{
			try
			{
				new MainInstallAction().Install(new System.Collections.Hashtable());
			}
			catch(System.Configuration.Install.InstallException ex)
			{
				System.Windows.MessageBox.Show(ex.Message);
			}
			Shutdown();
		}
	}
}
