namespace BelsaTra.BaseServicesNet
{
    /// <summary>
    /// Typed access to the settings store. Keys have the form "SCOPE.Section.Name"; values are
    /// kept as text and converted by the getter that matches the registered type.
    /// </summary>
    public interface IConfig
    {
        string GetString(string key);
        int GetInt(string key);
        bool Is(string key);

        void Set(string key, string value);
        void Set(string key, int value);
        void Set(string key, bool value);

        /// <summary>
        /// Joins a group and a terminator into a key: "group.terminator".
        /// </summary>
        string BuildKey(string group, string terminator);
        bool HasRegisteredKey(string key);

        /// <summary>
        /// Sets every stored or registered key of the group to the value.
        /// </summary>
        void SetByGroup(string group, bool value);
    }
}
