namespace BrateLin
{
    /// <summary>
    /// Process-wide static state. The field is null until something assigns it.
    /// </summary>
    internal static class Settings
    {
        /// <summary>
        /// Формула последней разобранной ячейки
        /// </summary>
        public static string _oldRTBText;
    }
}
