namespace EncodingProfiles
{
    /// <summary>
    /// A user-selectable profile that bundles an audio and a video encoding profile.
    /// </summary>
    public interface IMetaProfile
    {
    }

    /// <summary>
    /// One audio or video encoding profile.
    /// </summary>
    public interface IProfile
    {
    }

    /// <summary>
    /// A group of encoding profiles shown together in the profile selection.
    /// </summary>
    public interface IGroup
    {
    }

    /// <summary>
    /// A category of device-specific video profiles.
    /// </summary>
    public interface ICategory
    {
    }

    /// <summary>
    /// The conversion settings that result from the selected profiles.
    /// </summary>
    public class ConversionSettings
    {
    }
}
