/*
 * Runs one jump test against a paired Bluetooth jump mat, turns the mat's on/off contact events
 * into jump records, and saves them as a test for the signed-in athlete. Bluetooth state and input
 * messages arrive through MessagingCenter and are applied on the main thread. Each change runs
 * UpdateInstruction, which moves a four-step state machine (PREPARE, READY, IN_PROGRESS, STOP) and
 * appends stored events to m_inputEvents. The last three stored events are matched against
 * patterns to add JumpData to m_jumps. UpdateTestStateInstruction then refreshes the on-screen
 * instruction, its colour and the mat LED. Done writes the test and its jumps to the database,
 * then opens the progress page or goes back.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Input;
using System.Threading.Tasks;
using Xamarin.Forms;
using Prism;
using Prism.Navigation;
using Prism.Services;
using Prism.Unity;
using JumpMatTablet.DependencyServices;
using JumpMatTablet.Bluetooth.Models;
using JumpMatTablet.Bluetooth.Services;
using JumpMatTablet.Database.Models;
using JumpMatTablet.Database.Services;
using JumpMatTablet.Session.Services;
using JumpMatTablet.Models;
using JumpMatTablet.Utilities;
using JumpMatTablet.Resx;

namespace JumpMatTablet.ViewModels
{
	public class TestPageViewModel : BasePageViewModel
	{
		// Types
		private enum TEST_STATE
		{
			/// <summary>
			/// PREPARE waits for the athlete's start position on or off the mat, READY waits for
			/// the first movement, IN_PROGRESS records jumps, and STOP ignores further input until
			/// Restart.
			/// </summary>
			PREPARE,
			READY,
			IN_PROGRESS,
			STOP 
		}

		private JumpType m_jumpType;

		private string m_instruction;
		private Color m_instructionColour;

		private BLUETOOTH_STATE m_bluetoothState;
		private InputMessage m_inputEvent;
		/// <summary>
		/// Every event accepted by the state machine, oldest first; the jump detection reads only
		/// its last two or three entries, and it is cleared on each reset.
		/// </summary>
		private List<InputMessage> m_inputEvents;

		private List<JumpData> m_jumps;
		private TestPageViewModel.TEST_STATE m_testState;
		/// <summary>
		/// Replaced by the Received time of the event that moves READY to IN_PROGRESS, and used as
		/// the test's key when Done reads the saved test back.
		/// </summary>
		private DateTime m_startTime;
		/// <summary>
		/// For rebound tests, the first detected jump is held here rather than in m_jumps, so it is
		/// neither shown nor saved as a jump; it only marks that the second jump will finish the
		/// test.
		/// </summary>
		private JumpData m_reboundInitialJump;

		private List<string> m_jumpAttributeLeg;
		private string m_selectedJumpAttributeLeg;

		private List<string> m_jumpAttributeMovement;
		private string m_selectedJumpAttributeMovement;

		public TestPageViewModel(INavigationService navigationService, IPageDialogService dialog_service, IDatabaseService database_service, IDeviceInfoService device_info_service, IBluetoothService bluetooth_service, ISessionService session_service) :
			base(navigationService, dialog_service, database_service, device_info_service, bluetooth_service, session_service)
		{
			// Instance variables
			m_jumpType = null;
			m_instruction = string.Empty;
			m_instructionColour = Color.White;
			m_bluetoothState = BLUETOOTH_STATE.UNKNOWN;
			m_inputEvent = null;
			m_inputEvents = new List<InputMessage>();

			m_jumps = new List<JumpData>();
			m_testState = TestPageViewModel.TEST_STATE.PREPARE;
			m_startTime = DateTime.Now;
			m_reboundInitialJump = null;

			// Index 0 of each picker list is the default selection, and Done works out the saved
			// attributes by comparing the selected string with these same resource strings.
			m_jumpAttributeLeg = new List<string> { AppResources.TestPageJumpAttributeLegBothPickerOption, AppResources.TestPageJumpAttributeLegSingleRightPickerOption, AppResources.TestPageJumpAttributeLegSingleLeftPickerOption };
			m_selectedJumpAttributeLeg = m_jumpAttributeLeg[0];

			m_jumpAttributeMovement = new List<string> { AppResources.TestPageJumpAttributeCounterMovementPickerOption, AppResources.TestPageJumpAttributeNonCounterMovementPickerOption };
			m_selectedJumpAttributeMovement = m_jumpAttributeMovement[0];

			// Initialise Commands
			DoneCommand = new Command(async () =>
				{
					// CommandLock stops a second tap from starting Done while the first is still
					// awaiting; changing it also refreshes CanExecute through
					// OnCommandLockChanged.
					if (!CommandLock)
					{
						CommandLock = true;

						await Done();

						CommandLock = false;
					}
				}, CanDone);

			RestartCommand = new Command(() =>
				{
					if (!CommandLock)
					{
						CommandLock = true;

						Restart();

						CommandLock = false;
					}
				}, CanRestart);
		}

		// Properties
		public IEnumerable<FormattedJumpData> CompletedJumps
		{
			get
			{
				// The formatted list is rebuilt on every read from m_jumps, so it changes only
				// when RaisePropertyChanged(CompletedJumps) is raised after m_jumps changes.
				return new List<FormattedJumpData>(Jumps.Select(j => new FormattedJumpData(j, HeightMetric, WeightMetric)).ToList());
			}
		}

		public string Instruction
		{
			get
			{
				return m_instruction;
			}
			set
			{
				// Only a real change raises the notification, which avoids redundant UI updates
				// when the same instruction is set again.
				if (string.Compare(Instruction, value, StringComparison.Ordinal) != 0)
				{
					m_instruction = value;

					RaisePropertyChanged(nameof(Instruction));
				}
			}
		}

		public string InstructionColour
		{
			get
			{
				return StringUtilities.GetHexString(m_instructionColour);
			}
			set
			{
				// Comparison is made on the hex form because the colour is stored as a Color but
				// exposed to the view as a string.
				if (string.Compare(InstructionColour, value, StringComparison.Ordinal) != 0)
				{
					m_instructionColour = Color.FromHex(value);

					RaisePropertyChanged(nameof(InstructionColour));
				}
			}
		}

		public bool IsJumpAttributeLegVisible
		{
			get
			{
				// The leg and movement pickers are shown only for the jump-only type; Done also
				// checks these flags, so their selections are ignored for other types.
				return m_jumpType != null && m_jumpType.EnumValue == JumpTypeList.JUMP_ONLY_ENUM_VALUE;
			}
		}

		public bool IsJumpAttributeMovementVisible
		{
			get
			{
				return m_jumpType != null && m_jumpType.EnumValue == JumpTypeList.JUMP_ONLY_ENUM_VALUE;
			}
		}

		public IEnumerable<string> JumpAttributeLeg
		{
			get
			{
				return m_jumpAttributeLeg;
			}
		}

		public IEnumerable<string> JumpAttributeMovement
		{
			get
			{
				return m_jumpAttributeMovement;
			}
		}

		public JumpType JumpType
		{
			get
			{
				return m_jumpType;
			}
			set
			{
				m_jumpType = value;

				// Setting the jump type also notifies both picker visibility properties, because
				// they are derived from it.
				RaisePropertyChanged(PARAMETER_NAME_JUMP_TYPE);

				RaisePropertyChanged(nameof(IsJumpAttributeLegVisible));
				RaisePropertyChanged(nameof(IsJumpAttributeMovementVisible));
			}
		}

		public string SelectedJumpAttributeLeg
		{
			get
			{
				return m_selectedJumpAttributeLeg;
			}
			set
			{
				// Null or empty values are ignored, so a picker clearing its selection keeps the
				// previous choice.
				if (!string.IsNullOrEmpty(value) && string.Compare(m_selectedJumpAttributeLeg, value, StringComparison.Ordinal) != 0)
				{
					m_selectedJumpAttributeLeg = value;

					RaisePropertyChanged(nameof(SelectedJumpAttributeLeg));
				}
			}
		}

		public string SelectedJumpAttributeMovement
		{
			get
			{
				return m_selectedJumpAttributeMovement;
			}
			set
			{
				if (!string.IsNullOrEmpty(value) && string.Compare(m_selectedJumpAttributeMovement, value, StringComparison.Ordinal) != 0)
				{
					m_selectedJumpAttributeMovement = value;

					RaisePropertyChanged(nameof(SelectedJumpAttributeMovement));
				}
			}
		}

		public string Title
		{
			get
			{
				var title = string.Empty;

				// With no jump type, or a value not in the switch, the title stays an empty
				// string.
				if (HasJumpType)
				{
					switch (JumpType.EnumValue)
					{
						case JumpTypeList.JUMP_ONLY_ENUM_VALUE:
							title = AppResources.JumpOnlyModeTitle;
							break;
						case JumpTypeList.REBOUND_JUMP_ENUM_VALUE:
							title = AppResources.ReboundModeTitle;
							break;
						case JumpTypeList.REPEAT_JUMP_ENUM_VALUE:
							title = AppResources.RepeatModeTitle;
							break;
						case JumpTypeList.DROP_JUMP_ENUM_VALUE:
							title = AppResources.DropModeTitle;
							break;
					}
				}

				return title;
			}
		}

		private BLUETOOTH_STATE BluetoothState
		{
			get
			{
				return m_bluetoothState;
			}
			set
			{
				// A real state change runs UpdateInstruction, so losing the mat resets the test
				// and reconnecting refreshes the instruction.
				if (m_bluetoothState != value)
				{
					m_bluetoothState = value;

					UpdateInstruction();
				}
			}
		}

		private bool HasJumpType
		{
			get
			{
				return JumpType != null;
			}
		}

		private bool IsConnectedToPairedJumpMat
		{
			get
			{
				// Being connected is not enough: the connected device's name must also match
				// PairedDeviceName, ignoring case.
				return (BluetoothState == BLUETOOTH_STATE.JUMPMAT_CONNECTED &&
					string.Compare(m_bluetoothService.DeviceName, PairedDeviceName, StringComparison.OrdinalIgnoreCase) == 0);
			}
		}

		private InputMessage InputEvent
		{
			get
			{
				return m_inputEvent;
			}
			set
			{
				// Assigning a non-null event runs the state machine, but StoreInputEvent assigns
				// null, which skips it and so does not re-enter UpdateInstruction.
				m_inputEvent = value;
				if (HasInputEvent)
				{
					UpdateInstruction();
				}
			}
		}

		private bool HasInputEvent
		{
			get
			{
				return m_inputEvent != null;
			}
		}

		private bool HasJumpMatEvents
		{
			get
			{
				return m_inputEvents.Any();
			}
		}

		private int JumpCount
		{
			get
			{
				return Jumps.Count();
			}
		}

		private int InputEventCount
		{
			get
			{
				return m_inputEvents.Count();
			}
		}

		private IEnumerable<JumpData> Jumps
		{
			get
			{
				return m_jumps;
			}
		}

		private InputMessage LastEvent
		{
			get
			{
				var output = default(InputMessage);

				if (HasJumpMatEvents)
				{
					output = m_inputEvents.Last();
				}

				return output;
			}
		}

		private InputMessage PreviousEvent
		{
			get
			{
				var output = default(InputMessage);

				var counter = InputEventCount;

				// Example: with 4 stored events PreviousEvent is index 2 and TwoPreviousEvent is
				// index 1; with fewer than 2 or 3 events they return null.
				if (counter > 1)
				{
					output = m_inputEvents[counter - 2];
				}

				return output;
			}
		}

		private TEST_STATE TestState
		{
			get
			{
				return m_testState;
			}
			set
			{
				if (m_testState != value)
				{
					// RestartCommand's availability depends on TestState, so the button is
					// refreshed whenever the state really changes.
					m_testState = value;

					((Command)RestartCommand).ChangeCanExecute();
				}
			}
		}

		private InputMessage TwoPreviousEvent
		{
			get
			{
				var output = default(InputMessage);

				var counter = InputEventCount;

				if (counter > 2)
				{
					output = m_inputEvents[counter - 3];
				}

				return output;
			}
		}

		private LED_STATE JumpMatLight
		{
			set
			{
				// Write-only; without a Bluetooth service the LED request is dropped.
				if (HasBluetoothService)
				{
					m_bluetoothService.CurrentLEDState = value;
				}
			}
		}

		private string InstructionForTypeAndState
		{
			get
			{
				var output = string.Empty;

				// Only the paired, connected mat gives state-based text; otherwise the text tells
				// apart no mat connected and a different mat connected.
				if (IsConnectedToPairedJumpMat)
				{
					switch (TestState)
					{
						case TEST_STATE.PREPARE:

							switch (JumpType.EnumValue)
							{
								case JumpTypeList.JUMP_ONLY_ENUM_VALUE:
								case JumpTypeList.REBOUND_JUMP_ENUM_VALUE:
								case JumpTypeList.REPEAT_JUMP_ENUM_VALUE:
									output = AppResources.TestPageStandOnJumpMatLabel;
									break;

								case JumpTypeList.DROP_JUMP_ENUM_VALUE:
									output = AppResources.TestPageStandOffJumpMatLabel;
									break;
							}

							break;
						case TEST_STATE.READY:

							output = AppResources.TestPageJumpWhenReadyLabel;

							break;
						case TEST_STATE.IN_PROGRESS:


							if (JumpType.EnumValue == JumpTypeList.REBOUND_JUMP_ENUM_VALUE)
							{
								if (m_reboundInitialJump == null)
								{
									output = AppResources.TestPageReboundInProgressZeroJumpLabel;
								}
								else
								{
									output = AppResources.TestPageReboundInProgressOneJumpLabel;
								}
							}
							else
							{
								// The running count is formatted into the resource string, for
								// example 3 when three jumps are recorded.
								output = string.Format(AppResources.TestPageJumpingInProgressLabel, JumpCount);
							}

							break;
						case TEST_STATE.STOP:

							output = string.Format(AppResources.TestPageJumpsCompleteLabel, JumpCount);

							break;
					}
				}
				else
				{
					if (BluetoothState != BLUETOOTH_STATE.JUMPMAT_CONNECTED)
					{
						output = AppResources.TestPageNoJumpMatLabel;
					}
					else
					{
						output = AppResources.TestPageWrongJumpMatLabel;
					}
				}

				return output;
			}
		}

		// Commands
		public ICommand RestartCommand
		{
			get;
			protected set;
		}

		public bool CanRestart()
		{
			// Restart is offered only once the test is under way or stopped; in PREPARE and READY
			// there is nothing to discard.
			return !CommandLock && TestState != TEST_STATE.PREPARE && TestState != TEST_STATE.READY;
		}

		public void Restart()
		{
			// ResetJumpData already sets PREPARE; the explicit assignment and UpdateInstruction
			// then refresh the instruction, colour and LED from the current mat state.
			ResetJumpData();
			TestState = TestPageViewModel.TEST_STATE.PREPARE;
			UpdateInstruction();
		}

		public ICommand DoneCommand
		{
			get;
			protected set;
		}

		public bool CanDone()
		{
			var output = false;

			if (HasJumpType)
			{
				switch (JumpType.EnumValue)
				{
					case JumpTypeList.JUMP_ONLY_ENUM_VALUE:
					case JumpTypeList.REPEAT_JUMP_ENUM_VALUE:
					case JumpTypeList.DROP_JUMP_ENUM_VALUE:

						// Jump-only, repeat and drop tests can finish after any number of recorded
						// jumps, while rebound needs its initial jump before Done is offered.
						output = CompletedJumps.Any();

						break;
					case JumpTypeList.REBOUND_JUMP_ENUM_VALUE:

						output = m_reboundInitialJump != null;

						break;
				}
			}

			// Non-short-circuit AND of the lock and the type check; CanDone returns false while
			// any command is running.
			return !CommandLock & output;
		}

		public async Task Done()
		{
			// If there is a signed in user AND a database service AND we have completed at least one jump THEN save the data to the database
			if (IsSignedIn && HasDatabaseService && CompletedJumps.Any())
			{
				// Drop Jump Height - take this from the settings
				var dropJumpHeight = m_jumpType.EnumValue == JumpTypeList.DROP_JUMP_ENUM_VALUE ? Settings.DropJumpHeight : 0;

				// 0 Both / 1 Right etc.
				var sidedness = 0;

				// Sidedness is a bit sum: 0 means both legs, with RIGHT or LEFT added for a single
				// leg and NON_COUNTER_MOVEMENT added on top. The pickers only count for only
				// jumps, so other types always save 0.
				if (IsJumpAttributeLegVisible &&
					string.Compare(m_selectedJumpAttributeLeg, AppResources.TestPageJumpAttributeLegBothPickerOption, StringComparison.Ordinal) != 0)
				{
					// Both is the default and adds nothing, so only the two single-leg choices add
					// a value.
					if (string.Compare(m_selectedJumpAttributeLeg, AppResources.TestPageJumpAttributeLegSingleRightPickerOption, StringComparison.Ordinal) == 0)
					{
						sidedness += JumpTypeList.JUMP_ATTRIBUTE_RIGHT_LEG_ONLY;
					}
					else
					if (string.Compare(m_selectedJumpAttributeLeg, AppResources.TestPageJumpAttributeLegSingleLeftPickerOption, StringComparison.Ordinal) == 0)
					{
						sidedness += JumpTypeList.JUMP_ATTRIBUTE_LEFT_LEG_ONLY;
					}
				}

				// Counter Movement bit attribute
				if (IsJumpAttributeMovementVisible &&
					string.Compare(m_selectedJumpAttributeMovement, AppResources.TestPageJumpAttributeNonCounterMovementPickerOption, StringComparison.Ordinal) == 0)
				{
					// Example: single right leg with non-counter movement saves RIGHT_LEG_ONLY
					// plus NON_COUNTER_MOVEMENT; both legs with counter movement saves 0.
					sidedness += JumpTypeList.JUMP_ATTRIBUTE_NON_COUNTER_MOVEMENT;
				}

				// Create the database entry for this test, with sidedness as an attribute - then for each presence of each bit will be valid
				if (m_databaseService.CreateTest(SignedInUserDatabaseId, dropJumpHeight, m_startTime, m_jumpType.EnumValue, SignedInUserWeight, sidedness))
				{
					// If read it at this datetime then all was well
					var dbTest = m_databaseService.ReadTestForAthleteAtDatetime(SignedInUserDatabaseId, m_startTime);

					// The new test is read back by athlete and m_startTime to obtain its database
					// Id, which each jump row needs.
					if (dbTest.IsValid)
					{
						// Jump numbers start at 1 and follow the order in m_jumps, which is the
						// order in which the jumps were detected.
						var counter = 1;

						// Jumps
						foreach (var jump in m_jumps)
						{
							m_databaseService.CreateJump(dbTest.Id, counter, jump.ContactTime, jump.FlightTime);

							counter++;
						}

						// Read all Tests for this athlete of this type WITH identical attributes
						var userTests = m_databaseService.ReadTestsOfTypeForAthlete(m_jumpType.EnumValue, SignedInUserDatabaseId).Where(t => t.Type == dbTest.Type && t.Attributes == dbTest.Attributes).ToList();
						// The list is narrowed to tests with the same type and attribute value, so
						// the progress page compares only like with like.
						var userTestsCount = userTests.Count;

						// If there are at least 2 (including the one we have just saved)
						if (userTestsCount > 1)
						{
							var parameters = new NavigationParameters();

							// The jump type is passed on so the progress page can show the same
							// test type.
							parameters.Add(PARAMETER_NAME_JUMP_TYPE, m_jumpType);

							// 1st parameter = the last saved test (just done) notionally date1
							parameters.Add("FirstDate", userTests.ElementAt(userTestsCount - 1).Received);

							// 2nd parameter = the second to last saved test notionally date2
							parameters.Add("SecondDate", userTests.ElementAt(userTestsCount - 2).Received);

							parameters.Add("EnableDoneDisableBack", true);

							// We need to pass the attributes of the most recently saved test
							parameters.Add("Attributes", sidedness);

							// The progress page receives the Received times of the last and
							// second-to-last entries of the filtered list.
							await Navigate("ProgressPage", parameters);
						}
						else
						{
							// With only one matching test there is nothing to compare, so the page
							// simply returns.
							await NavigateBack();
						}
					}
					else
					{
						// The insert succeeded but the test could not be read back at the start
						// time, so no jumps are written and the user is told the save failed.
						await DisplayModelDialogOk(AppResources.TestPageErrorDialogTitle, AppResources.TestPageErrorSaveDialogBody);
					}
				}
				else
				{
					await DisplayModelDialogOk(AppResources.TestPageErrorDialogTitle, AppResources.TestPageErrorSaveDialogBody);
				}
			}
			else
			{
				// Nothing is saved without a signed-in user, a database service and at least one
				// completed jump; the page just navigates back.
				await NavigateBack();
			}
		}

		public override void OnNavigatingTo(NavigationParameters parameters)
		{
			// A missing key or a null value keeps the current jump type; a value of another type
			// becomes null through the as cast.
			if (parameters.ContainsKey(PARAMETER_NAME_JUMP_TYPE))
			{
				var boxed = parameters[PARAMETER_NAME_JUMP_TYPE];
				if (boxed != null)
				{
					JumpType = boxed as JumpType;

					// Handle title
					RaisePropertyChanged(nameof(Title));
				}
			}

			// Subscribing before ResetJumpData and UpdateInstruction lets messages that arrive
			// after that point drive the state machine; the reset reads the service's current
			// state and last input directly.
			SubscribeToBluetoothEvents();
			ResetJumpData();
			UpdateInstruction();
		}

		private void ResetJumpData()
		{
			if (HasBluetoothService)
			{
				// Fields are written directly, not through BluetoothState and InputEvent, whose
				// setters would run UpdateInstruction, which can itself call ResetJumpData.
				m_bluetoothState = m_bluetoothService.CurrentState;
				m_inputEvent = m_bluetoothService.LastInputMessage != null ? new InputMessage(m_bluetoothService.LastInputMessage) : null;
			}
			else
			{
				m_bluetoothState = BLUETOOTH_STATE.UNKNOWN;
			}

			// Through the TestState setter, so RestartCommand is refreshed.
			TestState = TestPageViewModel.TEST_STATE.PREPARE;

			m_inputEvents.Clear();
			m_jumps.Clear();
			m_startTime = DateTime.Now;
			m_reboundInitialJump = null;

			// Clearing m_jumps needs an explicit notification for the list and a CanExecute
			// refresh for Done.
			RaisePropertyChanged(nameof(CompletedJumps));

			((Command)DoneCommand).ChangeCanExecute();
		}

		private void SubscribeToBluetoothEvents()
		{
			// Messages are expected from the PrismApplication sender under these string keys, and
			// UnSubscribeToBluetoothEvents must use the same keys.
			MessagingCenter.Subscribe<PrismApplication, BLUETOOTH_STATE>(this, "BluetoothConnectionMessagingCenterEventMessage", OnBluetoothConnectionMessagingCenterMessage);
			MessagingCenter.Subscribe<PrismApplication, InputMessage>(this, "BluetoothInputMessagingCenterEventMessage", OnBluetoothInputMessagingCenterMessage);
		}

		private void UnSubscribeToBluetoothEvents()
		{
			MessagingCenter.Unsubscribe<PrismApplication, BLUETOOTH_STATE>(this, "BluetoothConnectionMessagingCenterEventMessage");
			MessagingCenter.Unsubscribe<PrismApplication, InputMessage>(this, "BluetoothInputMessagingCenterEventMessage");
		}

		public override void OnNavigatedFrom(NavigationParameters parameters)
		{
			// Leaving the page turns the LED off and stops handling mat messages; recorded jumps
			// stay in memory until the next reset.
			if (HasBluetoothService)
			{
				// Turn off LEDs on the Jump Mat
				m_bluetoothService.CurrentLEDState = LED_STATE.OFF;
			}

			UnSubscribeToBluetoothEvents();
		}

		protected override void OnCommandLockChanged()
		{
			// Both commands read CommandLock in their CanExecute, so both are refreshed whenever
			// it changes.
			base.OnCommandLockChanged();

			((Command)DoneCommand).ChangeCanExecute();
			((Command)RestartCommand).ChangeCanExecute();
		}

		private void OnBluetoothConnectionMessagingCenterMessage(object app, BLUETOOTH_STATE state)
		{
			// MessagingCenter may deliver on another thread; the state is applied on the main
			// thread because it updates bound properties.
			Device.BeginInvokeOnMainThread(() =>
				{
					BluetoothState = state;
				});
		}

		private void OnBluetoothInputMessagingCenterMessage(object app, InputMessage event_message)
		{
			Device.BeginInvokeOnMainThread(() =>
				{
					// A copy is stored, so the state machine works on its own instance of the
					// received message.
					InputEvent = event_message != null ? new InputMessage(event_message) : null;
				});
		}

		private string GetHexColourFromStaticResource(string key)
		{
			var output = string.Empty;

			// An empty string is returned when the key maps to null or to a value that is not a
			// Color.
			var value = Xamarin.Forms.Application.Current.Resources[key];
			if (value != null)
			{
				if (value is Color colour)
				{
					output = StringUtilities.GetHexString(colour);
				}
			}

			return output;
		}

		private void UpdateInstruction()
		{
			// Any input while the paired mat is not connected resets the recorded data instead of
			// advancing the test.
			if (IsConnectedToPairedJumpMat)
			{
				switch (TestState)
				{
					// In STOP no events are stored, so extra movement on the mat does not change
					// the result before Restart.
					case TEST_STATE.STOP:
						break;
					case TEST_STATE.PREPARE:

						switch (JumpType.EnumValue)
						{
							case JumpTypeList.JUMP_ONLY_ENUM_VALUE:
							case JumpTypeList.REPEAT_JUMP_ENUM_VALUE:
							case JumpTypeList.REBOUND_JUMP_ENUM_VALUE:
								// Jump-only, repeat and rebound tests start standing on the mat,
								// so an active event (contact) makes the test ready.
								if (HasInputEvent && m_inputEvent.Active)
								{
									// Store this event
									StoreInputEvent();

									TestState = TestPageViewModel.TEST_STATE.READY;
								}
								break;
							case JumpTypeList.DROP_JUMP_ENUM_VALUE:
								// Drop tests start off the mat, so READY is reached when the last
								// event is inactive or there is none.
								if (!HasInputEvent || !m_inputEvent.Active)
								{
									// Store this event
									StoreInputEvent();

									TestState = TestPageViewModel.TEST_STATE.READY;
								}
								break;
						}

						break;
					case TEST_STATE.READY:
						if (HasInputEvent)
						{
							switch (JumpType.EnumValue)
							{
								case JumpTypeList.JUMP_ONLY_ENUM_VALUE:
								case JumpTypeList.REPEAT_JUMP_ENUM_VALUE:
								case JumpTypeList.REBOUND_JUMP_ENUM_VALUE:
									// Leaving the mat is the first movement of a jump from the mat
									// and starts the clock.
									if (!m_inputEvent.Active)
									{
										// Set the start time
										m_startTime = m_inputEvent.Received;

										// Store this event
										StoreInputEvent();

										TestState = TestPageViewModel.TEST_STATE.IN_PROGRESS;
									}
									break;
								case JumpTypeList.DROP_JUMP_ENUM_VALUE:
									// For drop jumps the landing on the mat is the first movement.
									if (m_inputEvent.Active)
									{
										// Set the start time
										m_startTime = m_inputEvent.Received;

										// Store this event
										StoreInputEvent();

										TestState = TestPageViewModel.TEST_STATE.IN_PROGRESS;
									}
									break;
							}
						}
						break;
					case TEST_STATE.IN_PROGRESS:
						if (HasInputEvent)
						{
							// Store this event
							StoreInputEvent();

							// LastEvent is the event just stored, so it is never null here.
							var lastEvent = LastEvent;
							// A jump is counted when the last three events read active, inactive,
							// active: on the mat, in the air, landed.
							if (JumpType.EnumValue == JumpTypeList.JUMP_ONLY_ENUM_VALUE || JumpType.EnumValue == JumpTypeList.REPEAT_JUMP_ENUM_VALUE)
							{
								// Active event AND at least 3 events
								if (lastEvent.Active && InputEventCount >= 3)
								{
									// Get the last 2 events
									var twoPreviousEvent = TwoPreviousEvent;
									var previousEvent = PreviousEvent;

									// Ensure that they are not default - then calculate the contact time
									if (twoPreviousEvent != null && twoPreviousEvent.Active &&
										previousEvent != null && !previousEvent.Active)
									{
										// This is the contact time, from landing (the active event
										// two back) to leaving the mat (the inactive event just
										// before); the flight time is the landing's time difference.
										// Readings over one second become 0, so a long stand on the
										// mat is kept as a jump with no contact time. Example:
										// timestamps 1000 and 1250 give 250 ms; 1000 and 2300 give
										// 1300, stored as 0.
										var contactTime = previousEvent.Timestamp - twoPreviousEvent.Timestamp;
										contactTime = contactTime > TimeUtilities.SecondsToMilliseconds(1) ? 0 : contactTime;

										// Example: after the start sequence active, inactive,
										// active the first jump is added; events four and five
										// (inactive, active) add the second.
										m_jumps.Add(new JumpData(SignedInUserWeight, (int)lastEvent.TimeDifference, (int)contactTime));

										RaisePropertyChanged(nameof(CompletedJumps));

										// DoneCommand is refreshed only on the first jump, when
										// CanDone changes from false to true.
										if (JumpCount == 1)
										{
											// Make the DONE button available
											((Command)DoneCommand).ChangeCanExecute();
										}

										// If this is an only jump and it is the 5th jump OR a repeat jump of the 6th time then this test is DONE
										if ((JumpType.EnumValue == JumpTypeList.JUMP_ONLY_ENUM_VALUE && JumpCount == 5) || (JumpType.EnumValue == JumpTypeList.REPEAT_JUMP_ENUM_VALUE && JumpCount == 6))
										{
											// Jump-only tests stop automatically at 5 jumps and
											// repeat tests at 6.
											TestState = TestPageViewModel.TEST_STATE.STOP;
										}
									}
								}
							}
							else
							if (JumpType.EnumValue == JumpTypeList.DROP_JUMP_ENUM_VALUE)
							{
								// Inactive event AND at least 2 events
								if (!lastEvent.Active && InputEventCount >= 2)
								{
									// Get the previous event
									var previousEvent = PreviousEvent;

									// Ensure that it is not default - then calculate the contact time
									if (previousEvent != null && previousEvent.Active)
									{
										// Work out the Contact time
										var contactTime = lastEvent.Timestamp - previousEvent.Timestamp;

										// For drop jumps, contact is the time from landing
										// (active) to leaving the mat (inactive), with no
										// one-second cap; for example 5000 and 5220 give 220. The
										// jump is added only when Settings exist, using the
										// configured drop height.
										if (HasSettings)
										{
											m_jumps.Add(new JumpData(SignedInUserWeight, Settings.DropJumpHeight, (int)contactTime));
										}

										RaisePropertyChanged(nameof(CompletedJumps));

										if (JumpCount == 1)
										{
											// Make the DONE button available
											((Command)DoneCommand).ChangeCanExecute();
										}

										// If this is an DROP jump and it is the 5th jump then this test is DONE
										if (JumpCount == 5)
										{
											TestState = TestPageViewModel.TEST_STATE.STOP;
										}
									}
								}
							}
							else
							if (JumpType.EnumValue == JumpTypeList.REBOUND_JUMP_ENUM_VALUE)
							{
								// Active event AND at least 3 events
								if (lastEvent.Active && InputEventCount >= 3)
								{
									// Get the last 2 events
									var twoPreviousEvent = TwoPreviousEvent;
									var previousEvent = PreviousEvent;

									// Ensure that they are not default - then calculate the contact time
									if (twoPreviousEvent != null && twoPreviousEvent.Active &&
										previousEvent != null && !previousEvent.Active)
									{
										// Same pattern and one-second cap as jump-only, but the
										// value passed in the jump-only flight-time position is
										// always 0.
										var contactTime = previousEvent.Timestamp - twoPreviousEvent.Timestamp;
										contactTime = contactTime > TimeUtilities.SecondsToMilliseconds(1) ? 0 : contactTime;

										// Rebound Jump can only have 2 jumps - an initial one (no height) AND a completed jump
										if (m_reboundInitialJump == null)
										{
											// The first rebound jump is held here and not added to
											// m_jumps, so JumpCount stays 0 and the test goes on.
											m_reboundInitialJump = new JumpData(SignedInUserWeight, 0, (int)contactTime);
										}
										else
										{
											m_jumps.Add(new JumpData(SignedInUserWeight, 0, (int)contactTime));

											RaisePropertyChanged(nameof(CompletedJumps));
										}

										// If this is a rebound jump then this test is DONE
										if (JumpCount == 1)
										{
											// The second rebound jump makes JumpCount 1, which
											// ends the test and offers Done.
											TestState = TestPageViewModel.TEST_STATE.STOP;

											// Make the DONE button available
											((Command)DoneCommand).ChangeCanExecute();
										}
									}
								}
							}
						}
						break;
				}
			}
			else
			{
				// ResetJumpData already sets PREPARE; the assignment keeps the disconnected state
				// explicit before the instruction refresh.
				ResetJumpData();
				TestState = TestPageViewModel.TEST_STATE.PREPARE;
			}

			// The instruction and LED are refreshed after every pass, whether the state changed or
			// not.
			UpdateTestStateInstruction();
		}

		private void StoreInputEvent()
		{
			// The event is copied into the history and then cleared, so each message is processed
			// at most once.
			m_inputEvents.Add(new InputMessage(InputEvent));

			InputEvent = null;
		}

		private void UpdateTestStateInstruction()
		{
			// Text is set first; the colour and LED follow from the same connection check and
			// TestState.
			Instruction = InstructionForTypeAndState;

			// If the Jump Mat is connected then activate the indicator LED
			if (IsConnectedToPairedJumpMat)
			{
				switch (TestState)
				{
					case TEST_STATE.PREPARE:
						// PREPARE and IN_PROGRESS share orange and amber, READY is green, and STOP
						// is red.
						InstructionColour = GetHexColourFromStaticResource("JumpMatOrange");
						JumpMatLight = LED_STATE.AMBER;
						break;
					case TEST_STATE.READY:
						InstructionColour = GetHexColourFromStaticResource("JumpMatGreen");
						JumpMatLight = LED_STATE.GREEN;
						break;
					case TEST_STATE.IN_PROGRESS:
						InstructionColour = GetHexColourFromStaticResource("JumpMatOrange");
						JumpMatLight = LED_STATE.AMBER;
						break;
					case TEST_STATE.STOP:
						InstructionColour = GetHexColourFromStaticResource("JumpMatRed");
						JumpMatLight = LED_STATE.RED;
						break;
				}
			}
			else
			{
				// Without the paired mat, the light is sent OFF. The service is still
				// called when present, even if the mat is not connected.
				InstructionColour = GetHexColourFromStaticResource("JumpMatRed");
				JumpMatLight = LED_STATE.OFF;
			}
		}
	}
}
