namespace CD34_Update_Tool
{
    /// <summary>
    /// The kind of message passed on to the form.
    /// </summary>
    public enum MsgType
    {
        Other,
        AccessDenied,
        Error,
        Progress,
        Success
    }
}
