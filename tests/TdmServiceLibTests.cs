/*
 * Checks that the providers named by the TdmServiceLib event interfaces turn .NET handler
 * subscriptions into connection-point sinks on a DriveService and back. Each test builds a
 * provider over a fresh service, attaches and detaches handlers, and raises events through the
 * service. It then compares what the handlers received with the sink counts the service reports.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using TdmServiceLib;
using TdmServiceStub;
using Xunit;

public class TdmServiceLibTests
{
    // A runtime creates the provider named by ComEventInterface when a caller subscribes on the
    // service's COM object; this does that part over the stand-in service.
    private static T Subscribe<T>(DriveService service)
    {
        Type provider = typeof(T).GetCustomAttribute<ComEventInterfaceAttribute>().EventProvider;
        // The service is the provider's one constructor argument, the container on which it finds
        // connection points.
        return (T)Activator.CreateInstance(provider, service);
    }

    [Fact]
    public void DriveHandlersReceiveTheDriveAndLeaveOneByOne()
    {
        var service = new DriveService();
        var events = Subscribe<_ITrustedDriveManagerEvents_Event>(service);
        var arrived1 = new List<object>();
        var arrived2 = new List<object>();
        var removed = new List<object>();
        _ITrustedDriveManagerEvents_DriveArrivedEventHandler first = d => arrived1.Add(d);
        events.DriveArrived += first;
        events.DriveArrived += d => arrived2.Add(d);
        events.DriveRemoved += d => removed.Add(d);

        service.RaiseDriveArrived("drive A");
        service.RaiseDriveRemoved("drive B");
        Assert.Equal(new object[] { "drive A" }, arrived1);
        Assert.Equal(new object[] { "drive A" }, arrived2);
        Assert.Equal(new object[] { "drive B" }, removed);

        events.DriveArrived -= first;
        // The test expects one sink per handler: three handlers were added and one removed, which
        // leaves two sinks. The removed handler stops receiving, and the other DriveArrived
        // handler keeps receiving.
        Assert.Equal(2, service.DriveSinkCount);
        service.RaiseDriveArrived("drive C");
        Assert.Equal(new object[] { "drive A" }, arrived1);
        Assert.Equal(new object[] { "drive A", "drive C" }, arrived2);

        ((IDisposable)events).Dispose();
        // Disposing the provider is expected to unadvise every remaining sink.
        Assert.Equal(0, service.DriveSinkCount);
    }

    [Fact]
    public void RecordAddedReachesItsHandler()
    {
        var service = new DriveService();
        var events = Subscribe<_IEventLogRecordCollectionEvents_Event>(service);
        object received = null;
        events.RecordAdded += r => received = r;

        service.RaiseRecordAdded("record");

        Assert.Equal("record", received);
        Assert.Equal(1, service.RecordSinkCount);
        // Record handlers go to their own connection point, so the drive sink count stays 0.
        Assert.Equal(0, service.DriveSinkCount);
    }

    [Fact]
    public void RemovingAHandlerNeverAddedChangesNothing()
    {
        var service = new DriveService();
        var events = Subscribe<_ITrustedDriveManagerEvents_Event>(service);
        int calls = 0;
        // Each lambda is a new delegate, so none of these removals matches the one handler that is
        // added. After one raise, calls is therefore 1 and one sink remains.
        events.DriveArrived -= d => calls++;

        events.DriveArrived += d => calls++;
        events.DriveArrived -= d => calls--;
        events.DriveRemoved -= d => { };
        service.RaiseDriveArrived("drive");

        Assert.Equal(1, calls);
        Assert.Equal(1, service.DriveSinkCount);
    }
}
