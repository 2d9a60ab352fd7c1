// Stand-in for the host's input layers and channels: the host itself can't be had.
using System.Collections.Generic;
using org.dmxc.lumos.Kernel.Input;

namespace org.dmxc.lumos.Kernel.Input
{
    public record InputID(string ID, string SessionName);

    public abstract class AbstractInputChannel
    {
        protected AbstractInputChannel(string id, AbstractKernelInputLayer layer)
        {
        }

        public string Name { get; set; }
        public double Value { get; protected set; }
    }

    public class RangeInputChannel : AbstractInputChannel
    {
        public RangeInputChannel(string id, AbstractKernelInputLayer layer, double min, double max)
            : base(id, layer)
        {
        }

        public void SetValue(double value) { Value = value; }
    }

    public abstract class AbstractKernelInputLayer
    {
        public readonly List<AbstractInputChannel> Channels = new List<AbstractInputChannel>();

        protected AbstractKernelInputLayer(InputID id, string name) { Name = name; }

        public string Name { get; }

        protected void AddInputChannel(AbstractInputChannel channel) { Channels.Add(channel); }
        protected void RemoveInputChannel(AbstractInputChannel channel) { Channels.Remove(channel); }
    }

    public interface IInputLayerManager
    {
        string SessionName { get; }
        void registerInputLayer(AbstractKernelInputLayer layer);
        void deregisterInputLayer(AbstractKernelInputLayer layer);
    }

    public class InputLayerManager : IInputLayerManager
    {
        private static readonly InputLayerManager Instance = new InputLayerManager();

        public static InputLayerManager getInstance() { return Instance; }

        public readonly List<AbstractKernelInputLayer> Layers = new List<AbstractKernelInputLayer>();

        public string SessionName { get { return "Default"; } }

        public void registerInputLayer(AbstractKernelInputLayer layer) { Layers.Add(layer); }
        public void deregisterInputLayer(AbstractKernelInputLayer layer) { Layers.Remove(layer); }
    }
}

namespace org.dmxc.lumos.Kernel.Beat
{
    public class BeatChannel : AbstractInputChannel
    {
        public BeatChannel(string id, AbstractKernelInputLayer layer) : base(id, layer)
        {
        }

        public void IncrementBeat() { Value++; }
    }
}
