// Stand-in for the host's plug-in base class: the host itself can't be had.
namespace org.dmxc.lumos.Kernel.Plugin
{
    public abstract class KernelPluginBase
    {
        protected KernelPluginBase(string id, string name)
        {
        }

        protected abstract void initializePlugin();
        protected abstract void startupPlugin();
        protected abstract void shutdownPlugin();

        // Called by the host (here: the example host and the tests) to drive the plug-in's life cycle.
        public void initialize() { initializePlugin(); }
        public void startup() { startupPlugin(); }
        public void shutdown() { shutdownPlugin(); }
    }
}
