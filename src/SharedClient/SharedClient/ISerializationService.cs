namespace SharedClient
{
    /// <summary>
    /// Reading a payload back requires the type string and Class alongside it.
    /// </summary>
    public interface ISerializationService
    {
        Payload ObjectToPayload(object obj);
        object PayloadToObject(Payload pload, string type, int Class);
    }

}
