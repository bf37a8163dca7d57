namespace IxroVex
{
    /// <summary>
    /// Checks values of the server's JSON before the client acts on them.
    /// </summary>
    public static class ValidateJsonHelper
    {
        /// <summary>
        /// A navigation target type must be given to be followed.
        /// </summary>
        public static bool IsNavigationTargetTypeValid(string navigationTargetType)
        {
            return !string.IsNullOrWhiteSpace(navigationTargetType);
        }
    }
}
