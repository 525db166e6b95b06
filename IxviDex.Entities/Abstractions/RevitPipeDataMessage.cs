using System;

namespace IxviDex.Abstractions
{
    /// <summary>
    /// Base of the data messages that the Revit add-in sends over the pipe.
    /// </summary>
    [Serializable]
    public class RevitPipeDataMessage
    {
    }
}
