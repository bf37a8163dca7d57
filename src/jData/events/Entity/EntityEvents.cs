namespace jData.events.Entity
{
    /// <summary>
    /// Event that replaces one object of a living resource.
    /// </summary>
    public class EntityAPIEventBase : LivingAPIEventBase
    {
        public string livingobject { get; set; }
        public object data { get; set; }
    }
}
