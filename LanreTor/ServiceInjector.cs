/*
 * Registers one MessageBoxService as the container's IMessageBoxService.
 */
using Services;

namespace LanreTor
{
	public static class ServiceInjector
	{
		public static void InjectServices()
		{
			ServiceContainer.Instance.AddService<IMessageBoxService>(new MessageBoxService());
		}
	}
}
