namespace IxviDex.Entities.Responses
{
    /// <summary>
    /// An answer type that can tell an error response which is to be skipped.
    /// </summary>
    public interface IIgnorableErrorResponse
    {
        bool IgnoreErrorResponse { get; set; }

        bool IsIgnorableError(ErrorResponse errorResponse);
    }
}
