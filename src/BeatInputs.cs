/*
 * Beat-sync input sources grouped under a "Beat Sync" parameter category: one counts beats as an
 * unsigned 64-bit value and one carries a speed as a double. Both keep their state only in
 * CurrentValue, which callers change through IncrementBeat and SetLevel.
 */
using LumosLIB.Kernel;
using org.dmxc.lumos.Kernel.Input.v2;
using LumosLIB.Tools;

namespace BeatSyncPlugin {
    internal abstract class AbstractBeatInputSource : AbstractInputSource {
        /// <summary>
        /// Every derived source gets a "Beat Sync" category built together with the optional
        /// subCategory.
        /// </summary>
        protected AbstractBeatInputSource(string id, string displayName, ParameterCategory subCategory = null) : base(id, displayName, new ParameterCategory("Beat Sync", subCategory)) {
        }
    }

    internal class BeatInputBeat : AbstractBeatInputSource {
        public BeatInputBeat(string id, string displayName, ParameterCategory subCategory = null)
            : base(id, displayName, subCategory) {
        }

        public override EWellKnownInputType AutoGraphIOType
            => EWellKnownInputType.TYPE_INPUT_UINT64;

        public override object Min { get { return 0UL; } }
        public override object Max { get { return ulong.MaxValue; } }

        public void IncrementBeat() {
            // A missing or non-ulong value, as before the first beat, restarts the count at 1;
            // otherwise it goes up by one.
            if(!(CurrentValue is ulong)) CurrentValue = 1UL;
            else CurrentValue = (ulong) CurrentValue + 1;
        }
    }

    internal class BeatInputSpeed : AbstractBeatInputSource {
        public BeatInputSpeed(string id, string displayName, ParameterCategory subCategory = null)
            : base(id, displayName, subCategory) {
        }

        public override EWellKnownInputType AutoGraphIOType
            => EWellKnownInputType.TYPE_INPUT_DOUBLE;

        public override object Min { get { return 0; } }
        public override object Max { get { return 1000; } }

        public void SetLevel(double level) {
            // The level goes through LumosTools.Limit with the same 0 and 1000 bounds that Min and
            // Max report.
            CurrentValue = LumosTools.Limit(level, 0, 1000);
        }
    }
}
