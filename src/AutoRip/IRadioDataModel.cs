namespace AutoRip
{
    /// <summary>
    /// The radio view's data model as exposed by RTBusinessLogic.DataModel (implemented by
    /// RTDataModel).
    /// </summary>
    public interface IRadioDataModel
    {
    }
}
