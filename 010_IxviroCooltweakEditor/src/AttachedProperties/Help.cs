namespace Ixviro.Cooltweak.Editor.AttachedProperties
{
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Linq;
	using System.Windows.Input;

   public class Help
   {
      #region Private fields
      /// <summary>
      /// Each element gets its own id here, so the static list can record which elements already
      /// have the help click handler. The property does not inherit, so each element reads only
      /// its own value.
      /// </summary>
      private static DependencyProperty BoundItemIdProperty = DependencyProperty.RegisterAttached("BoundItemId",
                                 typeof(string),
                                 typeof(Help),
                                 new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));


      /// <summary>
      /// Ids of elements whose PreviewMouseDown currently has the help handler. Without this list,
      /// setting FilePath again would subscribe a second handler.
      /// </summary>
      private static readonly IList<string> FilePathPropertyBoundItems = new List<string>();
      #endregion

      #region Private static methods
      private static void OnFilePathPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         UIElement element = d as UIElement;

         if (element == null)
            return;

         // An id is assigned before binding or unbinding, because both look elements up in the
         // list by this id.
         if (string.IsNullOrEmpty(GetBoundItemId(element)))
         {
            SetBoundItemId(element, Guid.NewGuid().ToString());
         }

         // A null or empty path detaches the help handler, and so does a path inherited from an
         // ancestor, whose own handler already opens the help; any other value attaches it.
         if (string.IsNullOrEmpty(Convert.ToString(e.NewValue)) || DependencyPropertyHelper.GetValueSource(d, FilePathProperty).BaseValueSource == BaseValueSource.Inherited)
         {
            UnbindFilePathPropertyControl(element);
         }
         else
         {
            BindFilePathPropertyControl(element);
         }
      }

		/// <summary>
		/// Traite le clic sur l'icône d'aide (documentation contextuelle).
		/// </summary>
		private static void FilePathPropertyTarget_MouseDown(object sender, MouseButtonEventArgs e)
		{
			UIElement e2 = sender as UIElement;
			IHostApplication application = App.Current as IHostApplication;

			// The path is read at click time, so a later change of FilePath takes effect without
			// rebinding.
			if(e2 != null && application != null && !string.IsNullOrEmpty(GetFilePath(e2)))
			{
				application.ShowHelpPanel(sender as UIElement, GetFilePath(e2));
			}
		}

      private static void BindFilePathPropertyControl(UIElement element)
      {
         // An id already in the list means the handler is attached. Adding it again would open the
         // help panel twice per click.
         if (FilePathPropertyBoundItems.Contains(GetBoundItemId(element)))
            return;

         FilePathPropertyBoundItems.Add(GetBoundItemId(element));
         element.PreviewMouseDown += new MouseButtonEventHandler(FilePathPropertyTarget_MouseDown);
      }

      private static void UnbindFilePathPropertyControl(UIElement element)
      {
         // Only ids recorded as bound are detached; any other element is left as it is.
         if (!FilePathPropertyBoundItems.Contains(GetBoundItemId(element)))
            return;

         FilePathPropertyBoundItems.Remove(GetBoundItemId(element));
         element.PreviewMouseDown -= new MouseButtonEventHandler(FilePathPropertyTarget_MouseDown);
      }
      #endregion


      #region Private static accessors
      private static string GetBoundItemId(UIElement obj)
      {
         return Convert.ToString(obj.GetValue(BoundItemIdProperty));
      }

      private static void SetBoundItemId(UIElement obj, string value)
      {
         obj.SetValue(BoundItemIdProperty, value);
      }
      #endregion

      

      /// <summary>
      /// Ajoute la question contextuelle pour l'élément de tweak.
      /// </summary>
      public static DependencyProperty FilePathProperty = DependencyProperty.RegisterAttached("FilePath",
         typeof(string),
         typeof(Help),
         new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, new PropertyChangedCallback(OnFilePathPropertyChanged)));

		public static string GetFilePath(UIElement obj)
		{
			return Convert.ToString(obj.GetValue(FilePathProperty));
		}

		public static void SetFilePath(UIElement obj, string value)
		{
			obj.SetValue(FilePathProperty, value);
		}
   }
}
