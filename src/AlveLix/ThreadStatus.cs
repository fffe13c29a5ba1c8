namespace AlveLix
{
    /// <summary>
    /// ProcessThread 的线程状态
    /// </summary>
    public enum ThreadStatus
    {
        /// <summary>
        /// Values run 0 to 4 in the order shown, so inserting a member renumbers those after it.
        /// </summary>
        UnBegin,
        OnBefore,
        Running,
        OnAfter,
        End
    }
}
