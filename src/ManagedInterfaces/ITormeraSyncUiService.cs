namespace ManagedInterfaces
{
    public interface ITormeraSyncUiService
    {
    }
}
