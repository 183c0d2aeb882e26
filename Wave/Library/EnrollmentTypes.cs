/*
 * Declares the enums and the callback delegate passed between the wizard and the native engine.
 * Their numbers matter where they cross that boundary or are compared with other code sets.
 */
using System;
using System.Runtime.InteropServices;

namespace Wave.Library
{
    // Values the native enrollment engine and the wizard pass between them.

    public enum EHandlerType
    {
        ET_Invalid,
        ET_Password,
        ET_Bio,
        ET_SmartCard,
        ET_ContactlessCard,
        ET_Tpm
    }

    public enum EState
    {
        ES_DeviceDetected,
        ES_InitForVerification,
        ES_CaptureForVerification,
        ES_VerificationScan,
        ES_Suspend,
        ES_Failure,
        ES_Down,
        ES_SCardServiceNotRunning,
        ES_SCFailure,
        ES_NoSCardReaders,
        ES_NoSCardsInserted,
        ES_SCardInserted,
        ES_SCardReady,
        ES_SCardNoValidCertificatesFound,
        ES_TooManySCards,
        ES_NoContactlessCardReaders,
        ES_NoContactlessCardsInserted,
        ES_ContactlessCardReady,
        ES_ContactlessCardDataReadyNoPINNeeded,
        ES_ContactlessCardDataReadyButPINIsNeeded,
        ES_TooManyContactlessCards
    }

    public enum EReason
    {
        ER_Success
    }

    /// <summary>
    /// The credentials a sign-in policy asks for, and whether it wants all of them or one.
    /// </summary>
    [Flags]
    public enum EUsage : long
    {
        EU_Password = 0x1,
        EU_Fingerprint = 0x2,
        EU_FingerprintPin = 0x4,
        EU_SmartCard = 0x8,
        EU_SmartCardPin = 0x10,
        EU_SmartCardCombinePin = 0x20,
        EU_RFID = 0x40,
        EU_RFIDPin = 0x80,
        EU_HIDiClass = 0x100,
        EU_HIDiClassPin = 0x200,
        /// <summary>
        /// EU_AND and EU_OR combine with the credential bits. For example, 0x1 | 0x2 | 0x400 =
        /// 0x403 asks for a password and a fingerprint together.
        /// </summary>
        EU_AND = 0x400,
        EU_OR = 0x800
    }

    /// <summary>
    /// StdCall lets the native engine call a delegate marshalled as a function pointer. The
    /// delegate must stay referenced while native code holds that pointer, or the garbage collector
    /// may collect it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EnrollmentCallBack(EHandlerType eHandlerType, EState eStateCode, EReason eReason);

    /// <summary>
    /// Results of the engine's verification.
    /// </summary>
    public enum VerifyError
    {
        /// <summary>
        /// Counting on from 0, the later members are 1 to 4.
        /// EnrollmentUtils.ConvertVerifyErrorToString matches them on those values cast to uint.
        /// </summary>
        VerifyError_Okay = 0,
        VerifyError_WrongWindowsPassword,
        VerifyError_PasswordExpired,
        VerifyError_EmptyPassword,
        VerifyError_SmartCardVerificationFailed
    }

    /// <summary>
    /// Results of the preboot password verification.
    /// </summary>
    public enum NpStatus
    {
        MAI_T_OK = 0,
        /// <summary>
        /// These values, 0x2001 and 0x2002, differ from WIZARD_ERROR_CODE's 0x1001 and 0x1002, so
        /// both sets can share one switch without clashing.
        /// </summary>
        ENROLLER_RC_ADMIN_PASSWORD_VERIFICATION_FAIL = 0x2001,
        ENROLLER_RC_SYS_PASSWORD_VERIFICATION_FAIL = 0x2002
    }

    public enum EEnrollmentMode
    {
        E_UNDEFINED_MODE,
        E_OS_MODE,
        E_PBA_MODE
    }

    public static class PBMEnrollSupport
    {
        public enum PBMSensorID
        {
            INVALIDSensor
        }
    }

    public enum SmartcardType
    {
    }

    public enum PBACredType
    {
        INVALID
    }
}
