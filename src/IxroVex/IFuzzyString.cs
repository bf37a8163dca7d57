/*
 * Declares one method that maps an original string to its fuzzy form.
 */
namespace IxroVex
{
    //-----------------------------------------------------------------------//

    public interface IFuzzyString
    {
        string getFuzzyString(string original);
    }
}
