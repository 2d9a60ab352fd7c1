// Stand-in for the host's input sources, used by src/BeatInputs.cs: the host itself can't be had.
using LumosLIB.Kernel;

namespace LumosLIB.Kernel
{
    public class ParameterCategory
    {
        public ParameterCategory(string name, ParameterCategory subCategory)
        {
        }
    }
}

namespace LumosLIB.Tools
{
    public static class LumosTools
    {
        public static double Limit(double value, double min, double max) { return System.Math.Clamp(value, min, max); }
    }
}

namespace org.dmxc.lumos.Kernel.Input.v2
{
    public enum EWellKnownInputType { TYPE_INPUT_UINT64, TYPE_INPUT_DOUBLE }

    public abstract class AbstractInputSource
    {
        protected AbstractInputSource(string id, string displayName, ParameterCategory category)
        {
        }

        public abstract EWellKnownInputType AutoGraphIOType { get; }
        public abstract object Min { get; }
        public abstract object Max { get; }
        public object CurrentValue { get; set; }
    }
}
