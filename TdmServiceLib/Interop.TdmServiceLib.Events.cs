using System;
using System.Runtime.InteropServices;

namespace TdmServiceLib
{
    /// <summary>
    /// Managed event view of _IEventLogRecordCollectionEvents. Subscribing on the service's COM
    /// object makes the runtime create the provider named here over that object.
    /// </summary>
    [ComEventInterface(typeof(_IEventLogRecordCollectionEvents), typeof(_IEventLogRecordCollectionEvents_EventProvider))]
    [TypeLibType(16)]
    [ComVisible(false)]
    public interface _IEventLogRecordCollectionEvents_Event
    {
        event _IEventLogRecordCollectionEvents_RecordAddedEventHandler RecordAdded;
    }

    /// <summary>
    /// Managed event view of _ITrustedDriveManagerEvents, tied to its provider in the same way.
    /// </summary>
    [ComEventInterface(typeof(_ITrustedDriveManagerEvents), typeof(_ITrustedDriveManagerEvents_EventProvider))]
    [TypeLibType(16)]
    [ComVisible(false)]
    public interface _ITrustedDriveManagerEvents_Event
    {
        event _ITrustedDriveManagerEvents_DriveArrivedEventHandler DriveArrived;
        event _ITrustedDriveManagerEvents_DriveRemovedEventHandler DriveRemoved;
    }

    /// <summary>
    /// The sink one RecordAdded handler is advised with; it hands each event to that handler.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _IEventLogRecordCollectionEvents_SinkHelper : _IEventLogRecordCollectionEvents
    {
        public int m_dwCookie;
        public _IEventLogRecordCollectionEvents_RecordAddedEventHandler m_RecordAddedDelegate;

        public void RecordAdded(object eventRecord)
        {
            if (m_RecordAddedDelegate != null)
            {
                m_RecordAddedDelegate(eventRecord);
            }
        }
    }

    /// <summary>
    /// The sink one DriveArrived or DriveRemoved handler is advised with; only the delegate that
    /// is set receives its event.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _ITrustedDriveManagerEvents_SinkHelper : _ITrustedDriveManagerEvents
    {
        public int m_dwCookie;
        public _ITrustedDriveManagerEvents_DriveArrivedEventHandler m_DriveArrivedDelegate;
        public _ITrustedDriveManagerEvents_DriveRemovedEventHandler m_DriveRemovedDelegate;

        public void DriveArrived(object drive)
        {
            if (m_DriveArrivedDelegate != null)
            {
                m_DriveArrivedDelegate(drive);
            }
        }

        public void DriveRemoved(object drive)
        {
            if (m_DriveRemovedDelegate != null)
            {
                m_DriveRemovedDelegate(drive);
            }
        }
    }

    internal sealed partial class _IEventLogRecordCollectionEvents_EventProvider
    {
        event _IEventLogRecordCollectionEvents_RecordAddedEventHandler _IEventLogRecordCollectionEvents_Event.RecordAdded
        {
            add { add_RecordAdded(value); }
            remove { remove_RecordAdded(value); }
        }

        /// <summary>
        /// Unadvises every sink still held and releases the connection point; never throws.
        /// </summary>
        public void Finalize()
        {
            lock (this)
            {
                try
                {
                    if (m_ConnectionPoint == null)
                    {
                        return;
                    }
                    foreach (_IEventLogRecordCollectionEvents_SinkHelper sinkHelper in m_aEventSinkHelpers)
                    {
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    }
                    System.Runtime.InteropServices.ComTypes.IConnectionPoint connectionPoint = m_ConnectionPoint;
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                    Marshal.ReleaseComObject(connectionPoint);
                }
                catch (Exception)
                {
                }
            }
        }
    }

    internal sealed partial class _ITrustedDriveManagerEvents_EventProvider
    {
        event _ITrustedDriveManagerEvents_DriveArrivedEventHandler _ITrustedDriveManagerEvents_Event.DriveArrived
        {
            add { add_DriveArrived(value); }
            remove { remove_DriveArrived(value); }
        }

        event _ITrustedDriveManagerEvents_DriveRemovedEventHandler _ITrustedDriveManagerEvents_Event.DriveRemoved
        {
            add { add_DriveRemoved(value); }
            remove { remove_DriveRemoved(value); }
        }

        /// <summary>
        /// Unadvises every sink still held and releases the connection point; never throws.
        /// </summary>
        public void Finalize()
        {
            lock (this)
            {
                try
                {
                    if (m_ConnectionPoint == null)
                    {
                        return;
                    }
                    foreach (_ITrustedDriveManagerEvents_SinkHelper sinkHelper in m_aEventSinkHelpers)
                    {
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    }
                    System.Runtime.InteropServices.ComTypes.IConnectionPoint connectionPoint = m_ConnectionPoint;
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                    Marshal.ReleaseComObject(connectionPoint);
                }
                catch (Exception)
                {
                }
            }
        }
    }

    /// <summary>
    /// Base of ITrustedDriveCollection; the service implements it.
    /// </summary>
    public interface ICollection
    {
        int Count { get; }

        object this[object index] { get; }

        System.Collections.IEnumerator GetEnumerator();
    }

    // Named in ITrustedDrive's signatures and implemented by the drive service; nothing here calls
    // a member of theirs.
    public interface IPropertyCollection { }

    public interface IDriveUserInfo { }

    public interface IDriveUserCollection { }

    public interface IDriveUserCredential { }

    public interface IAuthenticationFactorCollection { }

    public interface IEnrollmentResultCollection { }

    public interface IEnrollmentFactorCollection { }
}
