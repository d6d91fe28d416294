/*
 * Holds the share group of the live editor's operator settings as a fixed list of three selectable
 * services, each tied to a publish operation type. The constructor hooks the collection before
 * adding the services, so every added option has its PropertyChanged watched. Toggling an option's
 * IsSelected rebuilds the summary, raises SelectionChanged and, once loaded, checks the group.
 * Rather than returning one selected operation, the group returns one empty operation per selected
 * service through GetOperations, and it always reports itself valid.
 */
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Operators;
using Ixviro.Wpf.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Ixviro.Cooltweak.UI.Windows.LiveEditor
{
  public class ShareOperatorSettingsVM : OperatorSettingsVM
  {
    #region Events

    public event EventHandler SelectionChanged;

    #endregion

    #region Protected Methods

    protected void OnSelectionChanged()
    {
      // Checking for null keeps raising the event from throwing when nothing has subscribed.
      if (SelectionChanged != null)
        SelectionChanged(this, new EventArgs());
    }

    #endregion

    #region Public Properties

    public override MainWindowVM.OperationTypeGroups OperationTypeGroup
    {
      get
      {
        return MainWindowVM.OperationTypeGroups.Share;
      }
    }

    public ObservableCollection<ShareItemOptionVM> ShareSettings
    {
      get
      {
        return this.shareSettings;
      }
    }

    #endregion

    #region Ctor and Private Stuff

    private readonly ObservableCollection<ShareItemOptionVM> shareSettings = new ObservableCollection<ShareItemOptionVM>();

    public ShareOperatorSettingsVM()
    {
      // This subscription must come before the Add calls, so that ShareSettings_CollectionChanged
      // attaches Item_PropertyChanged to the three initial options; subscribing afterwards would
      // leave them unwatched.
      this.ShareSettings.CollectionChanged += ShareSettings_CollectionChanged;

      // Each service shares through its publish operation; the program holds none for LinkedIn or RSS.
      this.ShareSettings.Add(new ShareItemOptionVM(OperationTypes.FacebookPublish, @"Facebook"));
      this.ShareSettings.Add(new ShareItemOptionVM(OperationTypes.TwitterPublish, @"Twitter"));
      this.ShareSettings.Add(new ShareItemOptionVM(OperationTypes.PicasaPublish, @"Google Plus"));

      // No option is selected yet, so this only clears the summary and leaves it with no lines.
      UpdateSummaryContents();

      this.Label = @"Share";

      // Item_PropertyChanged sets IsChecked only after this flag is true.
      this.IsLoaded = true;
    }

    /// <summary>
    /// Keeps item subscriptions in step with the collection: added options are hooked and removed
    /// ones unhooked.
    /// </summary>
    void ShareSettings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (e.NewItems != null)
      {
        foreach (ShareItemOptionVM item in e.NewItems)
          item.PropertyChanged += Item_PropertyChanged;
      }

      if (e.OldItems != null)
      {
        foreach (ShareItemOptionVM item in e.OldItems)
          item.PropertyChanged -= Item_PropertyChanged;
      }

      this.ValidateGroupState();
    }

    void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == @"IsSelected")
      {
        this.UpdateSummaryContents();
        this.OnSelectionChanged();

        // Selecting any service checks the group, but clearing every selection leaves IsChecked as
        // it was.
        if (this.IsLoaded && this.ShareSettings.Any(o => o.IsSelected))
          this.IsChecked = true;
      }

      this.ValidateGroupState();
    }

    #endregion

    #region OperationGroupVM Overrides

    protected override OperationInfo GetSelectedOperation()
    {
      return default(OperationInfo); // Explicitly has no behavior because needs to return all selected items at operation list.
    }

    /// <summary>
    /// Builds one empty OperationInfo per selected service, in list order (Facebook, Twitter,
    /// Google Plus). With nothing selected, the list is empty.
    /// </summary>
    protected override IList<OperationInfo> GetOperations()
    {
      IList<OperationInfo> operations = new List<OperationInfo>();

      // The selected options are copied into a list first, so the loop runs over a fixed snapshot.
      foreach (var item in this.ShareSettings.Where(s => s.IsSelected).ToList())
      {
        operations.Add(OperationInfo.GetEmptyOperationInfo(item.OperationType));
      }

      return operations;
    }

    protected override OperatorBaseVM GetOperatorAt(int index)
    {
      return null; // No need because has its own implementation for GetOperations() method.
    }

    protected override void UpdateInternal(CultureInfo culture)
    {
      base.UpdateInternal(culture);

      foreach (var item in this.ShareSettings)
        item.Update(culture);
    }

    protected override void ValidateGroupState()
    {
      // Validity does not depend on the selection; a group with no service chosen is still valid.
      this.IsValid = true;
    }

    #endregion

    #region Private Stuff

    /// <summary>
    /// Builds at most one summary line. For example, with Facebook and Twitter selected the tokens
    /// are the intro text, the services label, highlighted "Facebook", ",", highlighted "Twitter",
    /// and a final "," that is then removed.
    /// </summary>
    protected override void UpdateSummaryContents()
    {
      List<string> serviceNames = this.ShareSettings.Where(o => o.IsSelected).Select(o => o.ServiceName).ToList();
      IList<SummaryTokenVM> line = new List<SummaryTokenVM>();

      // Clearing first means that a selection with no services leaves the summary with no lines.
      this.Summary.Lines.Clear();

      if (serviceNames.Count > 0)
      {
        line.Add(new SummaryTokenVM(Translator.GetString(@"When you hit OK, it will share the user on"), false));
        line.Add(new SummaryTokenVM(Translator.GetString(@"ShareSummary_Services") + @" ", false));

        foreach (string serviceName in serviceNames)
        {
          line.Add(new SummaryTokenVM(serviceName, true));
          line.Add(new SummaryTokenVM(@",", false));
        }

        // This drops the comma after the last service; the list is never empty here, because the
        // loop ran at least once.
        line.RemoveAt(line.Count - 1);
        
        this.Summary.Lines.Add(line);
      }
    }

    #endregion

    /// <summary>
    /// Describes one share service: its operation type, display name, selection state, icon path
    /// and translated label.
    /// </summary>
    public class ShareItemOptionVM : BaseLocalizedVM, INotifyPropertyChanged
    {
      #region Public Properties

      private OperationTypes operationType;
      public OperationTypes OperationType
      {
        get { return this.operationType; }
        // ImagePath is derived from the operation type, so its change is raised along with
        // OperationType.
        protected set { this.operationType = value; this.OnPropertyChanged(@"OperationType"); this.OnPropertyChanged(@"ImagePath"); }
      }

      private bool isSelected;
      public bool IsSelected
      {
        get { return this.isSelected; }
        set { this.isSelected = value; this.OnPropertyChanged(@"IsSelected"); }
      }

      public string ImagePath
      {
        // Uses the lowercased enum name as the file name, e.g. TwitterPublish gives twitterpublish.png.
        get { return string.Format(@"../../59_Operators/Resources/Images/Share/Light/{0}.png", OperationType.ToString().ToLowerInvariant()); }
      }

      private string serviceName;
      public string ServiceName
      {
        get { return this.serviceName; }
        protected set { this.serviceName = value; this.OnPropertyChanged(@"ServiceName"); }
      }

      [LocalizableProperty]
      public string Label
      {
        // The translation key is "Label_" followed by the enum name, for example
        // Label_FacebookPublish, with null passed as the fallback.
        get { return Translator.TryGetString(@"Label_" + this.OperationType, null); }
      }

      #endregion

      #region Ctor

      public ShareItemOptionVM(OperationTypes operationType, string serviceName)
      {
        this.OperationType = operationType;
        this.ServiceName = serviceName;
      }

      #endregion
    }
  }
}
