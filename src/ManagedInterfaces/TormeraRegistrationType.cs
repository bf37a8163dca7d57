namespace ManagedInterfaces
{
    public enum TormeraRegistrationType
    {
        Demo,
        Standard,
        Platinum,
        Premium,
        DEMO,
        SIGNED_DRIVER,
        STANDARD,
        PREMIUM
    }
}
