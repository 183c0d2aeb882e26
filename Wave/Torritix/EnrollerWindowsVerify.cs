/*
 * A wizard page that verifies the current Windows user's credentials before enrollment continues.
 * Load sets up the button state and then raises a private initialization event, which starts an
 * input timeout, arms a retry counter and binds the page to the shared AuthCollect singleton.
 * OnNextButtonClick stops the timeout and starts the verify task. The task's return code comes
 * back through ProcessTaskReturnCode, which sets the success flag or raises ThrowError. Unload
 * detaches the page, drops all subscribers and stops the timer, so each Load must be paired with
 * an Unload.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using Wave.Library.AuthCollect;
using Wave.Library;
using Torritix.Library;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Windows.Resources;
using Wave.UI;

namespace Torritix
{
	/// <summary>
	/// Interaction logic for EnrollerWindowsVerify.xaml
	/// </summary>
	public partial class EnrollerWindowsVerify : UserControl, IWaveEnrollmentWizardDialog, IWaveDataInputTimeoutWizardDialog, INotifyPropertyChanged
	{
		public event EventHandler<ErrorEventArgs> ThrowError;
		public event EventHandler<StepEventArgs> GoToStep;

		private event EventHandler InitializeEvent;
		private DataInputTimeout WinVerifyDataInputTimeout;
		/// <summary>
		/// Created once per instance and kept across loads; InitMaxRetry runs on each load, and a
		/// successful verification resets it.
		/// </summary>
		private AuthenticationRetry WinPwdAuthRetry = new AuthenticationRetry();
		/// <summary>
		/// Becomes true only after a zero return code reaches HandleVerifyResult, and is set back
		/// to false on each load.
		/// </summary>
		private bool IsVerificationSuccessful = false;
		private bool bIsFPEnrollment = false;
		/// <summary>
		/// When true, SetSubtitle is ignored, so a subtitle given to the constructor always wins
		/// over later changes.
		/// </summary>
		private bool bIsSubTitlePassedIn = false;
		private bool bIsPreviousButtonVisible = false;
		private bool bIsCancelButtonVisible = false;
		private bool bIsCallingFromMigrationWizard = false;

		private DoubleAnimation fadeIn = new DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(350)));

		/// <summary>
		/// Constructor to be used by derived classes.
		/// </summary>
		/// <param name="bIsFPEnrollment">Set to true if FP enrollment</param>
		/// <param name="subTitle">Optional, to set and override the subtitle</param>
		/// <param name="bIsPreviousButtonVisible">Determine the visibility of the Previous button</param>
		public EnrollerWindowsVerify(bool bIsFPEnrollment = false, string subTitle = "", bool bIsPreviousButtonVisible = true, 
										bool bIsCancelButtonVisible = false, bool bIsCallingFromMigrationWizard = false)
		{
			InitializeComponent();
			this.bIsFPEnrollment = bIsFPEnrollment;
			this.bIsCancelButtonVisible = bIsCancelButtonVisible;
			this.bIsPreviousButtonVisible = bIsPreviousButtonVisible;
			// An empty subtitle means no override, and the XAML text stays as it is.
			if (subTitle.Length > 0)
			{
				this.subtitle.Text = subTitle;
				this.bIsSubTitlePassedIn = true;
			}
			this.bIsCallingFromMigrationWizard = bIsCallingFromMigrationWizard;
			// The handler runs on each Load rather than in the constructor, so a page shown again
			// gets a fresh timeout and retry setup.
			InitializeEvent += EnrollerWindowsVerify_Loaded;
		}



		void EnrollerWindowsVerify_Loaded(object sender, EventArgs e)
		{
			WLogger.AMLogEnter("EnrollerWindowsVerify_Loaded()");
			CFramework.Instance.sUserName = Environment.UserName;
			CFramework.Instance.sDomainName = Environment.UserDomainName;
			// A new timeout object is created on each load, so ResetDataInputTimer and Unload only
			// work after Load has run.
			WinVerifyDataInputTimeout = new DataInputTimeout(this);
			WinVerifyDataInputTimeout.Start();
			WinPwdAuthRetry.InitMaxRetry();
			AuthCollect.Instance.InitializePage(this);

			// Unload sets this back to false, so it holds only while this page is active.
			CFramework.Instance.bDetachClientOnPrev = true;

			this.IsVerificationSuccessful = false;
			this.PreviousIsEnabled = true;
			this.CancelIsEnabled = true;
			// Focus is requested after a 100 ms delay, not at once.
			AnimationHelper.Delay(TimeSpan.FromMilliseconds(100), () =>
			{
				AuthCollect.Instance.SetFocus();
			});
			WLogger.AMLogExit("EnrollerWindowsVerify_Loaded()");
		}
		//	Column manipulation to allow derived classes to customize the UI

		/// <summary>
		/// Set the Column margins for alignment. An arg as -1 does not change it
		/// </summary>
		private void SetColumnMargin(StackPanel sp, int marginLeft, int marginTop)
		{
			// Right and bottom are always kept. For example, a margin of (10,20,5,5) with
			// arguments (-1,30) becomes (10,30,5,5).
			Thickness margins = sp.Margin;
			sp.Margin = new Thickness(marginLeft == -1 ? margins.Left : marginLeft,
										marginTop == -1 ? margins.Top : marginTop, margins.Right, margins.Bottom);
		}

		/// <summary>
		/// Allows derived classes to access and change the UI columns.
		/// </summary>
		/// <param name="uc">The UserControl or control to access</param>
		/// <param name="colNum">Column number</param>
		/// <param name="marginLeft">Set to -1 to not change it</param>
		/// <param name="marginTop">Set to -1 to not change it</param>
		public void AddToColumn(UserControl uc, int colNum, int marginLeft, int marginTop)
		{
			// A column number outside 0 to 2 matches no case, so the control is silently not added
			// and no margin changes.
			switch (colNum)
			{
				case 0:
					this.Column0.Children.Add(uc);
					SetColumnMargin(this.Column0, marginLeft, marginTop);
					break;
				case 1:
					this.Column1.Children.Add(uc);
					SetColumnMargin(this.Column1, marginLeft, marginTop);
					break;
				case 2:
					this.Column2.Children.Add(uc);
					SetColumnMargin(this.Column2, marginLeft, marginTop);
					break;
			}
		}

		/// <summary>
		/// Allow derived classes to change the subtitle
		/// </summary>
		public void SetSubtitle(string subtitle)
		{
			if (!bIsSubTitlePassedIn)
			{
				this.subtitle.Text = subtitle;
			}
		}

		/// <summary>
		/// Allows the derived class to clear all columns
		/// </summary>
		public void ClearColumns()
		{
			this.Column0.Children.Clear();
			this.Column1.Children.Clear();
			this.Column2.Children.Clear();
		}

		//	End column manipulation
		public void ResetDataInputTimer()
		{
			// Restart acts on the timeout object created during Load.
			WinVerifyDataInputTimeout.Restart();
		}

		public void SimulateNextButtonClick()
		{
			WLogger.AMLogEnter("SimulateNextButtonClick()");
			if (GoToStep != null)
			{
				// Delta 1 asks the host to move one step forward, as Next would.
				GoToStep(this, new StepEventArgs { Delta = 1 });
			}
			WLogger.AMLogExit("SimulateNextButtonClick()");
		}
		
		public void ProcessTaskReturnCode(Boolean bIsTaskCompleted, int dReturnCode)
		{
			WLogger.AMLogEnter("ProcessTaskReturnCode()");
			// The int is cast to uint unchecked, so a negative code such as -1 becomes 4294967295
			// and counts as a failure. bIsTaskCompleted is not read.
			this.HandleVerifyResult((uint)dReturnCode);

			WLogger.AMLogExit("ProcessTaskReturnCode()");
		}

		public void OnDataInputTimeout()
		{
			if (ThrowError != null)
			{
				// FINISH ends the wizard instead of letting the user retry.
				ThrowError(this, new ErrorEventArgs
				{
					Message = WaveLocalizationHelper.GetLocalizedStringResource("fingerprint_enroller_data_input_timeout"),
					NextOperation = ErrorEventArgs.OPERATION.FINISH
				});
			}
		}

		/// <summary>
		/// Handles showing the correct error message based on the return states of the above tasks.
		/// </summary>
		/// <param name="uRet"></param>
		private void HandleVerifyResult(uint uRet)
		{
			WLogger.AMLogEnter("HandleVerifyResult()");
			bool successfulVerification = uRet == 0;
			if (!successfulVerification)
			{
				WLogger.AMLogError("Failed to verify windows password with error: {0}", uRet.ToString());
				// The stored password is cleared on each failure, so a wrong value is not kept for
				// later steps.
				CFramework.Instance.sWindowsPassword = "";
				// The counter goes up even when no ThrowError handler is attached, so failures
				// still count toward the limit.
				WinPwdAuthRetry.IncreaseCounter();
				if (ThrowError != null)
				{
					// Once the limit is reached, the error ends the wizard. Below the limit, the
					// error has no NextOperation and only shows the converted message.
					if (WinPwdAuthRetry.ReachMaxRetry())
					{
						WLogger.AMLogError("Reach Maximun Retry.");
						ThrowError(this, new ErrorEventArgs
						{
							Message = EnrollmentReferenceTable.Instance.GetCombString("fingerprint_enroller_too_many_auth_attempts"),
							NextOperation = ErrorEventArgs.OPERATION.FINISH
						});
					}
					else
					{
						WLogger.AMLogError("Credential Verification error.");
						ThrowError(this, new ErrorEventArgs
						{
							Message = EnrollmentUtils.ConvertVerifyErrorToString(uRet)
						});
					}
				}
			}
			else
			{
				IsVerificationSuccessful = true;
				WinPwdAuthRetry.Reset();
			}
			WLogger.AMLogExit("HandleVerifyResult()");
		}

		private void VerifyIdentify()
		{
			WLogger.AMLogInfo("Is FP enrollment? {0}", bIsFPEnrollment.ToString());
			// The flags are passed to AuthCollect, which runs the task and reports back through
			// ProcessTaskReturnCode.
			AuthCollect.Instance.StartVerifyTask(bIsFPEnrollment, bIsCallingFromMigrationWizard);
		}

		private void NotifyPropertyChange(string property)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(property));
			}
		}

		/// <summary>
		/// The setters below raise this with their own property name on every assignment, even when
		/// the value does not change.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		private Visibility cancelVisibility;

		public Visibility CancelVisibility
		{
			get
			{
				return cancelVisibility;
			}
			set
			{
				cancelVisibility = value;
				NotifyPropertyChange("CancelVisibility");
			}
		}
		private Visibility finishVisibility;

		public Visibility FinishVisibility
		{
			get
			{
				return finishVisibility;
			}
			set
			{
				finishVisibility = value;
				NotifyPropertyChange("FinishVisibility");
			}
		}

		private Visibility previousVisibility;

		public Visibility PreviousVisibility
		{
			get
			{
				return previousVisibility;
			}
			set
			{
				previousVisibility = value;
				NotifyPropertyChange("PreviousVisibility");
			}
		}
		private Visibility nextVisibility;

		public Visibility NextVisibility
		{
			get
			{
				return nextVisibility;
			}
			set
			{
				nextVisibility = value;
				NotifyPropertyChange("NextVisibility");
			}
		}
		private Boolean cancelIsEnabled;

		public bool CancelIsEnabled
		{
			get
			{
				return cancelIsEnabled;
			}
			set
			{
				cancelIsEnabled = value;
				NotifyPropertyChange("CancelIsEnabled");
			}
		}
		private Boolean finishIsEnabled;

		public bool FinishIsEnabled
		{
			get
			{
				return finishIsEnabled;
			}
			set
			{
				finishIsEnabled = value;
				NotifyPropertyChange("FinishIsEnabled");
			}
		}
		private Boolean previousIsEnabled;

		public bool PreviousIsEnabled
		{
			get
			{
				return previousIsEnabled;
			}
			set
			{
				previousIsEnabled = value;
				NotifyPropertyChange("PreviousIsEnabled");
			}
		}
		private Boolean nextIsEnabled;

		public bool NextIsEnabled
		{
			get
			{
				return nextIsEnabled;
			}
			set
			{
				nextIsEnabled = value;
				NotifyPropertyChange("NextIsEnabled");
			}
		}
		private string nextContent;

		public virtual string NextContent
		{
			get
			{
				return nextContent;
			}
			set
			{
				nextContent = value;
				NotifyPropertyChange("NextContent");
			}
		}
		private string cancelContent;

		public virtual string CancelContent
		{
			get
			{
				return cancelContent;
			}
			set
			{
				cancelContent = value;
				NotifyPropertyChange("CancelContent");
			}
		}

		public void Load()
		{
			WLogger.AMLogEnter("Load()");
			this.Visibility = Visibility.Visible;

			// Cancel and Previous are shown or hidden from the constructor flags. Finish is always
			// hidden on this page.
			this.CancelVisibility = bIsCancelButtonVisible ? Visibility.Visible : Visibility.Collapsed;//we want  to keep cancel button for migration page
			this.FinishVisibility = Visibility.Collapsed;
			this.PreviousVisibility = bIsPreviousButtonVisible ? Visibility.Visible : Visibility.Collapsed;
			this.NextVisibility = Visibility.Visible;

			this.CancelContent = WaveLocalizationHelper.GetLocalizedStringResource("wizard_cancel_button");
			this.NextContent = WaveLocalizationHelper.GetLocalizedStringResource("wizard_next_button");

			// All three buttons start disabled. The initialization handler then enables Previous
			// and Cancel, while Next stays disabled in this code.
			this.PreviousIsEnabled = false;
			this.CancelIsEnabled = false;
			this.NextIsEnabled = false;

			//Run any initialization logic
			InitializeEvent(this, EventArgs.Empty);

			WLogger.AMLogExit("Load()");
		}

		public void Unload()
		{
			WLogger.AMLogEnter("Unload()");
			// This releases the page from the AuthCollect singleton that InitializePage bound it
			// to during Load.
			AuthCollect.Instance.UninitializePage();

			if (this.ThrowError != null)
			{
				// Setting the events to null removes every subscriber, so the host must subscribe
				// again before the page is loaded again.
				this.ThrowError = null;
			}
			if (this.GoToStep != null)
			{
				this.GoToStep = null;
			}

			WinVerifyDataInputTimeout.Stop();

			CFramework.Instance.bDetachClientOnPrev = false;

			this.Visibility = Visibility.Collapsed;

			WLogger.AMLogExit("Unload()");
		}

		public bool ShouldShow()
		{
			// The page is never skipped by the wizard.
			return true;
		}

		public bool OnNextButtonClick()
		{
			WLogger.AMLogEnter("OnNextButtonClick()");

			// The timeout stops before verification starts, so it cannot fire while the task runs.
			WinVerifyDataInputTimeout.Stop();

			WLogger.AMLogInfo("Start task - VerifyIdentify...");
			VerifyIdentify();

			WLogger.AMLogExit("OnNextButtonClick()");
			// This returns the flag as it stands at this moment. It is true only if a zero code
			// has already come through ProcessTaskReturnCode since the last Load.
			return this.IsVerificationSuccessful;
		}

	}

}
