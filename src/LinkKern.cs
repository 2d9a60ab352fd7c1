// The plug-in's own wrapper of the Link library; the native part is LinkKern.cpp, built beside this assembly.
using BeatSyncPlugin;
using System;
using System.Runtime.InteropServices;

namespace CLRLinkKern
{
    /// <summary>
    /// Owns one native Link object, created at construction, and passes its handle to each native
    /// call. The tests' second instance in the same process joins it as a peer.
    /// </summary>
    internal class LinkKern
    {
        private const string Native = "LinkKern";

        private readonly IntPtr Kern = kern_new();

        /// <summary>
        /// The delegate becomes a native function pointer that is valid only while the delegate
        /// lives, so callers must keep it referenced as long as native code may call it.
        /// </summary>
        public void setBeatCallBack(CallBack call) { kern_set_beat_callback(Kern, call); }
        public void setBPMCallBack(CallBack call) { kern_set_bpm_callback(Kern, call); }
        public void setNumClientCallBack(CallBack call) { kern_set_num_client_callback(Kern, call); }
        public double getBPM() { return kern_get_bpm(Kern); }
        public void setBPM(double bpm) { kern_set_bpm(Kern, bpm); }
        public void enable(bool on) { kern_enable(Kern, on); }
        /// <summary>
        /// Counts other peers only: with both the plug-in and the tests' peer enabled, the peer
        /// reports 1.
        /// </summary>
        public int getNumClient() { return (int)kern_get_num_client(Kern); }

        [DllImport(Native)] private static extern IntPtr kern_new();
        [DllImport(Native)] private static extern void kern_set_beat_callback(IntPtr kern, CallBack call);
        [DllImport(Native)] private static extern void kern_set_bpm_callback(IntPtr kern, CallBack call);
        [DllImport(Native)] private static extern void kern_set_num_client_callback(IntPtr kern, CallBack call);
        [DllImport(Native)] private static extern double kern_get_bpm(IntPtr kern);
        [DllImport(Native)] private static extern void kern_set_bpm(IntPtr kern, double bpm);
        /// <summary>
        /// U1 marshals a one-byte bool, as C++ expects, instead of the four-byte BOOL that P/Invoke
        /// uses by default.
        /// </summary>
        [DllImport(Native)] private static extern void kern_enable(IntPtr kern, [MarshalAs(UnmanagedType.U1)] bool on);
        [DllImport(Native)] private static extern UIntPtr kern_get_num_client(IntPtr kern);
    }
}
