using System;

namespace Ixviro.Cooltweak.Editor.Messaging
{
  /// <summary>
  /// Messenger pour gérer les messages entre instances de l'éditeur
  /// </summary>
  public class SingleEditorInstanceMessenger : MessengerBase<SingleEditorInstanceMessageInfo>
  {
    #region Const

    /// <summary>
    /// Channel réservé
    /// </summary>
    public const string Channel = "CoolTweak.Editor.Instances";

    #endregion

    #region Properties

    /// <summary>
    /// Obtient l'identifiant de l'instance de l'éditeur
    /// </summary>
    public Guid InstanceId { get; private set; }

    #endregion

    #region Ctor

    /// <summary>
    /// Initialise une nouvelle instance de la classe <see cref="SingleEditorInstanceMessenger"/>.
    /// </summary>
    /// <param name="instanceId">Identifiant de l'instance de l'éditeur</param>
    public SingleEditorInstanceMessenger(Guid instanceId)
      : base(Channel)
    {
      // Every editor uses the same Channel, so InstanceId is what lets a receiver tell which
      // instance sent a message.
      this.InstanceId = instanceId;
    }

    #endregion

    #region Messaging

    /// <summary>
    /// Envoie un message
    /// </summary>
    public void SendVisibilityStatusMessage(bool isVisible)
    {
      // AttachMessaging must have been called on this messenger first, since sending goes through
      // its broadcaster.
      this.SendMessage(new SingleEditorInstanceMessageInfo(this.InstanceId, isVisible));
    }

    #endregion
  }
}
