/*
 * Registers one MessageBoxService as the IMessageBoxService in the shared service container.
 */
using Services;
using WelreNix.InstallerWizard.View;

namespace WelreNix.InstallerWizard
{
    public static class ServiceInjector
    {
        public static void InjectServices()
        {
            ServiceContainer.Instance.AddService<IMessageBoxService>(new MessageBoxService());
        }
    }
}
