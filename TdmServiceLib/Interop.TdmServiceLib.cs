/*
 * Connects .NET delegates to COM connection-point events, one provider class per event source: a
 * record-added source, and a drive source with arrived and removed events. Each provider keeps the
 * container object passed to its constructor and looks up the connection point only when the first
 * handler is added. Each add creates a sink helper, advises it to get a cookie, and keeps the
 * helper in a list. Each remove unadvises the first helper whose delegate matches, and when the
 * last helper goes it releases the connection point and clears the list so a later add starts
 * over. All add and remove calls lock on the provider instance.
 */
namespace TdmServiceLib {
    
    
    internal sealed partial class _IEventLogRecordCollectionEvents_EventProvider : _IEventLogRecordCollectionEvents_Event, System.IDisposable {
        
        /// <summary>
        /// Set only by the constructor and read only by Init to find the connection point.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        
        /// <summary>
        /// One sink helper per added delegate, kept so remove can find its cookie; null until the
        /// first add and again after the last removal.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        
        /// <summary>
        /// Null means not connected, which is how add decides to call Init.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        
        /// <summary>
        /// Init replaces the sink list with a new empty one, so it runs only while the connection
        /// point is null.
        /// </summary>
        private void Init() {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint pCP = null;
            // These fixed bytes form the interface id of the event source that FindConnectionPoint
            // looks up.
            System.Guid tmp = new System.Guid(new byte[] {
                    243,
                    47,
                    125,
                    179,
                    253,
                    140,
                    170,
                    74,
                    128,
                    118,
                    77,
                    196,
                    35,
                    64,
                    228,
                    117});
            m_ConnectionPointContainer.FindConnectionPoint(ref tmp, out pCP);
            m_ConnectionPoint = ((System.Runtime.InteropServices.ComTypes.IConnectionPoint)(pCP));
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        
        /// <summary>
        /// Adding the same delegate twice makes two helpers with separate cookies, and each remove
        /// call drops only one of them.
        /// </summary>
        public void add_RecordAdded(_IEventLogRecordCollectionEvents_RecordAddedEventHandler value) {
            lock(this) {
                if ((m_ConnectionPoint == null)) {
                    Init();
                }
                _IEventLogRecordCollectionEvents_SinkHelper sinkHelper = new _IEventLogRecordCollectionEvents_SinkHelper();
                int cookie = 0;
                // Advise registers the helper with the COM source, and the cookie it returns is
                // what Unadvise needs later.
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_RecordAddedDelegate = value;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
        }
        
        /// <summary>
        /// Only the first matching helper is removed. The loop breaks right after RemoveAt, so the
        /// shifted indexes are never read.
        /// </summary>
        public void remove_RecordAdded(_IEventLogRecordCollectionEvents_RecordAddedEventHandler value) {
            lock(this) {
                if ((m_aEventSinkHelpers == null)) {
                    return;
                }
                int count = m_aEventSinkHelpers.Count;
                for (int i = 0; (i < count); i = (i + 1)) {
                    _IEventLogRecordCollectionEvents_SinkHelper sinkHelper = ((_IEventLogRecordCollectionEvents_SinkHelper)(m_aEventSinkHelpers[i]));
                    if (((sinkHelper.m_RecordAddedDelegate != null) 
                                && sinkHelper.m_RecordAddedDelegate.Equals(value))) {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                        // count was taken before RemoveAt, so 1 means the list is now empty. With
                        // helpers [A, B], removing B sees count 2 and keeps the connection.
                        if ((count == 1)) {
                            // Releasing the connection point and nulling both fields resets the
                            // provider, so the next add calls Init again.
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// The container is cast here, so an object that lacks IConnectionPointContainer fails at
        /// construction rather than at the first add.
        /// </summary>
        public _IEventLogRecordCollectionEvents_EventProvider(object container) {
            m_ConnectionPointContainer = ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(container));
        }
        
        /// <summary>
        /// Runs the class's Finalize directly, then stops the garbage collector from calling it
        /// again.
        /// </summary>
        public void Dispose() {
            Finalize();
            System.GC.SuppressFinalize(this);
        }
    }
    
    internal sealed partial class _ITrustedDriveManagerEvents_EventProvider : _ITrustedDriveManagerEvents_Event, System.IDisposable {
        
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        
        private System.Collections.ArrayList m_aEventSinkHelpers;
        
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        
        /// <summary>
        /// Same lazy setup as the record provider, but for the drive event source, whose connection
        /// point is shared by both drive events.
        /// </summary>
        private void Init() {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint pCP = null;
            System.Guid tmp = new System.Guid(new byte[] {
                    40,
                    189,
                    137,
                    214,
                    3,
                    249,
                    92,
                    73,
                    182,
                    60,
                    116,
                    228,
                    248,
                    208,
                    151,
                    99});
            m_ConnectionPointContainer.FindConnectionPoint(ref tmp, out pCP);
            m_ConnectionPoint = ((System.Runtime.InteropServices.ComTypes.IConnectionPoint)(pCP));
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        
        /// <summary>
        /// The helper carries only the arrived delegate, and its removed-delegate field stays null.
        /// </summary>
        public void add_DriveArrived(_ITrustedDriveManagerEvents_DriveArrivedEventHandler value) {
            lock(this) {
                if ((m_ConnectionPoint == null)) {
                    Init();
                }
                _ITrustedDriveManagerEvents_SinkHelper sinkHelper = new _ITrustedDriveManagerEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_DriveArrivedDelegate = value;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
        }
        
        /// <summary>
        /// Helpers added for the removed event have a null arrived delegate, so the null check
        /// skips them before Equals is called.
        /// </summary>
        public void remove_DriveArrived(_ITrustedDriveManagerEvents_DriveArrivedEventHandler value) {
            lock(this) {
                if ((m_aEventSinkHelpers == null)) {
                    return;
                }
                int count = m_aEventSinkHelpers.Count;
                for (int i = 0; (i < count); i = (i + 1)) {
                    _ITrustedDriveManagerEvents_SinkHelper sinkHelper = ((_ITrustedDriveManagerEvents_SinkHelper)(m_aEventSinkHelpers[i]));
                    if (((sinkHelper.m_DriveArrivedDelegate != null) 
                                && sinkHelper.m_DriveArrivedDelegate.Equals(value))) {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                        // The check counts helpers of both drive events, so the shared connection
                        // point is released only when neither event has a handler left.
                        if ((count == 1)) {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Uses the same connection point and list as the arrived event, creating a separate helper
        /// and cookie for this delegate.
        /// </summary>
        public void add_DriveRemoved(_ITrustedDriveManagerEvents_DriveRemovedEventHandler value) {
            lock(this) {
                if ((m_ConnectionPoint == null)) {
                    Init();
                }
                _ITrustedDriveManagerEvents_SinkHelper sinkHelper = new _ITrustedDriveManagerEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_DriveRemovedDelegate = value;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
        }
        
        /// <summary>
        /// Matches only on the removed-event delegate, so an arrived handler equal to value is
        /// never unadvised here.
        /// </summary>
        public void remove_DriveRemoved(_ITrustedDriveManagerEvents_DriveRemovedEventHandler value) {
            lock(this) {
                if ((m_aEventSinkHelpers == null)) {
                    return;
                }
                int count = m_aEventSinkHelpers.Count;
                for (int i = 0; (i < count); i = (i + 1)) {
                    _ITrustedDriveManagerEvents_SinkHelper sinkHelper = ((_ITrustedDriveManagerEvents_SinkHelper)(m_aEventSinkHelpers[i]));
                    if (((sinkHelper.m_DriveRemovedDelegate != null) 
                                && sinkHelper.m_DriveRemovedDelegate.Equals(value))) {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                        // Removing the last helper releases the connection point that both drive
                        // events share.
                        if ((count == 1)) {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Like the record provider, this stores the container and connects nothing until the first
        /// add.
        /// </summary>
        public _ITrustedDriveManagerEvents_EventProvider(object container) {
            m_ConnectionPointContainer = ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(container));
        }
        
        /// <summary>
        /// Calls the class's Finalize directly, then suppresses the garbage collector's own
        /// finalizer call.
        /// </summary>
        public void Dispose() {
            Finalize();
            System.GC.SuppressFinalize(this);
        }
    }
}
