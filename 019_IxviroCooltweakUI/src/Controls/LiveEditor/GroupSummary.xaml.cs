/*
 * Shows a group summary bound to a GroupSummaryVM data context and reports selection requests
 * through its Select event. A DataTemplate set through SummaryAreaTemplate is applied to a
 * ContentPresenter once that presenter has loaded, and again whenever the property changes. Mouse
 * presses on the main grid or the presenter, and changes to the view model's IsChecked, can all
 * lead to OnSelect. Presses inside the element named CboxContainer raise nothing.
 * DataContextChanged moves the PropertyChanged subscription from the old view model to the new
 * one.
 */
#pragma warning disable 1591



namespace Ixviro.Cooltweak.UI.Controls.LiveEditor
{
    using Ixviro.Wpf;

    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    
    /// <summary>
    /// Interaction logic for GroupSummary.xaml
    /// </summary>
    public partial class GroupSummary : UserControl
    {
        #region Events

        /// <summary>
        /// Carries only the sender and an empty EventArgs, so no selection state travels with it.
        /// </summary>
        public event EventHandler Select;
        protected void OnSelect()
        {
            if (Select != null) Select(this, new EventArgs());
        }

        #endregion




        #region Dependency properties

        #region SummaryArea

        /// <summary>
        /// Stays null until ContentPresenter_Loaded runs, so a template set before loading is only
        /// stored in the dependency property and applied at load.
        /// </summary>
        private ContentPresenter SummaryContentPresenter;
        public DataTemplate SummaryAreaTemplate
        {
            get { return (DataTemplate)GetValue(SummaryAreaTemplateProperty); }
            set { this.SetValue(SummaryAreaTemplateProperty, value); }
        }


        /// <summary>
        /// Has no default value, so the template is null until set.
        /// </summary>
        public static readonly DependencyProperty SummaryAreaTemplateProperty =
    DependencyProperty.Register("SummaryAreaTemplate", typeof(DataTemplate),
    typeof(GroupSummary),
        new FrameworkPropertyMetadata(new PropertyChangedCallback(OnSummaryAreaChanged)));

        #endregion


         
        #region Is Summary Visible
        public bool IsSummaryVisible
        {
            get { return (bool)GetValue(IsSummaryVisibleProperty); }
            set { this.SetValue(IsSummaryVisibleProperty, value); }
        }


        public static readonly DependencyProperty IsSummaryVisibleProperty =
    DependencyProperty.Register("IsSummaryVisible", typeof(bool),
    typeof(GroupSummary),
        new FrameworkPropertyMetadata(true));


        #endregion

        #region Is CheckBox Visible
        public bool IsCheckBoxVisible
        {
            get { return (bool)GetValue(IsCheckBoxVisibleProperty); }
            set { this.SetValue(IsCheckBoxVisibleProperty, value); }
        }


        public static readonly DependencyProperty IsCheckBoxVisibleProperty =
    DependencyProperty.Register("IsCheckBoxVisible", typeof(bool),
    typeof(GroupSummary),
        new FrameworkPropertyMetadata(true));

        #endregion
        #endregion


        #region ViewModel

        /// <summary>
        /// Reads DataContext as GroupSummaryVM, so any other data context gives null and turns off
        /// the selection logic in the handlers below.
        /// </summary>
        public GroupSummaryVM ViewModel
        {
            get { return DataContext as GroupSummaryVM; }
            private set
            {
                if (ViewModel != null) ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                DataContext = value;
                if (ViewModel != null) ViewModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ViewModel_PropertyChanged);
            }
        }
        #endregion




        #region Constructors
        /// <summary>
        /// The DataContextChanged handler is attached before the view model is assigned, so the
        /// first assignment also passes through that handler.
        /// </summary>
        public GroupSummary()
        {
            this.InitializeComponent();
            this.DataContextChanged += new
          DependencyPropertyChangedEventHandler(OperatorSummary_DataContextChanged);
            this.ViewModel = new GroupSummaryVM();
        }
        

        #endregion


        #region Methods

        #region Instance Methods

        /// <summary>
        /// A null argument falls back to the current SummaryAreaTemplate, and nothing happens
        /// before the presenter has loaded. ApplyTemplate then asks the presenter to rebuild its
        /// content with the new template.
        /// </summary>
        private void UpdateSummaryAreaTemplate(DataTemplate template = null)
        {
            if (SummaryContentPresenter != null)
            {
                if (template == null) template = SummaryAreaTemplate;
                SummaryContentPresenter.ContentTemplate = template;
                SummaryContentPresenter.ApplyTemplate();
            }
        }
        #endregion


        #region Event handlers

        private void ContentPresenter_Loaded(object sender, RoutedEventArgs e)
        {
            SummaryContentPresenter = sender as ContentPresenter;
            UpdateSummaryAreaTemplate();
        }


        /// <summary>
        /// Raises Select only when a view model exists and is not yet selected, so pressing an
        /// already selected group does nothing here.
        /// </summary>
        private void ContentPresenter_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel != null)
            {
                if (!ViewModel.IsSelected)
                {
                    this.OnSelect();
                }
            }

        }

        #region Dependency property events

        #region SummaryArea
        /// <summary>
        /// Routes the static callback to the instance with the new template. A null new value falls
        /// back to the property's own value, which is then also null.
        /// </summary>
        private static void OnSummaryAreaChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GroupSummary).UpdateSummaryAreaTemplate(e.NewValue as DataTemplate);
        }
        #endregion

        #endregion



        #endregion
        #region Static Methods

        #region Static event handlers

        private void GridMain_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Hit-tests at the press position, relative to the grid, to find the visual actually
            // under the pointer.
            var visualHit = VisualTreeHelper.HitTest((Visual)sender, e.GetPosition((IInputElement)sender)).VisualHit as FrameworkElement;
            // Looks through that visual's ancestry with FindVisualParent for the checkbox
            // container or a GroupSummary.
            var visualHitParent = visualHit.FindVisualParent<FrameworkElement>(p => p.Name == "CboxContainer"
                || p is GroupSummary);

            if (visualHitParent == null)
            {
                OnSelect();
                return;
            }

            // Presses inside the checkbox container raise nothing. Reaching a GroupSummary instead
            // means the press was elsewhere in the summary.
            if (visualHitParent.Name == "CboxContainer") return;
            else OnSelect();
        }

        /// <summary>
        /// Data contexts that are not GroupSummaryVM are neither subscribed nor unsubscribed.
        /// </summary>
        private void OperatorSummary_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldVM = e.OldValue as GroupSummaryVM;
            if (oldVM != null)
                (oldVM as System.ComponentModel.INotifyPropertyChanged).PropertyChanged -= ViewModel_PropertyChanged;
            var newVM = e.NewValue as GroupSummaryVM;
            if (newVM != null)
                (newVM as System.ComponentModel.INotifyPropertyChanged).PropertyChanged += ViewModel_PropertyChanged;

        }


        /// <summary>
        /// Reacts only to IsChecked and raises Select when IsChecked and IsSelected disagree. For
        /// example, IsChecked turning false while IsSelected is true raises Select, but false with
        /// false does nothing.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (ViewModel != null)
                if (e.PropertyName == "IsChecked")
                {
                    if (ViewModel.IsChecked)
                    {
                        if (!ViewModel.IsSelected) OnSelect();
                    }
                    else
                    {
                        if (ViewModel.IsSelected) OnSelect();
                    }
                }
        }

        #endregion

        #endregion

        #endregion
    }
}
