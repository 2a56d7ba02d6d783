namespace CLRTools
{
    /// <summary>
    /// Taskbar position.
    /// </summary>
    public enum TaskbarPosition : int
    {
        /// <summary>
        /// Used when the taskbar edge cannot be determined; the known edges then follow from 0.
        /// </summary>
        Unknown = -1,
        Left,
        Top,
        Right,
        Bottom
    }
}
