// Stand-in for CommonServiceLocator 1.x (Microsoft.Practices.ServiceLocation): the 1.x names, handed on to
// CommonServiceLocator 2, whose IServiceLocator and ServiceLocatorImplBase are the same contract.
namespace Microsoft.Practices.ServiceLocation
{
    public delegate CommonServiceLocator.IServiceLocator ServiceLocatorProvider();

    public static class ServiceLocator
    {
        public static void SetLocatorProvider(ServiceLocatorProvider newProvider) =>
            CommonServiceLocator.ServiceLocator.SetLocatorProvider(() => newProvider());
    }
}
