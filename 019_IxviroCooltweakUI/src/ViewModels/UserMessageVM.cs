/*
 * Supplies the look of an in-app user message, where the importance level selects application
 * brush resources and an icon URI by name, and the title is exposed for binding. Setting
 * Importance raises change notifications for each derived visual property so bound views refresh.
 */
using System;
using System.ComponentModel;
using Ixviro.Wpf.ViewModels;
using System.Windows;
using System.Windows.Media;


namespace Ixviro.Cooltweak.UI.ViewModels
{
	/// <summary>
	/// VM for in-app popup user messages
	/// </summary>
	public class UserMessageVM : BaseLocalizedVM, INotifyPropertyChanged
	{
		#region FIELDS

		protected MessageImportances importance;
		protected string title;
		#endregion

		#region PROPERTIES

		public Brush ImportanceBrush
		{
			get 
			{
				// Resource keys are built from the enum name, so Warning gives "UM_Warning"; a
				// resource that is not a Brush yields null through the as cast.
				return Application.Current.FindResource(string.Format("UM_{0}", Importance)) as Brush; 
			}
		}

		public Brush BackgroundBrush
		{
			get 
			{
				return Application.Current.FindResource(string.Format("UM_BrushBkg_{0}", Importance)) as Brush;
			}
		}

		public Brush BorderBrush
		{
			get 
			{
				return Application.Current.FindResource(string.Format("UM_BrushFg_{0}", Importance)) as Brush;
			}
		}

		public Uri IconPath
		{
			get 
			{ 
				// Error, for example, gives the relative URI "UserMessageControl/info_error.png".
				return new Uri(string.Format("UserMessageControl/info_{0}.png", Importance.ToString().ToLowerInvariant()), UriKind.RelativeOrAbsolute);
			}
		}

		public MessageImportances Importance
		{
			get
			{
				return importance;
			}
			set
			{
				importance = value;
				OnPropertyChanged("ImportanceBrush");
				OnPropertyChanged("BorderBrush");
				OnPropertyChanged("BackgroundBrush");
				OnPropertyChanged("IconPath");
			}
		}

		/// <summary>
		/// To allow binding
		/// </summary>
		[LocalizableProperty]
		public string Title
		{
			get
			{
				return title;
			}
			set
			{
				title = value;
				OnPropertyChanged("Title");
			}
		}
		#endregion
		#region TYPES

		public enum MessageImportances
		{
			Info,
			Debug,
			Warning,
			Error
		}

		#endregion
	}
}
