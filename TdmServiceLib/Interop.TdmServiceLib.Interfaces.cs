/*
 * Declares managed views of COM interfaces, enums and event-sink types for managing drives, their
 * users, credentials and recovery, so .NET code can call a COM server through runtime-callable
 * wrappers. No method or accessor has a body; each is marked InternalCall, so the runtime forwards
 * the call to the COM object and marshals strings as BSTRs and interfaces as the attributes say.
 * Except where PreserveSig is set, a failing HRESULT comes back as an exception. ITrustedDrive is
 * the central type: its operations take IDriveUserCredential objects and return properties, user
 * collections or late-bound IDispatch results, while ITrustedDriveCollection hands out
 * ITrustedDrive instances.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TdmServiceLib
{
    /// <summary>
    /// TypeLibType 4160 combines the dual and dispatchable flags, and no InterfaceType is given, so
    /// the interface defaults to dual. Calls are then bound by vtable slot in declaration order,
    /// which means reordering, inserting or removing members here shifts every later slot and makes
    /// calls land on the wrong native method.
    /// </summary>
    [ComImport]
    [TypeLibType(4160)]
    [Guid("70424D7C-1BA7-4C84-B572-37FC37811D02")]
    public interface ISuperRecoveryOutput
    {
        /// <summary>
        /// The byte array has no MarshalAs, so COM interop's default applies and it arrives as a
        /// SAFEARRAY copied into a new managed array on each read.
        /// </summary>
        [DispId(1)]
        byte[] RecoveryBlob
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            get;
        }

        [DispId(2)]
        string InitialChallenge
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }

    /// <summary>
    /// Members redeclared here shadow base members of the same name, so that this interface's own
    /// vtable layout and DispIds are the ones used when calling through it.
    /// </summary>
    [ComImport]
    [TypeLibType(4160)]
    [Guid("397D395E-3FB2-4957-A889-082F0B78B54B")]
    public interface ITrustedDriveCollection : ICollection
    {
        [DispId(1280)]
        int Count
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1280)]
            get;
        }

        /// <summary>
        /// DispId 0 is the COM default member, so script clients can index the object directly. The
        /// index is marshalled as a VARIANT, so the caller's boxed value becomes whichever variant
        /// type matches it; which kinds the server accepts is up to the server, and a rejected
        /// index surfaces as an exception.
        /// </summary>
        [DispId(0)]
        new ITrustedDrive this[[In] [MarshalAs(UnmanagedType.Struct)] object index]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// DispId -4 is the standard new-enumerator id. The custom marshaler wraps the returned
        /// IEnumVARIANT as a managed IEnumerator, which is what lets foreach walk the drives.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new System.Collections.IEnumerator GetEnumerator();
    }

    /// <summary>
    /// InterfaceType 2 makes this a dispatch-only interface, so the source object invokes it by
    /// DispId rather than by vtable slot; the DispId values, not member order, must match what the
    /// server fires.
    /// </summary>
    [ComImport]
    [Guid("B37D2FF3-8CFD-4AAA-8076-4DC42340E475")]
    [TypeLibType(4096)]
    [InterfaceType(2)]
    public interface _IEventLogRecordCollectionEvents
    {
        /// <summary>
        /// PreserveSig keeps the raw HRESULT, so a failing sink call is not converted into a
        /// managed exception here.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(1)]
        void RecordAdded([In] [MarshalAs(UnmanagedType.IDispatch)] object eventRecord);
    }

    /// <summary>
    /// ComVisible false keeps this delegate out of COM exports. Its single IDispatch parameter
    /// mirrors RecordAdded exactly, so a handler of this type receives the same object the source
    /// passed to the sink.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IEventLogRecordCollectionEvents_RecordAddedEventHandler([In] [MarshalAs(UnmanagedType.IDispatch)] object eventRecord);

    /// <summary>
    /// Both values are single bits in separate positions, so they stay distinct if ever combined as
    /// flags.
    /// </summary>
    public enum PinType
    {
        PinTypePassword = 65536,
        PinTypeToken = 131072
    }

    /// <summary>
    /// RecoveryTypeToken has the same numeric value as PinTypeToken, while RecoveryTypeNone is
    /// zero, the enum default.
    /// </summary>
    public enum RecoveryType
    {
        RecoveryTypeNone = 0,
        RecoveryTypeToken = 131072
    }

    /// <summary>
    /// A dispatch-only sink like the record-collection events; the two notifications are told apart
    /// only by DispIds 1 and 2.
    /// </summary>
    [ComImport]
    [Guid("D689BD28-F903-495C-B63C-74E4F8D09763")]
    [TypeLibType(4096)]
    [InterfaceType(2)]
    public interface _ITrustedDriveManagerEvents
    {
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(1)]
        void DriveArrived([MarshalAs(UnmanagedType.IDispatch)] object drive);

        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(2)]
        void DriveRemoved([In] [MarshalAs(UnmanagedType.IDispatch)] object drive);
    }

    /// <summary>
    /// The arrival and removal delegates each mirror one sink method's signature, so a handler gets
    /// the drive as a late-bound IDispatch object and must cast it before use.
    /// </summary>
    [ComVisible(false)]
    public delegate void _ITrustedDriveManagerEvents_DriveArrivedEventHandler([MarshalAs(UnmanagedType.IDispatch)] object drive);

    [ComVisible(false)]
    public delegate void _ITrustedDriveManagerEvents_DriveRemovedEventHandler([In] [MarshalAs(UnmanagedType.IDispatch)] object drive);

    [ComImport]
    [TypeLibType(4160)]
    [Guid("6A51B459-99E0-4029-A42A-3B24FAF2443C")]
    public interface ISuperRecoveryMethod
    {
        /// <summary>
        /// The admin credential goes across as a COM interface pointer and the key as a SAFEARRAY
        /// of bytes; the resulting blob comes back as a new managed byte array.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        byte[] GetRecoveryBlob([In] [MarshalAs(UnmanagedType.Interface)] IDriveUserCredential Admin, [In] byte[] rsaKey);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string RequestChallenge([In] [MarshalAs(UnmanagedType.Interface)] IDriveUserCredential User);

        /// <summary>
        /// The response string goes with a flag for whether to unlock; with no return value, a
        /// rejected response can only be reported as a failing HRESULT, which appears as an
        /// exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        void ValidateResponse([In] [MarshalAs(UnmanagedType.BStr)] string response, [In] bool unlock);
    }

    /// <summary>
    /// Operations that change the drive take an Admin credential first; those acting for one user
    /// take a User credential. Each credential crosses as an interface pointer, so any object
    /// passed must implement IDriveUserCredential as a COM-visible interface.
    /// </summary>
    [ComImport]
    [Guid("6E52B50A-9E84-4274-9B2B-8DD53702CA69")]
    [TypeLibType(4160)]
    public interface ITrustedDrive
    {
        [DispId(1)]
        IPropertyCollection Properties
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(2)]
        bool IsInitialized
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            get;
        }

        [DispId(3)]
        bool IsSecurityEnabled
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(3)]
            get;
        }

        [DispId(4)]
        bool IsLocked
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(4)]
            get;
        }

        [DispId(5)]
        bool IsS3Supported
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(5)]
            get;
        }

        [DispId(6)]
        bool IsInitializedWithS3Support
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(6)]
            get;
        }

        [DispId(7)]
        bool IsRemotelyManaged
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(7)]
            get;
        }

        [DispId(8)]
        string DeviceId
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(8)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(9)]
        string SerialNumber
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(9)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(10)]
        string ModelNumber
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(10)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// A string array with no MarshalAs arrives through the default SAFEARRAY marshalling, so
        /// every read returns a fresh array.
        /// </summary>
        [DispId(11)]
        string[] DriveLetters
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(11)]
            get;
        }

        [DispId(12)]
        IDriveUserInfo DriveAdmin
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(12)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(13)]
        IDriveUserCollection DriveUsers
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(13)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// The init options go across as a raw IDispatch pointer, so any COM-visible object may be
        /// passed; which members it must expose depends on the server.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(14)]
        void Initialize([In] [MarshalAs(UnmanagedType.Interface)] IDriveUserCredential Admin, [In] [MarshalAs(UnmanagedType.IDispatch)] object initOptions);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(15)]
        void EnableSecurity([In] [MarshalAs(UnmanagedType.Interface)] IDriveUserCredential Admin);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(16)]
        void DisableSecurity([In] [MarshalAs(UnmanagedType.Interface)] IDriveUserCredential Admin);

        /// <summary>
        /// The value is marshalled as a VARIANT, so its managed type picks the variant type that
        /// reaches the server; IsPropertySettable takes a name alone, so a caller can check a name
        /// before trying to set it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(17)]
        void SetProperty([In] [MarshalAs(UnmanagedType.Interface)] IDriveUserCredential Admin, [In] [MarshalAs(UnmanagedType.BStr)] string Name, [In] [MarshalAs(UnmanagedType.Struct)] object Value);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(18)]
        bool IsPropertySettable([In] [MarshalAs(UnmanagedType.BStr)] string Name);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(19)]
        void ChangeAdminAccount([In] [MarshalAs(UnmanagedType.Interface)] IDriveUserCredential Admin, [In] [MarshalAs(UnmanagedType.Interface)] IDriveUserCredential newAdmin);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(20)]
        void SetLastBackupTime([In] [MarshalAs(UnmanagedType.Interface)] IDriveUserCredential Admin);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(21)]
        void Uninitialize([In] [MarshalAs(UnmanagedType.Interface)] IDriveUserCredential Admin);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(22)]
        void CryptoErase([In] [MarshalAs(UnmanagedType.Interface)] IDriveUserCredential Admin);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(23)]
        void UpdatePreboot([In] [MarshalAs(UnmanagedType.Interface)] IDriveUserCredential Admin, [In] [MarshalAs(UnmanagedType.BStr)] string imageFilePath);

        /// <summary>
        /// The result is typed as object over IDispatch, so callers must cast it to a concrete
        /// interface, which triggers QueryInterface, or use late binding.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(25)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object SetupRecovery([In] [MarshalAs(UnmanagedType.Interface)] IDriveUserCredential Admin, [In] [MarshalAs(UnmanagedType.IDispatch)] object recoveryInput);

        [DispId(26)]
        object RecoveryMethod
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(26)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }

        /// <summary>
        /// The bool parameter marshals as a VARIANT_BOOL by COM interop default, and the
        /// certificate as a SAFEARRAY of bytes; the same parameter shape recurs in
        /// ResetCredentials.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(27)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object AddUser([In] [MarshalAs(UnmanagedType.Interface)] IDriveUserCredential Admin, [In] [MarshalAs(UnmanagedType.Interface)] IDriveUserCredential User, [In] bool Fumc, [In] byte[] serverCertificate);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(28)]
        void DeleteUser([In] [MarshalAs(UnmanagedType.Interface)] IDriveUserCredential Admin, [In] [MarshalAs(UnmanagedType.Interface)] IDriveUserCredential User);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(29)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object ResetCredentials([In] [MarshalAs(UnmanagedType.Interface)] IDriveUserCredential Admin, [In] [MarshalAs(UnmanagedType.Interface)] IDriveUserCredential User, [In] bool Fumc, [In] byte[] serverCertificate);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(30)]
        void Validate([In] [MarshalAs(UnmanagedType.Interface)] IDriveUserCredential User);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(31)]
        void UnlockDrive([In] [MarshalAs(UnmanagedType.Interface)] IDriveUserCredential User);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(32)]
        void ChangeCredentials([In] [MarshalAs(UnmanagedType.Interface)] IDriveUserCredential User, [In] [MarshalAs(UnmanagedType.Interface)] IAuthenticationFactorCollection authFactors);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(33)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IEnrollmentResultCollection EnrollCredentials([In] [MarshalAs(UnmanagedType.Interface)] IDriveUserCredential User, [In] [MarshalAs(UnmanagedType.Interface)] IEnrollmentFactorCollection enrollmentFactors);
    }

    /// <summary>
    /// InterfaceType 1 makes this IUnknown-only, so it cannot be reached by late binding and its
    /// DispIds carry no meaning for calls. It is obtained by casting an existing wrapper, which
    /// performs QueryInterface and throws InvalidCastException if the object does not support it.
    /// </summary>
    [ComImport]
    [Guid("470E4B5B-0D14-4FE1-9317-EBD50EBEE808")]
    [InterfaceType(1)]
    [TypeLibType(64)]
    public interface ITrustedDriveUpgrade
    {
        /// <summary>
        /// Member order again fixes the vtable slots, so SetUpgradeCert must stay first and
        /// UpdatePrebootCert second.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        void SetUpgradeCert([In] [MarshalAs(UnmanagedType.Interface)] IDriveUserCredential Admin, [In] byte[] serverCertificate);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        void UpdatePrebootCert([In] [MarshalAs(UnmanagedType.Interface)] IDriveUserCredential Admin, [In] [MarshalAs(UnmanagedType.BStr)] string imageFilePath, [In] byte[] serverCertificate);
    }
}
