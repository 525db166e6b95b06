using BradeLia_PipeServer.Helpers.Enums;

namespace MitaVel.UI.UserControls.ViewModels;

/// <summary>
/// Represents an operation to upload data for specific drawing.
/// </summary>
internal class OperationViewModel : ViewModelBase
{
    private string _name;
    private OperationStatus _status;
    private string _statusMessage;
    private string _toolTip;
    private bool _isFailed;

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value, nameof(Name));
    }

    /// <summary>
    /// Gets operation upload data type (drawings, maj files or FabPro objects).
    /// </summary>
    public OperationDataType DataType { get; set; }
    /// <summary>
    /// Gets status message that describes an upload status of an operation.
    /// </summary>
    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value, nameof(StatusMessage));
    }
    /// <summary>
    /// Gets additional information that describes an upload status of an operation.
    /// </summary>
    public string ToolTip
    {
        get => _toolTip;
        set => SetProperty(ref _toolTip, value, nameof(ToolTip));
    }
    /// <summary>
    /// Gets upload status.
    /// </summary>
    public OperationStatus Status
    {
        get => _status;
        set
        {
            if (_status != value)
                SetProperty(ref _status, value, nameof(Status));
        }
    }

    public bool IsFailed
    {
        get => _isFailed;
        set
        {
            if (_isFailed != value)
                SetProperty(ref _isFailed, value, nameof(IsFailed));
        }
    }

    /// <summary>
    /// Leaves DataType at its default and Name null until they are set.
    /// </summary>
    internal OperationViewModel() { }

    /// <summary>
    /// Initializes an instance of <see cref="OperationViewModel"/> class.
    /// </summary>
    /// <param name="dataType"></param>
    /// <param name="operationName"></param>
    internal OperationViewModel(OperationDataType dataType, string operationName) : this()
    {
        DataType = dataType;
        Name = operationName;
        Status = OperationStatus.None;
    }

    /// <summary>
    /// Only Failed sets IsFailed, the fixed message and, when details are given, the tooltip; any
    /// other status just clears the message. IsFailed and ToolTip are never cleared here, so they
    /// keep showing an earlier failure after a later status.
    /// </summary>
    internal void UpdateOperationStatus(OperationStatus status, string statusMessage)
    {
        Status = status;
        if (Status == OperationStatus.Failed)
        {
            IsFailed = true;
            if (!string.IsNullOrEmpty(statusMessage))
            {
                // Example: "timeout" becomes " Details: timeout", leading space included.
                ToolTip = $" Details: {statusMessage}";
            }
            StatusMessage = "Failed to upload";
        }
        else
            StatusMessage = string.Empty;
    }
}
