namespace ClockWithPhoto
{
    /// <summary>
    /// A server call that failed: the function with its query, as CallServerFunctionRetry was
    /// given it, and the error. Queued clockings are kept and resent as these.
    /// </summary>
    public class FailData
    {
        public string function = "";
        public string error = "";
    }
}
