/*
 * Names three registration states. InTrial is 0, so a default-initialized value reads as InTrial.
 */
namespace IxroVex
{
    //-----------------------------------------------------------------------//

    public enum EllemexRegistration
    {
        InTrial,
        TrialEnded,
        Registered
    }

    //-----------------------------------------------------------------------//
}
