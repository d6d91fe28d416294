namespace Ixviro.Cooltweak.UI.Windows.LiveEditor
{
  public class SummaryTokenVM
  {
    /// <summary>
    /// Text content
    /// </summary>
    /// <value>Text content</value>
    public string Text { get; set; }

    /// <summary>
    /// Gets whether token will have special styling.
    /// </summary>
    /// <value>Special styling</value>
    public bool IsHighlighted { get; set; }

    /// <summary>
    /// Plain text by default. Service names pass true so they are styled apart from the connecting
    /// text.
    /// </summary>
    public SummaryTokenVM(string text, bool isHighlighted = false)
    {
      this.Text = text;
      this.IsHighlighted = isHighlighted;
    }
  }
}
