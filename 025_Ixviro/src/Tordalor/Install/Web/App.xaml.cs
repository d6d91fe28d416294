namespace Ixviro.Tordalor.Install.Web
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : System.Windows.Application
	{
		/// <summary>
		/// Runs on the Startup event named in App.xaml; currently does nothing.
		/// </summary>
		protected void Application_Startup(
			object sender,
			System.Windows.StartupEventArgs e)
		{
		}
	}
}
