using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

// The engine's statics (the request queue, the frame loop) are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Frames {
    // Runs the stand-in engine's frames until done, as the player does.
    public static void RunUntil(Func<bool> done, double seconds = 20) {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed.TotalSeconds < seconds) {
            FrameLoop.Step();
            Thread.Sleep(10);
        }
        Assert.True(done(), "not reached in " + seconds + " s");
    }

    public static int FreePort() {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
