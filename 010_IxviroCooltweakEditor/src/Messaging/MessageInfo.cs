using System;

namespace Ixviro.Cooltweak.Editor.Messaging
{
  /// <summary>
  /// Base méthier des objets de messentage
  /// </summary>
  [Serializable]
  public abstract class MessageInfo
  {
  }
}
