namespace Ixviro.Messaging.Utils.Serialization
{
    /// <summary>
    /// Turns the data sent between processes into text and back.
    /// </summary>
    public interface ISerializer
    {
        string Serialize(object obj);

        T Deserialize<T>(string data);
    }
}
