namespace Nova.LCT.GigabitSystem.Common
{
    /// <summary>
    /// 硬件校正模式
    /// </summary>
    public enum HDReModeState
    {
        /// <summary>
        /// Values follow declaration order (0, 1, 2); reordering changes them.
        /// </summary>
        always,
        start,
        none
    }

    /// <summary>
    /// PQ模式
    /// </summary>
    public enum PQMode
    {
        ensure,
        benchmark,
        unused88
    }
}
