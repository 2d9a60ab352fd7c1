/*
 * Bridges a tempo kernel into the lighting input system: LinkInputLayer turns kernel callbacks
 * into a beat channel and a logarithmic tempo channel, and BeatSyncPlugin connects it to two user
 * settings. initializePlugin builds the kernel and layer and registers the settings.
 * startupPlugin, run later, registers the layer, applies the relative factor, enables the kernel
 * and copies its tempo into the BPM setting. After that, tempo moves both ways: kernel tempo
 * changes are written to the BPM setting, and setting changes reach the kernel through setBPM. Two
 * flags shared by BPMCall and setBPM keep each direction from echoing back as a new change.
 */
using org.dmxc.lumos;
using org.dmxc.lumos.Kernel.Beat;
using org.dmxc.lumos.Kernel.Input;
using org.dmxc.lumos.Kernel.Plugin;
using org.dmxc.lumos.Kernel.Settings;
using System;

using CLRLinkKern;
using LumosLIB.Kernel.Log;

namespace BeatSyncPlugin
{ 

    /// <summary>
    /// Die InputLayer verwaltet die Kernelinput für den BeatSyncInput.
    /// </summary>
    internal class LinkInputLayer : AbstractKernelInputLayer, IDisposable
    {

        // Input
        private BeatChannel Beat;
        /// <summary>
        /// Carries the scaled tempo computed in BPMCall, within the range 10 to 1000.
        /// </summary>
        private RangeInputChannel BPM;

        /// <summary>
        /// Multiplier on the kernel tempo, stored as 100 divided by the relBPM percentage; 1 leaves
        /// the tempo unchanged.
        /// </summary>
        private double RelBPM;

        private LinkKern Kern = null;
        private CallBack myBeatCallBack;
        private CallBack myBPMCallBack;

        /// <summary>
        /// Counts live layers across the process; Dispose removes the channels only when this count
        /// drops to zero.
        /// </summary>
        private static uint NumInst = 0;

        private static readonly ILumosLog Log = LumosLogger.getInstance(typeof(LinkInputLayer));

        public LinkInputLayer(LinkKern Kern, string sessionName)
            : base(new InputID("{56ba57c3-a38f-493f-b212-d507c46bf3ce}", sessionName),
            "BeatSync")
        {

            NumInst++;

            this.Kern = Kern;

            Beat = new BeatChannel("{390e6a12-e336-4343-8103-f0b1d99ba705}", this);
            Beat.Name = "Beat";
            Beat.IncrementBeat();
            AddInputChannel(Beat);
            
            BPM = new RangeInputChannel("{a37a8882-2b3d-4afb-9b33-86d9b6ee1d1c}", this, 10, 1000);
            BPM.Name = "Relativ Beats per Minute";
            AddInputChannel(BPM);

            // The delegates are kept in fields so they stay referenced for as long as the layer
            // that handed them to the kernel.
            myBeatCallBack = new CallBack(this.BeatCall);
            Kern.setBeatCallBack(myBeatCallBack);
            myBPMCallBack = new CallBack(this.BPMCall);
            Kern.setBPMCallBack(myBPMCallBack);

            RelBPM = 1;
        }

        ~LinkInputLayer()
        {
            Dispose(false);
        }

        private void BeatCall()
        {
            Beat.IncrementBeat();
        }

        private bool passSettingToKern = false;
        private bool writeTempoToSetting = true;
        private void BPMCall()
        {
            double bpm = Kern.getBPM();

            // Maps the scaled tempo logarithmically onto the channel: bpm 120 with RelBPM 1 gives
            // (ln 120 − 2.2562) / 0.0046516 ≈ 544.2, and each doubling of the tempo adds about
            // 149.
            double x = (Math.Log(bpm * RelBPM) - 2.2561690510295467)/0.00465157838246817;
            BPM.SetValue(x);
            Log.Info("Neuer BPM-Wert " + bpm.ToString() + " " + x.ToString(), new object[0]);
            // When the kernel caused the change, the rounded tempo is written to the setting, and
            // clearing passSettingToKern makes setBPM swallow the SettingChanged echo of that
            // write. When setBPM caused it, the write is skipped once and the flag is rearmed.
            if (writeTempoToSetting)
            {
                passSettingToKern = false;
                // Convert.ToInt32 rounds to the nearest value, with halves to even, so 120.5 is
                // stored as 120.
                SettingsManager.getInstance().setSetting(ESettingsType.USER, "BeatSyncPlugin.BPM", Convert.ToInt32(bpm));
            }
            else
            {
                writeTempoToSetting = true;
            }
        }

        public void setBPM(double BPM)
        {
            // passSettingToKern starts false, so the first call after each written-back tempo
            // notification only arms the flag and does not reach the kernel. Nor does the kernel's
            // own tempo as the setting holds it, rounded, so a fractional session tempo stays.
            if (passSettingToKern && BPM != Convert.ToInt32(Kern.getBPM()))
            {
                // Marks the next tempo notification as caused here, so BPMCall does not write it
                // back into the setting.
                writeTempoToSetting = false;
                Kern.setBPM(BPM);
            }
            else
            {
                passSettingToKern = true;
            }
        }

        public void startBeat()
        {
            Kern.enable(true);

            // Pushes the current kernel tempo to the channel, and to the setting, without waiting
            // for a kernel notification.
            BPMCall();
        }
        public void stopBeat()
        {
            Kern.enable(false);
        }

        /// <summary>
        /// Relative tempo as a percentage: 200 stores RelBPM 0.5, which halves the tempo fed to the
        /// channel, and the getter turns it back into 200. Values outside 20 to 999 are ignored
        /// without error.
        /// </summary>
        public double relBPM
        {       
            get { return 100/RelBPM;}
            set 
            {
                if ((value >= 20) && (value <= 999))
                {    
                    RelBPM = 100 / value;
                    // Recomputes the channel value at once with the new factor.
                    BPMCall();
                }
            }
        }

        #region IDisposable-Support

        private bool disposedValue = false; // Ums Aufspüren überzähliger Aufrufe zu ermitteln

        /// <summary>
        /// The finalizer and Dispose() run the same steps. disposedValue turns repeated calls into
        /// no-ops, and a failure is logged but still counts as disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                try
                {
                    NumInst--;
                    if (NumInst == 0)
                    {
                        RemoveInputChannel(Beat);
                        RemoveInputChannel(BPM);
                    }
                }
                catch (Exception e)
                {
                    Log.Fatal("{0} Fehler bein Aufräumen", e, new object[0]);
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

    }

    /// <summary>
    /// Plugin Klasse für
    /// </summary> 
    public class BeatSyncPlugin : KernelPluginBase
    {

        private const string ConstPluginName = "BeatSyncPlugin";
        
        private static readonly ILumosLog Log = LumosLogger.getInstance(typeof(BeatSyncPlugin));

        private LinkInputLayer Input = null;
        private LinkKern Kern = null;

        private static IInputLayerManager InputManager = InputLayerManager.getInstance();
        private static SettingsManager SettingManager = SettingsManager.getInstance();

        private CallBack NumClientCall;

        /// <summary>
        /// Standardkonstruktor des BeatSyncPlugins.
        /// </summary>
        public BeatSyncPlugin()
            : base("{d40f4a48-88dc-4e49-a3c8-56660d26f4fe}", "BeatSyncPlugin") 
        {     
        }

        /// <summary>
        /// Methode zur Initialisierung des Plugins.
        ///  
        /// </summary>
        protected override void initializePlugin()
        {

            Kern = new LinkKern();
            Input = new LinkInputLayer(Kern, InputManager.SessionName);

            SettingsMetadata RelBPMMetadata = new SettingsMetadata(ESettingsRegisterType.USER, "General", 
                "Relativ Beats per Minute", "BeatSyncPlugin.RelBPM", "<Description>", null);
            RelBPMMetadata.Min = 50;
            RelBPMMetadata.Max = 200;

            SettingsMetadata BPMMetadata = new SettingsMetadata(ESettingsRegisterType.USER, "General",
                "Beats per Minute", "BeatSyncPlugin.BPM", "Set the currend BPM", null);
            BPMMetadata.Min = 20;
            BPMMetadata.Max = 999;
            
            // Both settings take 100 as their value until one is stored.
            SettingManager.registerSetting(RelBPMMetadata, 100);
            SettingManager.registerSetting(BPMMetadata, 100);

            // Routes later changes of either plugin setting to the layer; the handler ignores all
            // other settings.
            SettingManager.SettingChanged += new SettingEvent(MySettingsHandler);

            // Callback

            NumClientCall = new CallBack(this.PrintNumClients);
            Kern.setNumClientCallBack(NumClientCall);

            Log.Info("initialize", new object[0]);                       
        }

        protected override void shutdownPlugin()
        {
            // Disables the kernel before the layer is taken out of the input manager.
            Input.stopBeat();
            InputManager.deregisterInputLayer(Input);
            Log.Info("is shuting down!", new object[0]);
        }

        protected override void startupPlugin()
        {
            Log.Info("is starting up!", new object[0]);
            try
            {
                InputManager.registerInputLayer(Input);

                // Applies the stored percentage before enabling, so the first channel value
                // already uses it.
                Input.relBPM = SettingManager.getSetting<int>(ESettingsType.USER, "BeatSyncPlugin.RelBPM");
                Input.startBeat();

                // Loads the kernel's current tempo into the user setting. This raises
                // SettingChanged, and setBPM does not send the kernel its own tempo back.
                SettingManager.setSetting(ESettingsType.USER, "BeatSyncPlugin.BPM", Convert.ToInt32(Kern.getBPM()));
                Log.Info("fully startet up.", new object[0]);
            }
            catch (Exception e)
            {
                // Startup failures are logged and not rethrown, so the steps after the failing one
                // are skipped.
                Log.Error("not startet!", e, new object[0]);
            }
        }

        private void MySettingsHandler(object sender, SettingChangedEventArgs args)
        {
            if (args.PropertyName == "BeatSyncPlugin.BPM")
            {
                // Setting values arrive as object and are converted to the types that setBPM and
                // relBPM take.
                Input.setBPM(Convert.ToDouble(args.NewValue));
            }
            else if (args.PropertyName == "BeatSyncPlugin.RelBPM")
            {
                Input.relBPM = Convert.ToInt32(args.NewValue);
            }
        }

        private void PrintNumClients()
        {
            // Registered with the kernel as NumClientCall; it only logs the connected client
            // count.
            Log.Info(String.Format("There are {0} Link Clients connected",
                            Kern.getNumClient()), new object[0]);
        }
 
    }
}
