// Native part of CLRLinkKern.LinkKern (LinkKern.cs): plain C entry points over ableton::Link.
#include <ableton/Link.hpp>
#include <atomic>
#include <cmath>
#include <thread>

typedef void (*CallBack)();

struct Kern
{
    ableton::Link link{120.};
    CallBack beat = [] {};
    CallBack tempo = [] {};
    std::atomic<bool> running{false};
    std::thread beats;

    double beatNow() { return std::floor(link.captureAppSessionState().beatAtTime(link.clock().micros(), 1.)); }
};

extern "C" {

Kern* kern_new() { return new Kern(); }

void kern_set_beat_callback(Kern* kern, CallBack call) { kern->beat = call; }

void kern_set_bpm_callback(Kern* kern, CallBack call)
{
    kern->tempo = call;
    kern->link.setTempoCallback([kern](double) { kern->tempo(); });
}

void kern_set_num_client_callback(Kern* kern, CallBack call) { kern->link.setNumPeersCallback([call](std::size_t) { call(); }); }

double kern_get_bpm(Kern* kern) { return kern->link.captureAppSessionState().tempo(); }

// Each call notifies the tempo callback once: Link itself does so only when the tempo changes.
void kern_set_bpm(Kern* kern, double bpm)
{
    auto state = kern->link.captureAppSessionState();
    double old = state.tempo();
    state.setTempo(bpm, kern->link.clock().micros());
    kern->link.commitAppSessionState(state);
    if (state.tempo() == old) kern->tempo();
}

std::size_t kern_get_num_client(Kern* kern) { return kern->link.numPeers(); }

// Enables Link, and while enabled calls the beat callback at each whole beat of the session.
void kern_enable(Kern* kern, bool on)
{
    kern->link.enable(on);
    if (kern->running.exchange(on) == on) return;
    if (!on)
    {
        kern->beats.join();
        return;
    }
    kern->beats = std::thread([kern] {
        double last = kern->beatNow();
        while (kern->running)
        {
            std::this_thread::sleep_for(std::chrono::milliseconds(2));
            double beat = kern->beatNow();
            if (beat > last) kern->beat();
            last = beat;
        }
    });
}

}
