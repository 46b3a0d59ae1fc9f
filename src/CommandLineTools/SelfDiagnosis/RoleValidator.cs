/*
 * Decides administrator status by wrapping the identity given at construction in a Windows
 * principal and testing the built-in Administrators role.
 */
namespace Torritix.SupportAssist.Client.SelfDiagnosis
{
    using Torritix.SupportAssist.Client.SelfDiagnosis.Interfaces;
    using System.Runtime.Versioning;
    using System.Security.Principal;
    [SupportedOSPlatform("windows")]
    public class RoleValidator : IRoleValidator
    {
        private readonly IIdentity _identity;
        public RoleValidator(IIdentity identity)
        {
            _identity = identity;
        }
        [STAThread]
        public bool CheckAdminPrivilegesForCurrentUser()
        {
            // An identity that is not a WindowsIdentity becomes null here, and the
            // WindowsPrincipal constructor then throws.
            var wi = _identity as WindowsIdentity;            
            WindowsPrincipal wp = new WindowsPrincipal(wi);
            return wp.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
