namespace IxroVex
{
    public static class ValidateJsonHelper
    {
        /// <summary>
        /// A navigation without a target type cannot be shown.
        /// </summary>
        public static bool IsNavigationTargetTypeValid(string navigationTargetType)
        {
            return !string.IsNullOrEmpty(navigationTargetType);
        }
    }

    public enum TrackEndState
    {
        FinishedOk,
        Error
    }
}
