using System;

namespace Ixviro.Cooltweak.Editor.Messaging
{
  /// <summary>
  /// Information échangée entre instances de l'éditeur
  /// </summary>
  [Serializable]
  public class SingleEditorInstanceMessageInfo : MessageInfo
  {
    #region Properties

    /// <summary>
    /// Obtient ou Définit l'InstanceId
    /// </summary>
    public Guid InstanceId { get; set; }

    /// <summary>
    /// Obtient ou Définit si l'instance est visible ou non.
    /// </summary>
    public bool IsVisible { get; set; }

    #endregion

    #region Ctor

    /// <summary>
    /// Initialise une nouvelle instance de la classe <see cref="SingleEditorInstanceMessageInfo"/>.
    /// </summary>
    public SingleEditorInstanceMessageInfo()
    {
    }

    /// <summary>
    /// Initialise une nouvelle instance de la classe <see cref="SingleEditorInstanceMessageInfo"/>.
    /// </summary>
    /// <param name="instanceId">Identifiant de l'instance</param>
    /// <param name="isVisible">Visibilité de l'instance</param>
    public SingleEditorInstanceMessageInfo(Guid instanceId, bool isVisible)
    {
      // Public setters and the parameterless constructor allow building the message without
      // arguments and filling it property by property, as a deserializer reading JSON can do.
      this.InstanceId = instanceId;
      this.IsVisible = isVisible;
    }

    #endregion
  }
}
