// Stand-in for the drive-management COM service behind Interop.TdmServiceLib: the one part the
// event providers call, its connection points, with methods that raise the service's events.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using TdmServiceLib;

namespace TdmServiceStub
{
    public class DriveService : IConnectionPointContainer
    {
        private const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);

        private readonly EventConnectionPoint driveEvents;
        private readonly EventConnectionPoint recordEvents;

        public DriveService()
        {
            driveEvents = new EventConnectionPoint(this, typeof(_ITrustedDriveManagerEvents).GUID);
            recordEvents = new EventConnectionPoint(this, typeof(_IEventLogRecordCollectionEvents).GUID);
        }

        /// <summary>How many sinks are advised for drive events and for record events.</summary>
        public int DriveSinkCount { get { return driveEvents.Sinks.Count; } }

        public int RecordSinkCount { get { return recordEvents.Sinks.Count; } }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (riid == driveEvents.Iid)
            {
                ppCP = driveEvents;
            }
            else if (riid == recordEvents.Iid)
            {
                ppCP = recordEvents;
            }
            else
            {
                throw new COMException("No connection point for " + riid, CONNECT_E_NOCONNECTION);
            }
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
        {
            // COM's contract has EnumConnectionPoints return an enumerator, but this stub throws
            // NotImplementedException. Callers can reach the two connection points only through
            // FindConnectionPoint.
            throw new NotImplementedException();
        }

        public void RaiseDriveArrived(object drive)
        {
            foreach (object sink in new List<object>(driveEvents.Sinks.Values))
            {
                ((_ITrustedDriveManagerEvents)sink).DriveArrived(drive);
            }
        }

        public void RaiseDriveRemoved(object drive)
        {
            foreach (object sink in new List<object>(driveEvents.Sinks.Values))
            {
                ((_ITrustedDriveManagerEvents)sink).DriveRemoved(drive);
            }
        }

        public void RaiseRecordAdded(object record)
        {
            foreach (object sink in new List<object>(recordEvents.Sinks.Values))
            {
                ((_IEventLogRecordCollectionEvents)sink).RecordAdded(record);
            }
        }

        /// <summary>
        /// Keeps the sinks advised for one event interface, each under the cookie it was given.
        /// </summary>
        private class EventConnectionPoint : IConnectionPoint
        {
            private readonly IConnectionPointContainer container;
            private int nextCookie = 1;

            public EventConnectionPoint(IConnectionPointContainer container, Guid iid)
            {
                this.container = container;
                Iid = iid;
            }

            public Guid Iid { get; private set; }

            public readonly Dictionary<int, object> Sinks = new Dictionary<int, object>();

            public void Advise(object pUnkSink, out int pdwCookie)
            {
                // COM's Advise queries the sink for the event interface and refuses a sink that
                // lacks it. This stub stores any object, so a wrong sink fails only later, at the
                // cast in a Raise method.
                pdwCookie = nextCookie++;
                Sinks.Add(pdwCookie, pUnkSink);
            }

            public void Unadvise(int dwCookie)
            {
                if (!Sinks.Remove(dwCookie))
                {
                    throw new COMException("No sink under cookie " + dwCookie, CONNECT_E_NOCONNECTION);
                }
            }

            public void GetConnectionInterface(out Guid pIID)
            {
                pIID = Iid;
            }

            public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
            {
                ppCPC = container;
            }

            public void EnumConnections(out IEnumConnections ppEnum)
            {
                throw new NotImplementedException();
            }
        }
    }
}
