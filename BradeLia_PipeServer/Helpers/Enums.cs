namespace BradeLia_PipeServer.Helpers.Enums
{
    public enum OperationStatus
    {
        None,
        Uploading,
        Success,
        Failed,
        Canceled
    }

    /// <summary>
    /// What an operation of a package uploads.
    /// </summary>
    public enum OperationDataType
    {
        Drawings,
        MAJFiles,
        FabProObjects,
        ConduitBendData
    }
}
