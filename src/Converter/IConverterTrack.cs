namespace Converter
{
    /// <summary>
    /// A file offered to the converter (SolneTor.ConverterTrack).
    /// </summary>
    public interface IConverterTrack
    {
    }
}
