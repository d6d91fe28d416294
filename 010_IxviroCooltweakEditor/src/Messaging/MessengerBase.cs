using System;
using Ixviro.Core;
using Ixviro.Core.Serializers;
using Ixviro.Core.Utils;
using Ixviro.Messaging;
using Ixviro.Messaging.Transport.WindowsMessaging;
using Ixviro.Messaging.Utils.Serialization;

namespace Ixviro.Cooltweak.Editor.Messaging
{
  /// <summary>
  /// Base des messagers permettant de dialoguer avec l'exterieur sur un channel de messagerie.
  /// </summary>
  public abstract class MessengerBase<T> where T : MessageInfo
  {
    #region Fields

    /// <summary>
    /// Emetteur de messages
    /// </summary>
    private IXDBroadcaster MessagingBroadcaster;

    /// <summary>
    /// Récepteur de messages
    /// </summary>
    private IXDListener MessagingListener;

    #endregion

    #region Events management

    /// <summary>
    /// Fired when message has been received
    /// </summary>
    public event EventHandler<EventArgs<T>> MessageReceived;

    /// <summary>
    /// Fired when a message has been received
    /// </summary>
    /// <param name="message">Message reçu</param>
    private void OnMessageReceived(T message)
    {
      if (MessageReceived != null)
      {
        this.MessageReceived(this, new EventArgs<T>(message));
      }
    }

    #endregion

    #region Public properties

    /// <summary>
    /// Obtient le nom du channel
    /// </summary>
    public string ChannelName { get; private set; }

    #endregion

    #region Ctor

    /// <summary>
    /// Initialise une nouvelle instance du messager
    /// </summary>
    /// <param name="channelName">Nom du channel</param>
    protected MessengerBase(string channelName)
    {
      // The channel name is fixed for the messenger's lifetime and is used for registering,
      // sending and filtering.
      this.ChannelName = channelName;
    }

    #endregion

    #region Messaging

    /// <summary>
    /// Attachement du transport de messagerie
    /// </summary>
    public void AttachMessaging()
    {
      // A non-null listener marks the messenger as attached, so repeated calls do nothing.
      if (this.MessagingListener != null)
      {
        return;
      }

      this.MessagingBroadcaster = new XDWinMsgBroadcaster(new JsonSerializer());
      this.MessagingListener = new XDWinMsgListener(new JsonSerializer());

      // The handler is attached before the channel is registered, so no message can arrive on the
      // channel without a handler.
      this.MessagingListener.MessageReceived += this.MessagingListener_MessageReceived;
      this.MessagingListener.RegisterChannel(this.ChannelName);

      // Runs last, once both sending and receiving are set up.
      this.AttachMessagingInternal();
    }

    /// <summary>
    /// Internal messaging attachment (mainly to add or remove events)
    /// </summary>
    protected virtual void AttachMessagingInternal()
    {
    }

    /// <summary>
    /// Detachement à chaud du transport de messagerie
    /// </summary>
    public void DetachMessaging()
    {
      if (this.MessagingListener == null)
      {
        return;
      }

      // Unregister and unsubscribe before disposing. Setting the field to null lets a later
      // AttachMessaging create a new listener.
      this.MessagingListener.UnRegisterChannel(this.ChannelName);
      this.MessagingListener.MessageReceived -= MessagingListener_MessageReceived;
      ((IDisposable)this.MessagingListener).Dispose();
      this.MessagingListener = null;

      // Runs after the listener is gone, so overrides get no further messages while undoing what
      // AttachMessagingInternal set up.
      this.DetachMessagingInternal();
    }

    /// <summary>
    /// Internal messaging detachment (mainly to remove attached events)
    /// </summary>
    protected virtual void DetachMessagingInternal()
    {
    }

    /// <summary>
    /// Permet de dé serialiser le message contenu dans la channel
    /// </summary>
    /// <param name="json">Contenu json du message</param>
    /// <returns>Message désérialisé</returns>
    protected virtual T LoadMessage(string json)
    {
      // Overridable, so a subclass can change how the payload is turned back into T.
      return json.JSonDeserialize<T>();
    }

    /// <summary>
    /// Envoi à chaud d'un message sur le channel
    /// </summary>
    /// <param name="message">Message à envoyer</param>
    protected virtual void SendMessage(T message)
    {
      // AttachMessaging must run first; until then MessagingBroadcaster is null.
      string json = message.JSonSerialize(JSonSerializeOptions.NoMeta);
      this.MessagingBroadcaster.SendToChannel(this.ChannelName, json);
    }
    #endregion

    #region Events Handlers

    /// <summary>
    /// Methode invoquée lorsqu'un message est receptionné par le listener de messagerie
    /// </summary>
    /// <param name="sender">objet emetteur</param>
    /// <param name="e">contenu</param>
    void MessagingListener_MessageReceived(object sender, XDMessageEventArgs e)
    {
      try
      {
        // Datagrams for other channels are ignored; only matching ones are deserialized and
        // raised.
        if (e.DataGram.Channel != this.ChannelName)
        {
          return;
        }

        T info = this.LoadMessage(e.DataGram.Message);
        this.OnMessageReceived(info);
      }
      catch (Exception)
      {
      }
    }

    #endregion
  }
}
