/*
 * Defines the parameterless callback type that the kernel object receives for beat, tempo and
 * client-count events.
 */
namespace BeatSyncPlugin
{
    delegate void CallBack();
}
