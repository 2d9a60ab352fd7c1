// Example host: loads the plug-in and drives its life cycle through the host's stand-in (stubs/), shows
// its inputs and settings once a second, and sets a user setting for each line NAME=VALUE it reads.
using org.dmxc.lumos.Kernel.Input;
using org.dmxc.lumos.Kernel.Settings;
using System;
using System.Threading;

SettingsManager settings = SettingsManager.getInstance();
BeatSyncPlugin.BeatSyncPlugin plugin = new BeatSyncPlugin.BeatSyncPlugin();
plugin.initialize();
plugin.startup();

using Timer status = new Timer(_ =>
{
    string line = "";
    foreach (AbstractKernelInputLayer layer in InputLayerManager.getInstance().Layers)
    {
        foreach (AbstractInputChannel channel in layer.Channels)
        {
            line += channel.Name + ": " + channel.Value.ToString("0.#") + "  ";
        }
    }
    foreach (string name in new[] { "BeatSyncPlugin.BPM", "BeatSyncPlugin.RelBPM" })
    {
        line += name + ": " + settings.getSetting<object>(ESettingsType.USER, name) + "  ";
    }
    Console.WriteLine(line);
}, null, 1000, 1000);

string input;
while ((input = Console.ReadLine()) != null)
{
    string[] parts = input.Split('=');
    int value;
    if (parts.Length == 2 && int.TryParse(parts[1], out value))
    {
        settings.setSetting(ESettingsType.USER, parts[0].Trim(), value);
    }
    else
    {
        Console.WriteLine("Expected NAME=VALUE with a whole number, e.g. BeatSyncPlugin.BPM=150");
    }
}
plugin.shutdown();
