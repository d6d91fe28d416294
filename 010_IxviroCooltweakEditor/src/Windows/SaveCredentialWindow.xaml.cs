/*
 * Dialog asking whether to store the user's credentials, recording the answer in UserChoice and
 * closing through DialogResult, which is true only for Yes. Choosing never also turns credential
 * storage off in the user preferences and writes them to file. Without an owner, the window
 * centers itself over the first other visible application window each time it becomes visible.
 */
using Ixviro.Cooltweak.Configuration;
using Ixviro.Web.Social.CoolTweak;
using System.Windows;
using System.Windows.Input;

namespace Ixviro.Cooltweak.Editor.Windows
{
	/// <summary>
	/// Logique d'interaction pour SaveCredentialWindow.xaml
	/// </summary>
	public partial class SaveCredentialWindow : Window
	{
		#region Public properties
		public enum UserChoices
		{
			Yes,
			NotThisTime,
			NoNever
		}

		public UserChoices UserChoice { get; protected set; }

        #endregion


        #region Constructors
        public SaveCredentialWindow()
		{
			InitializeComponent();
		}
        #endregion


        #region Event processing
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible)
                return;

            // Example: a visible window at Left 200 with Width 600 and this window's ActualWidth
            // 300 gives Left = 200 + 150 = 350; the other window's Width is used, not its
            // ActualWidth.
            if (Owner == null)
            {
                // Any exception while scanning the window list is swallowed and the window keeps
                // its current position.
                try
                {
                    if ((Application.Current.Windows != null))
                    {
                        foreach (Window item in Application.Current.Windows)
                        {
                            if (item.IsVisible && !(item is SaveCredentialWindow))
                            {
                                Left = item.Left + (item.Width - ActualWidth) / 2;
                                Top = item.Top + (item.Height - ActualHeight) / 2;

                                break;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

		private void ButYes_Click(object sender, RoutedEventArgs e)
		{
			UserChoice = UserChoices.Yes;
			DialogResult = true;
		}

		private void ButNotThisTime_Click(object sender, RoutedEventArgs e)
		{
			UserChoice = UserChoices.NotThisTime;
			DialogResult = false;
		}

		private void ButNoNever_Click(object sender, RoutedEventArgs e)
		{
			// The preference is written to the user preferences file right away, not left to the
			// caller.
			ConfigurationManager.Current.User.Preferences.IsCredentialStorageEnabled = false;
			ConfigurationManager.UpdateUserPreferencesFile();

			UserChoice = UserChoices.NoNever;
			DialogResult = false;
		}

		/// <summary>
		/// Ouvre un navigateur pour afficher la page relatant la politique de confidentialité.
		/// </summary>
		private void PrivacyLink_MouseDown(object sender, MouseButtonEventArgs e)
		{
         CooltweakProxy c = ConfigurationManager.GetCooltweakProxy();
         System.Diagnostics.Process.Start(c.GetWebPrivacyUrl());
		}

		private void ViewMoreLink_MouseDown(object sender, MouseButtonEventArgs e)
		{
			LinkViewMore.Visibility = Visibility.Collapsed;
			PanelViewMore.IsExpanded = true;

			// Expanding is one-way here: the link is hidden and the height fixed at 400.
			Height = 400;
		}

		/// <summary>
		/// Traite le cas où l'utilisateur clique sur la partie supérieure de la fenêtre
		/// pour la déplacer.
		/// </summary>
		private void TopArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.DragMove();
		}
		#endregion
	}
}
