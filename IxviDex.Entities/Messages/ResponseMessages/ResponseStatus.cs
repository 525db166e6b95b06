/*
 * Package outcome written into the batch response back to the client.
 */
namespace IxviDex.Entities.Messages.ResponseMessages
{
    public enum ResponseStatus
    {
        Successed,
        Failed,
        Canceled,
        Warning
    }
}
