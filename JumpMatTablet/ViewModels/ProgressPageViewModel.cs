/*
 * Drives a page that charts an athlete's jump tests: two tests, chosen by date, are drawn as
 * coloured point-and-line series of one chosen metric against jump number. OnNavigatingTo loads
 * the signed-in athlete's tests newest first and keeps only jump types that have tests. It then
 * applies the navigation parameters in order: jump type, leg and movement attributes, the two
 * dates, a default metric and the Done flag. Each selection setter cascades: a new jump type or
 * attribute rebuilds the date lists through FilterDates and TestsFiltered and clears both dates,
 * and a new jump type also rebuilds the metric list. PlotModel is rebuilt on every read from jumps
 * read through the database service, and the setters raise its change so the chart redraws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

using Prism.Navigation;
using Prism.Services;

using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

using JumpMatTablet.Models;
using JumpMatTablet.Database.Services;
using JumpMatTablet.DependencyServices;
using JumpMatTablet.Bluetooth.Services;
using JumpMatTablet.Session.Services;

namespace JumpMatTablet.ViewModels
{
	/// <summary>
	/// Relies on base members such as m_databaseService, CommandLock, RaisePropertyChanged,
	/// HeightMetric, WeightMetric, the unit strings and NavigateClearStack.
	/// </summary>
	public class ProgressPageViewModel : BasePageViewModel
	{
		// parameters passed in NavigationParams
		public const string PARAMETER_NAME_FIRST_DATE = "FirstDate";
		/// <summary>
		/// OnNavigatingTo matches this date by ticks against the filtered dates. The first and
		/// second date keys are also raised as property-changed names, so they must stay equal to
		/// the FirstDate and SecondDate property names for bindings to refresh.
		/// </summary>
		public const string PARAMETER_NAME_SECOND_DATE = "SecondDate";
		/// <summary>
		/// Boolean key: true turns Done on and, through CanBack, turns back navigation off; an
		/// absent or non-bool value leaves Done off.
		/// </summary>
		public const string PARAMETER_NAME_ENABLE_DONE_DISABLE_BACK = "EnableDoneDisableBack";
		/// <summary>
		/// Nullable int bitmask key whose leg and non-counter-movement bits preset the two
		/// attribute pickers.
		/// </summary>
		public const string PARAMETER_NAME_ATTRIBUTES = "Attributes";

		// member variables
		IEnumerable<FormattedTest> m_tests;
		/// <summary>
		/// Only the jump types that have at least one loaded test; rebuilt in OnNavigatingTo.
		/// </summary>
		List<JumpType> m_jumpTypes;
		/// <summary>
		/// m_dates and m_datesFormatted are parallel lists built together in FilterDates, so the
		/// same index gives a date and its display string; the formatted setters rely on this.
		/// </summary>
		List<DateTime> m_dates;
 		List<string> m_datesFormatted;
		/// <summary>
		/// Metric labels the selected jump type records, rebuilt by BuildMetricList in a fixed
		/// order.
		/// </summary>
		List<string> m_metricList;
		JumpType m_selectedJumpType;
		/// <summary>
		/// Null means no date is selected; the public date getters then fall back to the current
		/// time, so HasFirstDate and HasSecondDate, not the date values, tell whether a choice
		/// exists.
		/// </summary>
		DateTime? m_firstDate;
		DateTime? m_secondDate;
		string m_metric;
		/// <summary>
		/// Set only from navigation parameters; true enables Done and disables back.
		/// </summary>
		bool m_enableDone;
		/// <summary>
		/// Leg options in picker order: both, single right, single left; index 0 is the default.
		/// </summary>
		List<string> m_jumpAttributeLeg;
		string m_selectedJumpAttributeLeg;
		/// <summary>
		/// Movement options: counter movement first (the default), then non-counter movement.
		/// </summary>
		List<string> m_jumpAttributeMovement;
		string m_selectedJumpAttributeMovement;

		//
		// Constructor
		//
		public ProgressPageViewModel(INavigationService navigationService, IPageDialogService dialog_service, IDatabaseService database_service, IDeviceInfoService device_info_service, IBluetoothService bluetooth_service, ISessionService session_service) : base(navigationService, dialog_service, database_service, device_info_service, bluetooth_service, session_service)
		{
			// Empty collections rather than null, so the list getters return empty lists until
			// OnNavigatingTo fills them.
			m_tests = new List<FormattedTest>();
			m_jumpTypes = new List<JumpType>();
			m_dates = new List<DateTime>();
			m_datesFormatted = new List<string>();
			m_metricList = new List<string>();

			m_selectedJumpType = null;
			m_firstDate = null;
			m_secondDate = null;
			m_metric = string.Empty;

			m_enableDone = false;

			m_jumpAttributeLeg = new List<string>()
			{
				Resx.AppResources.TestPageJumpAttributeLegBothPickerOption,
				Resx.AppResources.TestPageJumpAttributeLegSingleRightPickerOption,
				Resx.AppResources.TestPageJumpAttributeLegSingleLeftPickerOption
			};
			m_selectedJumpAttributeLeg = m_jumpAttributeLeg[0];

			m_jumpAttributeMovement = new List<string>()
			{
				Resx.AppResources.TestPageJumpAttributeCounterMovementPickerOption,
				Resx.AppResources.TestPageJumpAttributeNonCounterMovementPickerOption
			};
			m_selectedJumpAttributeMovement = m_jumpAttributeMovement[0];

			// CommandLock stops a second tap from starting Done while one is in progress. CanDone
			// is re-evaluated through ChangeCanExecute when the lock or m_enableDone changes.
			DoneCommand = new Command(async () =>
			{
				if (!CommandLock)
				{
					CommandLock = true;
					await Done();
					CommandLock = false;
				}
			}, CanDone);
		}

		//
		// DatesFiltered List<DateTime> to restict selection for First and Second dates
		//
		public IEnumerable<DateTime> DatesFiltered
		{
			// The date setters check candidate values against this list, so a date outside the
			// current filter can't be selected.
			get { return m_dates; }
		}

		//
		// DatesFilteredFormatted List<string> to restict selection for First and Second dates
		//
		public IEnumerable<string> DatesFilteredFormatted
		{
			get { return m_datesFormatted; }
		}

		//
		// FirstDate DateTime
		//
		public DateTime FirstDate
		{
			// With no date selected this returns the current time, which is why FirstDateFormatted
			// shows now rather than blank.
			get { return m_firstDate ?? DateTime.Now; }
			set
			{
				// A value with zero ticks is ignored once a date is set. A value that matches none
				// of the filtered dates leaves no date selected.
				if (m_firstDate == null || (value.Ticks != 0 && m_firstDate.Value.Ticks != value.Ticks))
				{
					// ensure it is one of the filtered dates (in case user is using text input)
					m_firstDate = DatesFiltered.Cast<DateTime?>().FirstOrDefault(d => d.Value.Ticks == value.Ticks);

					// These fire even when the lookup above cleared the date, so the chart and
					// text also update to the cleared state.
					RaisePropertyChanged(PARAMETER_NAME_FIRST_DATE);
					RaisePropertyChanged("PlotModel");
					RaisePropertyChanged("FirstDateFormatted");
				}
			}
		}

		//
		// FirstDateFormatted string
		//
		public string FirstDateFormatted
		{
			get
			{
				return FirstDate.ToString(Resx.AppResources.GeneralDateTimeFormat);
			}

			set
			{
				// find index of string in list and get corresponding date
				int index = m_datesFormatted.IndexOf(value);
				// IndexOf returns -1 for text not in the list, so typed text that matches no
				// listed date is ignored. With duplicate display strings the first, and therefore
				// newest, date wins.
				if (index >= 0 && index < m_dates.Count())
				{
					// Goes through FirstDate so the ticks check and notifications run.
					FirstDate = m_dates[index];
				}
			}
		}

		//
		// IsDatePickerEnabled bool
		//
		public bool IsDatePickerEnabled
		{
			// The date and metric pickers stay disabled until a jump type is chosen, since both
			// lists are empty before that.
			get { return HasSelectedJumpType; }
		}

		//
		// IsMetricEnabled bool
		//
		public bool IsMetricEnabled
		{
			get { return HasSelectedJumpType; }
		}

		//
		// IsMovementVisible bool
		//
		public bool IsMovementVisible
		{
			// The movement and leg pickers apply only to the jump-only type; for other types
			// TestsFiltered adds no attribute bits, so only tests with Attributes of 0 are listed.
			get { return HasSelectedJumpType && (SelectedJumpType.EnumValue == Models.JumpTypeList.JUMP_ONLY_ENUM_VALUE); }
		}

		//
		// IsTypeVisible bool
		//
		public bool IsTypeVisible
		{
			get { return HasSelectedJumpType && (SelectedJumpType.EnumValue == Models.JumpTypeList.JUMP_ONLY_ENUM_VALUE); }
		}

		//
		// MetricList List<string>
		//
		public IEnumerable<string> MetricList
		{
			get { return m_metricList; }
		}

		//
		// JumpTypeList List<JumpType>
		//
		public IEnumerable<JumpType> JumpTypeList
		{
			get { return m_jumpTypes; }
		}

		//
		// PlotModel
		//
		public PlotModel PlotModel
		{
			get
			{
				// A new PlotModel is built on each read, so every
				// RaisePropertyChanged("PlotModel") reads jumps from the database again through
				// the series helpers.
				var plotModel = new PlotModel();

				// Category axis whose labels "1" to n are filled in below; zoom and pan are off on
				// both axes.
				var xAxis = new CategoryAxis()
				{
					Position = AxisPosition.Bottom,
					IsZoomEnabled = false,
					IsPanEnabled = false,
					Title = Resx.AppResources.ProgressPageJumpXAxisLabel,
				};
				plotModel.Axes.Add(xAxis);

				// Y starts at zero; its maximum is rounded up below once the data is known.
				var yAxis = new LinearAxis()
				{
					Position = AxisPosition.Left,
					IsZoomEnabled = false,
					IsPanEnabled = false,
					Minimum = 0,
					Title = MetricAxisTitle
				};
				plotModel.Axes.Add(yAxis);

				// If any selection is missing, only the two titled axes with no series are
				// returned.
				if (HasSelectedJumpType && HasFirstDate && HasSecondDate && HasSelectedMetric)
				{
					// first test
					var firstTest = m_tests.FirstOrDefault(t => t.Data.Received == FirstDate);

					// The out values stay 0 for a missing test or a skipped second series, so the
					// comparisons below then reduce to the first test.
					double maxTestOneXValue = 0;
					double maxTestOneYValue = 0;
					double maxTestTwoXValue = 0;
					double maxTestTwoYValue = 0;
					// The test is found in all loaded tests by exact Received time. If none
					// matches, FirstOrDefault gives null and the helpers return empty series.
					plotModel.Series.Add(GetScatterSeriesForTest(firstTest, OxyColors.Green, out maxTestOneXValue, out maxTestOneYValue));
					plotModel.Series.Add(GetLineSeriesForTest(firstTest, OxyColors.Green));

					// second test
					if (SecondDate != FirstDate)
					{
						// Skipped when both dates are equal, so the same test isn't drawn twice.
						var secondTest = m_tests.FirstOrDefault(t => t.Data.Received == SecondDate);
						plotModel.Series.Add(GetScatterSeriesForTest(secondTest, OxyColors.Red, out maxTestTwoXValue, out maxTestTwoYValue));
						plotModel.Series.Add(GetLineSeriesForTest(secondTest, OxyColors.Red));
					}

					// x-axis
					double max_x_value = (maxTestOneXValue > maxTestTwoXValue) ? maxTestOneXValue : maxTestTwoXValue;
					// Points sit at TestIndex - 1, while the maximum is the largest TestIndex. For
					// jumps 1 to 5, the points run from x 0 to 4, the maximum is 5 and the labels
					// are "1" to "5".
					xAxis.Maximum = max_x_value;
					for(double i = 1; i <= max_x_value; i++)
					{
						xAxis.ActualLabels.Add(i.ToString());
					}

					// y-axis
					double max_y_value = (maxTestOneYValue > maxTestTwoYValue) ? maxTestOneYValue : maxTestTwoYValue;
					// Rounds the top up to a clean value: 87 becomes 100, 345 becomes 400 (ceiling
					// of 3.45, times 100), and 2350 becomes 3000 (ceiling of 2.35, times 1000).
					// Anything up to 100, including an empty chart, gets 100.
					if (max_y_value <= 100)
					{
						max_y_value = 100;
					}
					else if (max_y_value <= 1000)
					{
						max_y_value = Math.Ceiling(max_y_value / 100.0) * 100.0;
					}
					else
					{
						max_y_value = Math.Ceiling(max_y_value / 1000.0) * 1000.0;
					}
					yAxis.Maximum = max_y_value;
				}

				return plotModel;
			}
		}

		//
		// GetScatterSeriesForTest
		//
		Series GetScatterSeriesForTest(FormattedTest test, OxyColor colour, out double max_x_value, out double max_y_value)
		{
			// Reports the largest TestIndex and metric value seen, so PlotModel can size both
			// axes. Both start at 0, so negative values never raise them.
			var pointSeries = new ScatterSeries();
			max_x_value = 0.0;
			max_y_value = 0.0;

			pointSeries.MarkerFill = colour;
			if (test != null)
			{
				// The test's display date string becomes the series title.
				pointSeries.Title = test.Received;
			}

			if (test != null && HasDatabaseService)
			{
				// Each call reads the test's jumps from the database; GetLineSeriesForTest reads
				// them again for the same test.
				foreach(var jump in m_databaseService.ReadJumpsForTest(test.Data.Id))
				{
					double x = jump.TestIndex - 1;
					// Wraps the jump with the test's recorded weight and the user's height and
					// weight settings before the metric is read.
					var formattedJump = new Models.FormattedJumpData(new Models.JumpData(jump, test.Data.Weight), HeightMetric, WeightMetric);
					double y = GetMetricValueFromJump(SelectedMetric, formattedJump);
					pointSeries.Points.Add(new ScatterPoint(x, y));

					// Uses the raw TestIndex, one more than the plotted x, as the axis maximum.
					if (jump.TestIndex > max_x_value)
					{
						max_x_value = jump.TestIndex;
					}
					if (y > max_y_value)
					{
						max_y_value = y;
					}
				}
			}

			return pointSeries;
		}

		//
		// GetMetricValueFromJump double
		//
		double GetMetricValueFromJump(string metric, Models.FormattedJumpData jump)
		{
			// Maps a metric label to its field by ordinal comparison against the localized labels;
			// a label that matches none, such as an empty string, gives 0. Weight and height come
			// from the FormattedJumpData getters, and the others are read from Data.
			double value = 0.0;
			if (String.Compare(metric, Resx.AppResources.ProgressPageWeightMetricLabel, StringComparison.Ordinal) == 0)
			{
				value = jump.GetWeight;
			}
			else if (String.Compare(metric, Resx.AppResources.ProgressPageFlightTimeMetricLabel, StringComparison.Ordinal) == 0)
			{
				value = jump.Data.FlightTime;
			}
			else if (String.Compare(metric, Resx.AppResources.ProgressPageContactTimeMetricLabel, StringComparison.Ordinal) == 0)
			{
				value = jump.Data.ContactTime;
			}
			else if (String.Compare(metric, Resx.AppResources.ProgressPageHeightMetricLabel, StringComparison.Ordinal) == 0)
			{
				value = jump.GetHeight;
			}
			else if (String.Compare(metric, Resx.AppResources.ProgressPageRSIMetricLabel, StringComparison.Ordinal) == 0)
			{
				value = jump.Data.ReactiveStrengthIndex;
			}
			else if (String.Compare(metric, Resx.AppResources.ProgressPageVelocityMetricLabel, StringComparison.Ordinal) == 0)
			{
				value = jump.Data.TakeOffVelocity;
			}
			else if (String.Compare(metric, Resx.AppResources.ProgressPagePowerMetricLabel, StringComparison.Ordinal) == 0)
			{
				value = jump.Data.Power;
			}
			else if (String.Compare(metric, Resx.AppResources.ProgressPageEnergyMetricLabel, StringComparison.Ordinal) == 0)
			{
				value = jump.Data.Energy;
			}

			return value;
		}

		//
		// GetLineSeriesForTest
		//
		Series GetLineSeriesForTest(FormattedTest test, OxyColor colour)
		{
			// Joins the same values as the scatter series, in the order the database returns the
			// jumps, so each test shows as dots on a line of its colour.
			var lineSeries = new LineSeries();
			lineSeries.Color = colour;

			if (test != null && HasDatabaseService)
			{
				foreach(var jump in m_databaseService.ReadJumpsForTest(test.Data.Id))
				{
					double x = jump.TestIndex - 1;
					var formattedJump = new Models.FormattedJumpData(new Models.JumpData(jump, test.Data.Weight), HeightMetric, WeightMetric);
					double y = GetMetricValueFromJump(SelectedMetric, formattedJump);
					lineSeries.Points.Add(new DataPoint(x, y));
				}
			}

			return lineSeries;
		}

		//
		// SecondDate DateTime
		//
		public DateTime SecondDate
		{
			// Falls back to the current time like FirstDate; HasSecondDate tells whether a date is
			// set.
			get { return m_secondDate ?? DateTime.Now; }
			set
			{
				// Same rule as FirstDate: zero ticks are ignored once a date is set, and an
				// unmatched value leaves no date selected.
				if (m_secondDate == null || (value.Ticks != 0 && m_secondDate.Value.Ticks != value.Ticks))
				{
					// ensure it is one of the filtered dates (in case user is using text input)
					m_secondDate = DatesFiltered.Cast<DateTime?>().FirstOrDefault(d => d.Value.Ticks == value.Ticks);

					// PlotModel compares SecondDate with FirstDate, so picking the first test's
					// date again draws only one pair of series.
					RaisePropertyChanged(PARAMETER_NAME_SECOND_DATE);
					RaisePropertyChanged("PlotModel");
					RaisePropertyChanged("SecondDateFormatted");
				}
			}
		}

		//
		// SecondDateFormatted string
		//
		public string SecondDateFormatted
		{
			get
			{
				return SecondDate.ToString(Resx.AppResources.GeneralDateTimeFormat);
			}

			set
			{
				// find index of string in list and get corresponding date
				int index = m_datesFormatted.IndexOf(value);
				// Same lookup as FirstDateFormatted: text not in the list is ignored.
				if (index >= 0 && index < m_dates.Count())
				{
					SecondDate = m_dates[index];
				}
			}
		}

		//
		// SelectedJumpType JumpType
		//
		public JumpType SelectedJumpType
		{
			get { return m_selectedJumpType; }
			set
			{
				// A null value always passes, so setting null repeats the full reset even when
				// nothing was selected; OnNavigatingTo sets null when no usable type is passed.
				if (value == null || SelectedJumpType != value)
				{
					m_selectedJumpType = value;
					RaisePropertyChanged("SelectedJumpType");

					// Dates are filtered before the metric list is rebuilt, and both dates are
					// cleared afterwards because a date from the old type may not be in the new
					// list.
					FilterDates();

					// BuildMetricList also selects the type's first metric, or clears the metric
					// when the type has none.
					BuildMetricList();

					RaisePropertyChanged("IsMovementVisible");
					RaisePropertyChanged("IsTypeVisible");
					RaisePropertyChanged("IsDatePickerEnabled");
					RaisePropertyChanged("IsMetricEnabled");

					ClearFirstDate();
					ClearSecondDate();

					RaisePropertyChanged("PlotModel");
				}
			}
		}

		//
		// SelectedMetric string
		//
		public string SelectedMetric
		{
			get { return m_metric; }
			set
			{
				// Null or empty is ignored, so the metric can't be cleared here;
				// ClearSelectedMetric does that. A failed lookup in OnNavigatingTo therefore
				// leaves the current metric in place.
				if (!String.IsNullOrEmpty(value) && String.Compare(m_metric, value, StringComparison.Ordinal) != 0)
				{
					m_metric = value;
					RaisePropertyChanged("SelectedMetric");
					RaisePropertyChanged("PlotModel");
				}
			}
		}

		//
		// SelectedVerticalJumpMovement string
		//
		public string SelectedVerticalJumpMovement
		{
			get { return m_selectedJumpAttributeMovement; }
			set
			{
				// Same guard as SelectedMetric. A change refilters and clears both dates but keeps
				// the jump type and the metric.
				if (!String.IsNullOrEmpty(value) && String.Compare(m_selectedJumpAttributeMovement, value, StringComparison.Ordinal) != 0)
				{
					m_selectedJumpAttributeMovement = value;
					RaisePropertyChanged("SelectedVerticalJumpMovement");

					FilterDates();

					ClearFirstDate();
					ClearSecondDate();
					RaisePropertyChanged("PlotModel");
				}
			}
		}

		//
		// SelectedVerticalJumpType string
		//
		public string SelectedVerticalJumpType
		{
			get { return m_selectedJumpAttributeLeg; }
			set
			{
				// Leg choice follows the same cascade as the movement setter.
				if (!String.IsNullOrEmpty(value) && String.Compare(m_selectedJumpAttributeLeg, value, StringComparison.Ordinal) != 0)
				{
					m_selectedJumpAttributeLeg = value;
					RaisePropertyChanged("SelectedVerticalJumpType");

					FilterDates();

					ClearFirstDate();
					ClearSecondDate();
					RaisePropertyChanged("PlotModel");
				}
			}
		}

		//
		// HasFirstDate bool
		//
		public bool HasFirstDate
		{
			get { return m_firstDate.HasValue; }
		}

		//
		// HasSecondDate bool
		//
		public bool HasSecondDate
		{
			get { return m_secondDate.HasValue; }
		}

		//
		// HasSelectedMetric bool
		//
		public bool HasSelectedMetric
		{
			get { return !String.IsNullOrEmpty(m_metric); }
		}

		//
		// VerticalJumpMovements List<string>
		//
		public IEnumerable<string> VerticalJumpMovements
		{
			get { return m_jumpAttributeMovement; }
		}

		//
		// VerticalJumpTypes List<string>
		//
		public IEnumerable<string> VerticalJumpTypes
		{
			get { return m_jumpAttributeLeg; }
		}

		//
		// HasSelectedJumpType bool
		//
		bool HasSelectedJumpType
		{
			// Guard checked by the visibility properties and TestsFiltered before they read
			// members of SelectedJumpType.
			get { return (SelectedJumpType != null); }
		}

		//
		// MetricAxisTitle string
		//
		string MetricAxisTitle
		{
			get
			{
				// Builds the axis title from the metric label plus units, for example the height
				// label followed by HeightUnits. RSI and any unknown label get no units and return
				// the label alone.
				string metric = SelectedMetric;
				string units = string.Empty;

				if (String.Compare(metric, Resx.AppResources.ProgressPageWeightMetricLabel, StringComparison.Ordinal) == 0)
				{
					units = WeightUnits;
				}
				else if (String.Compare(metric, Resx.AppResources.ProgressPageFlightTimeMetricLabel, StringComparison.Ordinal) == 0 ||
						 String.Compare(metric, Resx.AppResources.ProgressPageContactTimeMetricLabel, StringComparison.Ordinal) == 0)
				{
					units = Resx.AppResources.UnitsMilliseconds;
				}
				else if (String.Compare(metric, Resx.AppResources.ProgressPageHeightMetricLabel, StringComparison.Ordinal) == 0)
				{
					units = HeightUnits;
				}
				else if (String.Compare(metric, Resx.AppResources.ProgressPageVelocityMetricLabel, StringComparison.Ordinal) == 0)
				{
					// Velocity units come from the height units per second.
					units = HeightUnitsPerSecond;
				}
				else if (String.Compare(metric, Resx.AppResources.ProgressPagePowerMetricLabel, StringComparison.Ordinal) == 0)
				{
					units = Resx.AppResources.UnitsWatts;
				}
				else if (String.Compare(metric, Resx.AppResources.ProgressPageEnergyMetricLabel, StringComparison.Ordinal) == 0)
				{
					units = Resx.AppResources.UnitsJoules;
				}

				if (!String.IsNullOrEmpty(units))
				{
					return string.Format("{0} {1}", metric, units);
				}

				return metric;
			}
		}

		//
		// TestsFiltered IEnumerable<FormattedTest>
		//
		IEnumerable<FormattedTest> TestsFiltered
		{
			get
			{
				// Stays empty when no jump type is selected.
				var filteredTests = new List<FormattedTest>();
				if (m_tests != null && HasSelectedJumpType)
				{
					// Bitmask built from the pickers and compared for equality with each test's
					// Attributes, so only tests with exactly these bits match. Both legs with
					// counter movement gives 0; right leg with non-counter movement gives the sum
					// of those two constants.
					int attributes = 0;
					if (IsTypeVisible)
					{
						if (String.Compare(m_selectedJumpAttributeLeg, Resx.AppResources.TestPageJumpAttributeLegBothPickerOption, StringComparison.Ordinal) != 0)
						{
							if (String.Compare(m_selectedJumpAttributeLeg, Resx.AppResources.TestPageJumpAttributeLegSingleRightPickerOption, StringComparison.Ordinal) == 0)
							{
								// Each leg option maps to its own leg's attribute, as TestPage
								// saves it; OnNavigatingTo maps it back the same way.
								attributes += Models.JumpTypeList.JUMP_ATTRIBUTE_RIGHT_LEG_ONLY;
							}
							else if (String.Compare(m_selectedJumpAttributeLeg, Resx.AppResources.TestPageJumpAttributeLegSingleLeftPickerOption, StringComparison.Ordinal) == 0)
							{
								attributes += Models.JumpTypeList.JUMP_ATTRIBUTE_LEFT_LEG_ONLY;
							}
						}
					}

					if (IsMovementVisible)
					{
						if (String.Compare(m_selectedJumpAttributeMovement, Resx.AppResources.TestPageJumpAttributeNonCounterMovementPickerOption, StringComparison.Ordinal) == 0)
						{
							attributes += Models.JumpTypeList.JUMP_ATTRIBUTE_NON_COUNTER_MOVEMENT;
						}
					}

					// Keeps the order of m_tests, newest first, so the date lists are newest first
					// too.
					filteredTests = m_tests.Where(t => (t.Data.Type == SelectedJumpType.EnumValue) && 
                                                       (t.Data.Attributes == attributes)).ToList();
				}

				return filteredTests;
			}
		}

		//
		// CanBack bool; Override to control back swipe and navigation - only allow back button on Done
		//
		public override bool CanBack()
		{
			// Back is allowed only when Done is off and no command is running.
			return !m_enableDone && !CommandLock;
		}

		//
		// DoneCommand ICommand
		//
		public ICommand DoneCommand { get; protected set; }

		//
		// CanDone bool
		//
		public bool CanDone()
		{
			// Done is active only when navigation enabled it and no command holds the lock.
			return m_enableDone && !CommandLock;
		}

		//
		// Done Task
		//
		public async Task Done()
		{
			// navigate back to JumpModeSelectionPage
			await NavigateClearStack("LayoutNavigationPage/UserTypeSelectionPage/JumpModeSelectionPage");
		}

		//
		// OnNavigatingTo overridden
		//
		public override void OnNavigatingTo(NavigationParameters parameters)
		{
			// get tests and sort by latest first
			var tests = m_databaseService.ReadTestsForAthlete(SignedInUserDatabaseId).Select(t => new FormattedTest(t, HeightMetric, WeightMetric)).ToList();
			// Sorted by Received in descending order, so m_tests, the filtered dates and the date
			// pickers list the latest test first.
			tests.Sort((test1, test2) =>
			{
				return test2.Data.Received.CompareTo(test1.Data.Received);
			});
			m_tests = tests;

			// populate list with only valid jump types
			m_jumpTypes = new List<JumpType>();
			var jumpTypeList = new Models.JumpTypeList();
			foreach (var type in jumpTypeList.Types)
			{
				// A type is listed only if at least one test has its EnumValue, so the picker
				// never offers a type with nothing to plot.
				if (m_tests != null)
				{
					var test = m_tests.FirstOrDefault(t => t.Data.Type == type.EnumValue);
					if (test != null)
					{
						m_jumpTypes.Add(type);
					}
				}
			}
			RaisePropertyChanged("JumpTypeList");

			// Jump type is applied first because its setter refilters and clears dates, so the
			// attributes and dates below must come after it.
			if (parameters.ContainsKey(PARAMETER_NAME_JUMP_TYPE))
			{
				var jumpType = parameters[PARAMETER_NAME_JUMP_TYPE] as JumpType;
				if (jumpType != null)
				{
					// Matched by EnumValue against the listed types. If the athlete has no test of
					// that type this gives null, which resets the page.
					SelectedJumpType = JumpTypeList.FirstOrDefault(j => j.EnumValue == jumpType.EnumValue);
				}
				else
				{
					SelectedJumpType = null;
				}
			}
			else
			{
				SelectedJumpType = null;
			}

			if (parameters.ContainsKey(PARAMETER_NAME_ATTRIBUTES))
			{
				// Only an int value applies; a missing or other-typed value leaves the current
				// picker values.
				var attributes = parameters[PARAMETER_NAME_ATTRIBUTES] as int?;
				// Right is tested before left, so a mask with both leg bits selects the right-leg
				// option; with neither bit the both-legs option is chosen.
				if (attributes != null)
				{
					// attributes
					if ((attributes & Models.JumpTypeList.JUMP_ATTRIBUTE_RIGHT_LEG_ONLY) == Models.JumpTypeList.JUMP_ATTRIBUTE_RIGHT_LEG_ONLY)
					{
						// Mirrors the mapping in TestsFiltered: a right-leg-only attribute
						// selects the right-leg picker option.
						SelectedVerticalJumpType = m_jumpAttributeLeg.Find(a => String.Compare(a, Resx.AppResources.TestPageJumpAttributeLegSingleRightPickerOption, StringComparison.Ordinal) == 0);
					}
					else if ((attributes & Models.JumpTypeList.JUMP_ATTRIBUTE_LEFT_LEG_ONLY) == Models.JumpTypeList.JUMP_ATTRIBUTE_LEFT_LEG_ONLY)
					{
						SelectedVerticalJumpType = m_jumpAttributeLeg.Find(a => String.Compare(a, Resx.AppResources.TestPageJumpAttributeLegSingleLeftPickerOption, StringComparison.Ordinal) == 0);
					}
					else
					{
						SelectedVerticalJumpType = m_jumpAttributeLeg.Find(a => String.Compare(a, Resx.AppResources.TestPageJumpAttributeLegBothPickerOption, StringComparison.Ordinal) == 0);
					}

					// Each attribute setter cascades only if the value differs from the current
					// one; in either case the dates are set after this.
					if ((attributes & Models.JumpTypeList.JUMP_ATTRIBUTE_NON_COUNTER_MOVEMENT) == Models.JumpTypeList.JUMP_ATTRIBUTE_NON_COUNTER_MOVEMENT)
					{
						SelectedVerticalJumpMovement = m_jumpAttributeMovement.Find(a => String.Compare(a, Resx.AppResources.TestPageJumpAttributeNonCounterMovementPickerOption, StringComparison.Ordinal) == 0);
					}
					else
					{
						SelectedVerticalJumpMovement = m_jumpAttributeMovement.Find(a => String.Compare(a, Resx.AppResources.TestPageJumpAttributeCounterMovementPickerOption, StringComparison.Ordinal) == 0);
					}
				}
			}

			if (parameters.ContainsKey(PARAMETER_NAME_FIRST_DATE))
			{
				var firstDate = parameters[PARAMETER_NAME_FIRST_DATE] as DateTime?;
				if (firstDate != null)
				{
					// The dates are applied last, after all filtering, because each filter change
					// clears them. If the date isn't in the filtered list, a zero-tick date is
					// passed and no date is selected.
					FirstDate = DatesFiltered.FirstOrDefault(d => d.Ticks == firstDate.Value.Ticks);
				}
			}

			if (parameters.ContainsKey(PARAMETER_NAME_SECOND_DATE))
			{
				var secondDate = parameters[PARAMETER_NAME_SECOND_DATE] as DateTime?;
				if (secondDate != null)
				{
					SecondDate = DatesFiltered.FirstOrDefault(d => d.Ticks == secondDate.Value.Ticks);
				}
			}

			// A default metric is chosen only when navigation fully specified a chart; otherwise
			// the first metric picked by BuildMetricList stays.
			if (HasSelectedJumpType && HasFirstDate && HasSecondDate)
			{
				// default metric
				string metricLabel = string.Empty;
				switch (SelectedJumpType.EnumValue)
				{
					case Models.JumpTypeList.JUMP_ONLY_ENUM_VALUE:
						{
							metricLabel = Resx.AppResources.ProgressPageHeightMetricLabel;
						}
						break;

					case Models.JumpTypeList.REBOUND_JUMP_ENUM_VALUE:
						{
							metricLabel = Resx.AppResources.ProgressPageContactTimeMetricLabel;
						}
						break;

					case Models.JumpTypeList.REPEAT_JUMP_ENUM_VALUE:
						{
							metricLabel = Resx.AppResources.ProgressPageHeightMetricLabel;
						}
						break;

					case Models.JumpTypeList.DROP_JUMP_ENUM_VALUE:
						{
							metricLabel = Resx.AppResources.ProgressPageContactTimeMetricLabel;
						}
						break;
				}

				// If the default label isn't in this type's metric list, or the type has no case
				// above, FirstOrDefault gives null, which the setter ignores, leaving the first
				// metric.
				SelectedMetric = MetricList.FirstOrDefault(m => String.Compare(m, metricLabel, StringComparison.Ordinal) == 0);
			}

			// commands
			m_enableDone = false;
			// m_enableDone was reset just above, so Done stays off unless true is passed
			// explicitly.
			if (parameters.ContainsKey(PARAMETER_NAME_ENABLE_DONE_DISABLE_BACK))
			{
				var enableDone = parameters[PARAMETER_NAME_ENABLE_DONE_DISABLE_BACK] as bool?;
				if (enableDone != null)
				{
					m_enableDone = (bool)enableDone;
				}
			}

			((Command)BackNavigateCommand).ChangeCanExecute();
			((Command)DoneCommand).ChangeCanExecute();
		}

		//
		// OnCommandLockChanged overridden method
		//
		protected override void OnCommandLockChanged()
		{
			// Refreshes Done whenever the base changes CommandLock, so the button is disabled
			// while Done runs and enabled again afterwards.
			base.OnCommandLockChanged();

			((Command)DoneCommand).ChangeCanExecute();
		}

		//
		// helper methods
		//
		void ClearFirstDate()
		{
			// The FirstDate setter takes a non-nullable DateTime and can't store null, so the
			// field is reset here; callers raise PlotModel themselves.
			m_firstDate = null;
			RaisePropertyChanged(PARAMETER_NAME_FIRST_DATE);
			RaisePropertyChanged("FirstDateFormatted");
		}

		void ClearSecondDate()
		{
			m_secondDate = null;
			RaisePropertyChanged(PARAMETER_NAME_SECOND_DATE);
			RaisePropertyChanged("SecondDateFormatted");
		}

		void ClearSelectedMetric()
		{
			// The only way to an empty metric, since the SelectedMetric setter ignores empty
			// values.
			m_metric = string.Empty;
			RaisePropertyChanged("SelectedMetric");
		}

		void BuildMetricList()
		{
			// A new list each time; one label is added, in fixed order, for each bit set in the
			// type's DataBitfield.
			m_metricList = new List<string>();
			if (HasSelectedJumpType)
			{
				if ((SelectedJumpType.DataBitfield & Models.FormattedJumpData.BITFIELD_WEIGHT) != 0)
				{
					m_metricList.Add(Resx.AppResources.ProgressPageWeightMetricLabel);
				}
				if ((SelectedJumpType.DataBitfield & Models.FormattedJumpData.BITFIELD_FLIGHT_TIME) != 0)
				{
					m_metricList.Add(Resx.AppResources.ProgressPageFlightTimeMetricLabel);
				}
				if ((SelectedJumpType.DataBitfield & Models.FormattedJumpData.BITFIELD_CONTACT_TIME) != 0)
				{
					m_metricList.Add(Resx.AppResources.ProgressPageContactTimeMetricLabel);
				}
				if ((SelectedJumpType.DataBitfield & Models.FormattedJumpData.BITFIELD_HEIGHT) != 0)
				{
					m_metricList.Add(Resx.AppResources.ProgressPageHeightMetricLabel);
				}
				if ((SelectedJumpType.DataBitfield & Models.FormattedJumpData.BITFIELD_RSI) != 0)
				{
					m_metricList.Add(Resx.AppResources.ProgressPageRSIMetricLabel);
				}
				if ((SelectedJumpType.DataBitfield & Models.FormattedJumpData.BITFIELD_VELOCITY) != 0)
				{
					m_metricList.Add(Resx.AppResources.ProgressPageVelocityMetricLabel);
				}
				if ((SelectedJumpType.DataBitfield & Models.FormattedJumpData.BITFIELD_POWER) != 0)
				{
					m_metricList.Add(Resx.AppResources.ProgressPagePowerMetricLabel);
				}
				if ((SelectedJumpType.DataBitfield & Models.FormattedJumpData.BITFIELD_ENERGY) != 0)
				{
					m_metricList.Add(Resx.AppResources.ProgressPageEnergyMetricLabel);
				}
			}

			RaisePropertyChanged("MetricList");
			if (m_metricList.Count() > 0)
			{
				// The setter raises SelectedMetric only on a change; the extra raise here also
				// covers a value that was already equal.
				SelectedMetric = m_metricList[0];
				RaisePropertyChanged("SelectedMetric");
			}
			else
			{
				ClearSelectedMetric();
			}
		}


		// Filter dates to only include ones that satisfy jump type selections (movement, type, etc)
		void FilterDates()
		{
			// table view formatted test dates for table view data source
			m_dates = TestsFiltered.Select(t => t.Data.Received).ToList();
			// DatesFiltered is raised before the formatted list is rebuilt; both lists keep the
			// same order and length.
			RaisePropertyChanged("DatesFiltered");
			// Uses the same format string as FirstDateFormatted, so the picker text matches the
			// displayed text and the IndexOf lookup.
			m_datesFormatted = m_dates.Select(d => d.ToString(Resx.AppResources.GeneralDateTimeFormat)).ToList();
			RaisePropertyChanged("DatesFilteredFormatted");
		}
	}
}
