/*
 * Builds the identity-verification page from the current user's credential policy and then runs
 * the verification. InitializePage reads the policy bitmask and places up to two credential
 * controls, in column 0 and column 2, with an AND/OR separator in column 1. It wires the controls'
 * events to enable Next and registers OnState as the device-state callback. Device events flow
 * through OnState to both controls and can press Next automatically when a single fingerprint or
 * contactless card is enough. StartVerifyTask collects the entered values and verifies them on a
 * worker thread behind a wait popup, and UninitializePage unregisters the callback and detaches
 * the controls.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Torritix;
using Wave.UI;

namespace Wave.Library.AuthCollect
{
    public class AuthCollect
    {
        /// <summary>
        /// Single shared instance created once; every page shares its fields, so per-page state
        /// carries over between uses unless InitializePage resets it.
        /// </summary>
        public static AuthCollect Instance
        {
            get { return _instance; }
        }
        private static readonly AuthCollect _instance = new AuthCollect();

        //policy
        private EUsage ePolicyUsage;

        //user interface element
        private IAuthCollectUIElement iacUIElement1 = null;
        /// <summary>
        /// iacUIElement1 holds the column 0 control and this field holds the column 2 control;
        /// either stays null when the policy has no credential for that column.
        /// </summary>
        private IAuthCollectUIElement iacUIElement2 = null;
        private EnrollerWindowsVerify verifydlg = null;
		/// <summary>
		/// Created once with the instance; StartVerifyTask opens it over the dialog, and the worker
		/// thread closes it with the verification result.
		/// </summary>
		private WaitModalPopupManager WinVerifyWaitPopupManager = new WaitModalPopupManager(WaveLocalizationHelper.GetLocalizedStringResource("fingerprint_enroller_verify_identity_wait"));

        //credential value and type
        private EHandlerType credentialType1 = EHandlerType.ET_Invalid;
        /// <summary>
        /// Slot types stay ET_Invalid and values stay null until CollectUserInput fills them from a
        /// control that returns input.
        /// </summary>
        private EHandlerType credentialType2 = EHandlerType.ET_Invalid;

        /// <summary>
        /// When true, a successful fingerprint scan or a ready contactless card alone makes OnState
        /// press Next; the AND branch of InitializePage clears both.
        /// </summary>
        private bool IsBioCredentialSufficientToAuthenticate = false;
        private bool IsContactlessCardCredentialSufficientToAuthenticate = false;

        //Callback function
        private EnrollmentCallBack VerifyOnStateCallback = null;

        /// <summary>
        /// Once true, OnState drops every device event; it is set by an automatic Next in OnState
        /// or by StartVerifyTask, and cleared by InitializePage.
        /// </summary>
        private bool bScanCompleted = false;
        private bool bIsFPEnrollment = false;

        private bool bIsANDPolicy = false;
        /// <summary>
        /// Set by each control's EnableNextButton event; under an AND policy Next needs both,
        /// otherwise either one.
        /// </summary>
        private bool RequiredInfoForPolicy1IsEntered = false;
        private bool RequiredInfoForPolicy2IsEntered = false;
        private string credentialVal1 = null;
        private string credentialVal2 = null;

        /// <summary>
        /// A successful verification stores the returned credentials handle in Common only when
        /// this is true.
        /// </summary>
        private bool bIsCallingFromMigrationWizard = false;

        /// <summary>
        /// The numeric result is cast to EUsage even when the call reports failure; the error is
        /// only logged.
        /// </summary>
        private void RetrivePolicy()
        {
            long PolicyUsage = 0;
            uint ret = XUEWCode.RetrieveCurrentUserPolicy(ref PolicyUsage);
            if (ret != 0)
            {
                WLogger.AMLogInfo("RetrieveCurrentUserPolicy failed");
            }
            ePolicyUsage = (EUsage)PolicyUsage;
        } // RetrivePolicy

        /// <summary>
        /// Focuses the first text-entry control found: password controls before smart card
        /// controls, and column 0 before column 2. A fingerprint-only page gets no focus call.
        /// </summary>
        public void SetFocus()
        {
            if (iacUIElement1 is PWD)            
                ((PWD)iacUIElement1).SetFocus();         
            else if (iacUIElement2 is PWD)            
                ((PWD)iacUIElement2).SetFocus();
            else if (iacUIElement1 is Smartcard)            
                ((Smartcard)iacUIElement1).SetFocus();            
            else if (iacUIElement2 is Smartcard)            
                ((Smartcard)iacUIElement2).SetFocus();   
        }
        /// <summary>
        /// An OR policy that includes fingerprint, or fingerprint-with-PIN while no fingerprint is
        /// enrolled, is shown as a single choice with no separator and no fingerprint control. Any
        /// other OR policy shows the "or" separator, and a policy with neither OR nor AND is
        /// single-credential. Example: Password | SmartCardPin | EU_AND puts a PWD in column 0 and
        /// another in column 2, shows "and", and enables Next only after both report input.
        /// </summary>
        public void InitializePage(EnrollerWindowsVerify verifydlg)
        {
            this.verifydlg = verifydlg;
            RetrivePolicy();//Retrieve policy
            bIsANDPolicy = false;
            // Placement values passed only with password controls; the single-credential cases
            // below switch them to column 0, row 1.
            int Row = 49, Column = 20;
            bool bPassOrFingprintORSmartcard = false;
            if (0 != (ePolicyUsage & EUsage.EU_OR))
            {
                //"Credential Subtitle1" or "Credential Subtitle2"
                if (0 != ((ePolicyUsage & EUsage.EU_Fingerprint)) ||
                    (0 != ((ePolicyUsage & EUsage.EU_FingerprintPin)) && !Common.Instance.IsAnyFingerPrintsEnrolled(true)))
                {
                    // Fingerprint controls are skipped below when this is set, so a fingerprint
                    // bit falls through to the card checks.
                    bPassOrFingprintORSmartcard = true;
                    Column = 0;
                    Row = 1;
                    verifydlg.SetSubtitle(WaveLocalizationHelper.GetLocalizedStringResource("smartcard_enroller_verify_subtitle_only"));
                }
                else
                {
                    //"Credential Subtitle2" and "or" word
                    verifydlg.SetSubtitle(WaveLocalizationHelper.GetLocalizedStringResource("smartcard_enroller_verify_subtitle_or"));
                    verifydlg.AddToColumn(new And_Or(WaveLocalizationHelper.GetLocalizedStringResource("smartcard_enroller_or")), 1, 0, 0);
                }
            }
            else if (0 == (ePolicyUsage & EUsage.EU_AND))
            {
                //"Credential Subtitle1"
                Column = 0;
                Row = 1;
                verifydlg.SetSubtitle(WaveLocalizationHelper.GetLocalizedStringResource("smartcard_enroller_verify_subtitle_only"));
            }
            //column index 0
            if (0 != (ePolicyUsage & EUsage.EU_Password))
            {
                // Only password controls receive Column and Row; fingerprint and card controls are
                // always placed at 0, 0.
                verifydlg.AddToColumn((PWD)(this.iacUIElement1 = new PWD()), 0, Column, Row);
            }
            else if (!bPassOrFingprintORSmartcard && 0 != (ePolicyUsage & EUsage.EU_Fingerprint))
            {
                // A fingerprint in column 0 is enough by itself unless the AND branch below clears
                // this flag.
                IsBioCredentialSufficientToAuthenticate = true;
                verifydlg.AddToColumn((BIO)(this.iacUIElement1 = new BIO()), 0, 0, 0);
            }
            else if (0 != (ePolicyUsage & EUsage.EU_SmartCard) ||
                                    0 != (ePolicyUsage & EUsage.EU_RFID) ||
                                    0 != (ePolicyUsage & EUsage.EU_HIDiClass))
            {
                IsContactlessCardCredentialSufficientToAuthenticate = true;

                verifydlg.AddToColumn((Smartcard)(this.iacUIElement1 = new Smartcard()), 0, 0, 0);
            }
            //column index 2
            if (0 != (ePolicyUsage & EUsage.EU_SmartCardPin))
            {
                verifydlg.AddToColumn((PWD)(this.iacUIElement2 = new PWD()), 2, Column, Row);
            }
            else if (!bPassOrFingprintORSmartcard && 0 != (ePolicyUsage & EUsage.EU_FingerprintPin))
            {
                IsBioCredentialSufficientToAuthenticate = true;
                verifydlg.AddToColumn((BIO)(this.iacUIElement2 = new BIO()), 2, 0, 0);
            }
            else if (0 != (ePolicyUsage & EUsage.EU_RFIDPin) ||
                                    0 != (ePolicyUsage & EUsage.EU_HIDiClassPin) ||
                                    0 != (ePolicyUsage & EUsage.EU_SmartCardCombinePin))
            {
                IsContactlessCardCredentialSufficientToAuthenticate = true;

                verifydlg.AddToColumn((Smartcard)(this.iacUIElement2 = new Smartcard()), 2, 0, 0);
            }
            //column index 1
            if (0 != (ePolicyUsage & EUsage.EU_AND))
            {
                // Runs after both columns are filled, so it overrides the sufficiency flags set
                // there and replaces any subtitle set above; under AND no single scan or card read
                // presses Next.
                bIsANDPolicy = true;
                IsBioCredentialSufficientToAuthenticate = false;
                IsContactlessCardCredentialSufficientToAuthenticate = false;
                verifydlg.SetSubtitle(WaveLocalizationHelper.GetLocalizedStringResource("smartcard_enroller_verify_subtitle_and"));
                verifydlg.AddToColumn(new And_Or(WaveLocalizationHelper.GetLocalizedStringResource("smartcard_enroller_and")), 1, 0, 0);
            }

            // Neither slot has reported input yet for this page.
            RequiredInfoForPolicy1IsEntered = false;
            RequiredInfoForPolicy2IsEntered = false;
            SetEvent(iacUIElement1, 1);
            SetEvent(iacUIElement2, 2);
            // Set callbacks --Start--

            this.bScanCompleted = false;

            // Kept in a field so the delegate stays referenced for as long as it is registered
            // with set_cb.
            VerifyOnStateCallback = new EnrollmentCallBack(OnState);
            WLogger.AMLogInfo("Set callback function.");
            XUEWCode.set_cb(VerifyOnStateCallback);

            // Verification is initialised for the framework's current user and domain; a failure
            // is only logged and the page stays up.
            uint ret = XUEWCode.InitVerify(CFramework.Instance.sUserName, CFramework.Instance.sDomainName);
            if (ret != 0)
            {
                WLogger.AMLogError("Init Verify failed");
            }

        } // InitializePage

        /// <summary>
        /// PolicyIndex is captured by the handlers, so index 1 updates the column 0 flag and any
        /// other value updates the column 2 flag. These handlers are removed only by ResetEvent in
        /// UninitializePage.
        /// </summary>
        private void SetEvent(IAuthCollectUIElement iacUIElement, int PolicyIndex)
        {
            if (iacUIElement != null)
            {
                iacUIElement.EnableNextButton += (sender, e) =>
                {
                    if (verifydlg != null)
                    {
                        if (PolicyIndex == 1)
                        {
                            RequiredInfoForPolicy1IsEntered = e.Enable;
                        }
                        else
                        {
                            RequiredInfoForPolicy2IsEntered = e.Enable;
                        }

                        if (bIsANDPolicy)
                        {
                            verifydlg.NextIsEnabled = RequiredInfoForPolicy1IsEntered && RequiredInfoForPolicy2IsEntered;
                        }
                        else
                        {
                            verifydlg.NextIsEnabled = RequiredInfoForPolicy1IsEntered || RequiredInfoForPolicy2IsEntered;
                        }
                    }
                };

                iacUIElement.ResetTimeoutTimer += (e, x) =>
                {
                    if (verifydlg != null)
                    {
                        verifydlg.ResetDataInputTimer();
                    }
                };
            }
        }
        /// <summary>
        /// Unregisters the device callback first, so later state events are not forwarded to the
        /// controls being removed. ResetEvent drops the handlers that point back at the dialog, and
        /// nulling the slots makes SetFocus and OnState skip them.
        /// </summary>
        public void UninitializePage()
        {
            VerifyOnStateCallback = null;
            WLogger.AMLogInfo("Set callback to null");
            XUEWCode.set_cb(null);
            // Set callbacks --End--

            verifydlg.ClearColumns();
            if (iacUIElement1 != null) iacUIElement1.ResetEvent();
            if (iacUIElement2 != null) iacUIElement2.ResetEvent();
            iacUIElement1 = iacUIElement2 = null;
        } // UninitializePage

        private void OnStateInUIElement(IAuthCollectUIElement iacUIElement, EHandlerType eHandlerType, EState eStateCode, EReason eReason)
        {
            if (iacUIElement != null)
            {
                iacUIElement.OnState(eHandlerType, eStateCode, eReason);
            }
        }
        /// <summary>
        /// Runs on a worker thread with the slot values already fixed by CollectUserInputs. The
        /// wait popup is stopped with the return code whether or not verification succeeded, and a
        /// zero result from a migration-wizard call also stores the returned handle.
        /// </summary>
        private void DoWindowsVerificationThread()
        {
            ulong handle = 0;
            uint ret = XUEWCode.VerifyAndGetCredentials(ref handle, credentialVal1, (int)credentialType1, credentialVal2, (int)credentialType2, true, bIsFPEnrollment);
            if (ret == 0 && bIsCallingFromMigrationWizard)
            {
                WLogger.AMLogInfo("Set Credentials Handle");
                Common.Instance.SetCredentialsHandle(handle);
            }
            WLogger.AMLogInfo("Verify identify returns {0}", ret.ToString());

            WinVerifyWaitPopupManager.StopWaitPopup(true, (int)ret);
        }
        public void StartVerifyTask(bool bIsFPEnrollment, bool bIsCallingFromMigrationWizard)
        {
            // Set first so OnState ignores device events from here on, including while
            // verification runs.
            this.bScanCompleted = true;
            this.bIsFPEnrollment = bIsFPEnrollment;
            this.bIsCallingFromMigrationWizard = bIsCallingFromMigrationWizard;

            // Inputs are read on the calling thread before the worker starts, so the worker only
            // reads fields that are already filled.
            CollectUserInputs();

            WLogger.AMLogInfo("Send credential successfully. Start Windows Verification thread.");
            Thread t = new Thread(new ThreadStart(DoWindowsVerificationThread));
            t.Start();

            // The popup covers the dialog's layout grid while the worker runs.
            WinVerifyWaitPopupManager.StartWaitPopup(verifydlg, verifydlg.LayoutGrid.Children);
        }
        /// <summary>
        /// A control that returns false, as BIO always does, leaves its slot at the null and
        /// ET_Invalid values set by CollectUserInputs.
        /// </summary>
        private void CollectUserInput(IAuthCollectUIElement iacUIElement, int idxOfUIElement)
        {
            EHandlerType eType = EHandlerType.ET_Invalid;
            string input = null;
            if (iacUIElement != null && iacUIElement.CollectInput(ref eType, ref input))
            {
                if (idxOfUIElement == 1)
                {
                    credentialVal1 = input;
                    credentialType1 = eType;
                }
                else
                {
                    credentialVal2 = input;
                    credentialType2 = eType;
                }
            }
        }
        private void CollectUserInputs()
        {
            // A slot with no input this time is sent empty, not with the previous attempt's value.
            credentialVal1 = credentialVal2 = null;
            credentialType1 = credentialType2 = EHandlerType.ET_Invalid;
            CollectUserInput(iacUIElement1, 1);
            CollectUserInput(iacUIElement2, 2);
        }

        /// <summary>
        /// Forwards every state event to both controls, then presses Next itself when a lone
        /// sufficient credential succeeds: ET_Bio with ES_VerificationScan and ER_Success, or
        /// ET_ContactlessCard with ES_ContactlessCardDataReadyNoPINNeeded and ER_Success.
        /// </summary>
        private void OnState(EHandlerType eHandlerType, EState eStateCode, EReason eReason)
        {
            if (bScanCompleted)
            {
                return;
            }
            WLogger.AMLogInfo("Type: {0}, state: {1}, reason: {2} ", eHandlerType.ToString(), eStateCode.ToString(), eReason.ToString());
            OnStateInUIElement(iacUIElement1, eHandlerType, eStateCode, eReason);
            OnStateInUIElement(iacUIElement2, eHandlerType, eStateCode, eReason);

            if ((EHandlerType.ET_Bio == eHandlerType && IsBioCredentialSufficientToAuthenticate &&
                    EState.ES_VerificationScan == eStateCode && EReason.ER_Success == eReason) ||
                ((EHandlerType.ET_ContactlessCard == eHandlerType) && IsContactlessCardCredentialSufficientToAuthenticate &&
                    EState.ES_ContactlessCardDataReadyNoPINNeeded == eStateCode && EReason.ER_Success == eReason))
            {
                // Set before the simulated click so events arriving during the click are dropped
                // and Next is pressed at most once per page.
                bScanCompleted = true;
                verifydlg.SimulateNextButtonClick();
                // The stored Windows password is cleared on an automatic Next.
                CFramework.Instance.sWindowsPassword = "";
            }
        }//OnState
    }//AuthCollect
}
