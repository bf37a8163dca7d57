namespace Converter
{
    /// <summary>
    /// A file offered to the converter.
    /// </summary>
    public interface IConverterTrack
    {
    }
}
