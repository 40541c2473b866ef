// Stand-ins for the Windows registry, service control manager and UEFI variables. The setup
// builds them but calls none of their members.
using SetupCore.Interfaces.SystemApi;
using SetupCore.Interfaces.Uefi;

namespace SetupCore.SystemApi
{
    public class RegistryApi : IRegistryApi
    {
    }

    public class ServiceControllerWrapper : IServiceController
    {
    }
}

namespace SetupCore.Uefi
{
    public class UefiManager : IUefiManager
    {
    }
}
