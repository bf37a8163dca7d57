namespace ManagedInterfaces
{
    /// <summary>
    /// The kernel's interfaces, handed to every component when its business logic is set up.
    /// </summary>
    public interface ITormeraInterfaces
    {
        ITormeraKernel getTormeraKernel();
        ITormeraLogin getTormeraLogin();
        ILicenseManager getLicenseManager();
        IFeaturesValidator getFeaturesValidator();
        PostProcessing.IPostProcessing getPostProcessing();
        MusicOrganizerManagedBase getMusicOrganizerManaged();
        ICaptureCoreManaged getCaptureCoreManaged();
    }
}
