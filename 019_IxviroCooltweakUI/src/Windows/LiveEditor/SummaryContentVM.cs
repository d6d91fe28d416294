/*
 * Holds summary text as a list of lines, each a list of tokens, and exposes the first line for
 * binding.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.UI.Windows.LiveEditor
{
  public class SummaryContentVM : BaseVM, INotifyPropertyChanged
  {
    public ObservableCollection<IList<SummaryTokenVM>> Lines
    {
      get
      {
        return this.lines;
      }
    }

    /// <summary>
    /// Returns null when there are no lines, for example after a share summary with nothing
    /// selected; any change to Lines raises a FirstLine change.
    /// </summary>
    public IList<SummaryTokenVM> FirstLine
    {
      get
      {
        if (this.Lines.Count > 0)
          return this.Lines[0];
        else
          return null;
      }
    }

    private readonly ObservableCollection<IList<SummaryTokenVM>> lines = new ObservableCollection<IList<SummaryTokenVM>>();

    public SummaryContentVM()
    {
      this.Lines.CollectionChanged += Lines_CollectionChanged;
    }

    void Lines_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      this.OnPropertyChanged(@"FirstLine");
    }
  }
}
