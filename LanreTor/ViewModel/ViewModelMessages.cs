/*
 * Named message kinds for closing, device connection, identification updates and language changes.
 */
namespace LanreTor.ViewModel
{
    public enum ViewModelMessages
    {
        CloseAll,
        DeviceDisconnected,
        DeviceConnected,
        UpdateIdentification,
        LanguageChanged
    }
}
