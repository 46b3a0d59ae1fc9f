/*
 * Declares the check for whether the current user holds administrator rights.
 */
namespace Torritix.SupportAssist.Client.SelfDiagnosis.Interfaces
{
    public interface IRoleValidator
    {
        bool CheckAdminPrivilegesForCurrentUser();
    }
}
