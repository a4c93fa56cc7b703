/*
 * Shows a list of jumps as one horizontal row per jump, each with a row number and a label/value
 * pair for every measurement the current jump-type filter allows. SelectedJumps and FilterData are
 * bindable, and a change to either one, whether from code or from a binding, leads to
 * UpdateJumpDataListSource. That method clears stkQuickResultContainer and builds every row again
 * from the current jumps. A rebuild needs the BindingContext to be a BasePageViewModel, which
 * supplies the row spacing and padding. Colours and label styles are read from the application
 * resources while the rows are built.
 */
using JumpMatTablet.Models;
using JumpMatTablet.Resx;
using JumpMatTablet.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JumpMatTablet.Controls
{
    public partial class JumpQuickResult : ContentView
    {
        /// <summary>
        /// <see cref="BindableProperty"/> for the <see cref="SelectedJumps"/> value.
        /// </summary>
        public static readonly BindableProperty SelectedJumpsProperty =
            BindableProperty.Create("SelectedJumps", typeof(IEnumerable<FormattedJumpData>), typeof(JumpQuickResult), default(object), BindingMode.OneWay, null, HandleSelectedJumpsChanged);

        /// <summary>
        /// <see cref="BindableProperty"/> for the <see cref="FilterData"/> value.
        /// </summary>
        public static readonly BindableProperty FilterDataProperty =
            BindableProperty.Create("FilterData", typeof(JumpType), typeof(JumpQuickResult), default(object), BindingMode.OneWay, null, HandleFilterDataChanged);

        /// <summary>
        /// Initializes a new instance of the <see cref="JumpMatTablet.Controls.JumpQuickResult"/> class.
        /// </summary>
        public JumpQuickResult()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the selected jumps.
        /// </summary>
        /// <value>The selected jumps.</value>
        public IEnumerable<FormattedJumpData> SelectedJumps
        {
            get
            {
                return GetValue(SelectedJumpsProperty) as IEnumerable<FormattedJumpData>;
            }
            set
            {
                // The equality check ends the loop between this setter and
                // HandleSelectedJumpsChanged: SetValue raises the callback, the callback assigns
                // the property again, and on that second pass the stored value already matches, so
                // nothing more happens.
                if (SelectedJumps != value)
                {
                    SetValue(SelectedJumpsProperty, value);
                    UpdateJumpDataListSource();
                }
            }
        }

        /// <summary>
        /// Gets or sets the filter data.
        /// </summary>
        /// <value>The filter data.</value>
        public JumpType FilterData
        {
            get
            {
                return GetValue(FilterDataProperty) as JumpType;
            }
            set
            {
                // This uses the same guard as SelectedJumps. JumpType does not overload equality,
                // so this compares references, and a different JumpType object with the same
                // fields still counts as a change.
                if (FilterData != value)
                {
                    SetValue(FilterDataProperty, value);
                    UpdateJumpDataListSource();
                }
            }
        }

        /// <summary>
        /// This runs after a new FilterData value is stored. A null or non-JumpType value triggers
        /// no rebuild here, so the rows keep their previous columns until something else calls
        /// UpdateJumpDataListSource.
        /// </summary>
        private static void HandleFilterDataChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var cell = bindable as JumpQuickResult;
            if (null != cell)
            {
                var jump_data = newValue as JumpType;
                if (jump_data != null)
                {
                    cell.FilterData = jump_data;
                    cell.UpdateJumpDataListSource();
                }
            }
        }

        /// <summary>
        /// This is the same pattern as HandleFilterDataChanged. A null new collection is ignored,
        /// so the rows already shown stay on screen.
        /// </summary>
        private static void HandleSelectedJumpsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var cell = bindable as JumpQuickResult;
            if (null != cell)
            {
                var jump_data = newValue as IEnumerable<FormattedJumpData>;
                if (jump_data != null)
                {
                    cell.SelectedJumps = jump_data;
                    cell.UpdateJumpDataListSource();
                }
            }
        }

        /// <summary>
        /// This does nothing unless BindingContext is a BasePageViewModel and SelectedJumps is not
        /// null; otherwise the existing rows are left as they are. It is public, so a page can
        /// force a rebuild after its view model changes.
        /// </summary>
        public void UpdateJumpDataListSource()
        {
            var vm = BindingContext as BasePageViewModel;
            if (null != vm && null != SelectedJumps)
            {
                var jump_count = SelectedJumps.Count();
                var jump_container_items = stkQuickResultContainer.Children.Count();

                var row_counter = 0;

                // Every row is cleared and rebuilt, so rows already shown follow a new collection
                // or filter.
                stkQuickResultContainer.Children.Clear();
                // The container was just emptied, so the count is reset to zero to match.
                jump_container_items = 0;

                foreach (var jump in SelectedJumps)
                {
                    // With jump_container_items at zero and row_counter only growing, this test
                    // passes for each jump, so each jump gets a row.
                    if (row_counter >= jump_container_items)
                    {
                        // The colour is looked up again for each row. If the JumpMatGreen resource
                        // is not a Color, the row background stays transparent.
                        var even_background_colour = Color.Transparent;
                        var even_background_colour_obj = Application.Current.Resources["JumpMatGreen"];
                        if (even_background_colour_obj != null)
                        {
                            if (even_background_colour_obj is Color)
                            {
                                even_background_colour = (Color)even_background_colour_obj;
                            }
                        }

                        // If a style resource is not a Style, the labels get a null style and keep
                        // their default look.
                        Style header_label = null;
                        var style_obj = Application.Current.Resources["header2WhiteLabelStyle"];
                        if (style_obj != null)
                        {
                            if (style_obj is Style)
                            {
                                header_label = style_obj as Style;
                            }
                        }

                        Style data_label = null;
                        style_obj = Application.Current.Resources["whiteLabelStyle"];
                        if (style_obj != null)
                        {
                            if (style_obj is Style)
                            {
                                data_label = style_obj as Style;
                            }
                        }

                        var jump_container = new StackLayout()
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.Center,
                            BackgroundColor = even_background_colour,
                            Spacing = vm.ContainerHorizontalSpacing,
                            Padding = vm.ContainerVerticalSpacing
                        };

                        // Row numbers start at 1, so the third jump in SelectedJumps is labelled
                        // "3".
                        jump_container.Children.Add(QuickResultLabel((row_counter + 1).ToString(), header_label));

                        // Without a filter every bit is set, so each measurement with a nonzero
                        // flag is shown. With a filter, only flags present in DataBitfield pass.
                        // For example, the repeat jump type gives the row number plus flight time,
                        // contact time, height and RSI pairs, in the order of the tests below.
                        uint active_filter_bits = uint.MaxValue;
                        if (FilterData != null)
                        {
                            active_filter_bits = FilterData.DataBitfield;
                        }

                        // Weight
                        if ((active_filter_bits & FormattedJumpData.BITFIELD_WEIGHT) > 0)
                        {
                            jump_container.Children.Add(QuickResultLabel(AppResources.JumpQuickResultWeightLabel, data_label));
                            jump_container.Children.Add(QuickResultLabel(jump.Weight, data_label));
                        }

                        // Flight Time
                        if ((active_filter_bits & FormattedJumpData.BITFIELD_FLIGHT_TIME) > 0)
                        {
                            jump_container.Children.Add(QuickResultLabel(AppResources.JumpQuickResultFlightTimeLabel, data_label));
                            jump_container.Children.Add(QuickResultLabel(jump.FlightTimeWithUnits, data_label));
                        }

                        // Contact Time
                        if ((active_filter_bits & FormattedJumpData.BITFIELD_CONTACT_TIME) > 0)
                        {
                            jump_container.Children.Add(QuickResultLabel(AppResources.JumpQuickResultContactTimeLabel, data_label));
                            // A jump with no contact time still shows the contact-time label, with
                            // an empty value beside it.
                            jump_container.Children.Add(QuickResultLabel(jump.HasContactTime ? jump.ContactTimeWithUnits : string.Empty, data_label));
                        }

                        // Height Jumped
                        if ((active_filter_bits & FormattedJumpData.BITFIELD_HEIGHT) > 0)
                        {
                            jump_container.Children.Add(QuickResultLabel(AppResources.JumpQuickResultHeightLabel, data_label));
                            jump_container.Children.Add(QuickResultLabel(jump.HeightJumpedWithUnits, data_label));
                        }

                        // RSI
                        if ((active_filter_bits & FormattedJumpData.BITFIELD_RSI) > 0)
                        {
                            jump_container.Children.Add(QuickResultLabel(AppResources.JumpQuickResultRSILabel, data_label));
                            // RSI is left blank when the jump reports none, the same way contact
                            // time is.
                            jump_container.Children.Add(QuickResultLabel(jump.HasReactiveStrengthIndex ? jump.ReactiveStrengthIndex : string.Empty, data_label));
                        }

                        // Velocity
                        if ((active_filter_bits & FormattedJumpData.BITFIELD_VELOCITY) > 0)
                        {
                            jump_container.Children.Add(QuickResultLabel(AppResources.JumpQuickResultVelocityLabel, data_label));
                            jump_container.Children.Add(QuickResultLabel(jump.TakeOffVelocityWithUnits, data_label));
                        }

                        // Power
                        if ((active_filter_bits & FormattedJumpData.BITFIELD_POWER) > 0)
                        {
                            jump_container.Children.Add(QuickResultLabel(AppResources.JumpQuickResultPowerLabel, data_label));
                            jump_container.Children.Add(QuickResultLabel(jump.PowerWithUnits, data_label));
                        }

                        // Energy
                        if ((active_filter_bits & FormattedJumpData.BITFIELD_ENERGY) > 0)
                        {
                            jump_container.Children.Add(QuickResultLabel(AppResources.JumpQuickResultEnergyLabel, data_label));
                            jump_container.Children.Add(QuickResultLabel(jump.EnergyWithUnits, data_label));
                        }

                        // Rows are added in the enumeration order of SelectedJumps, so that order
                        // also sets the row numbers.
                        stkQuickResultContainer.Children.Add(jump_container);
                    }

                    row_counter++;
                }
            }
        }

        /// <summary>
        /// Builds one centred label for a caption or a value. A null style leaves the label
        /// unstyled.
        /// </summary>
        private View QuickResultLabel(string text, Style style)
        {
            var label = new Label()
            {
                Text = text,
                Style = style,
                HorizontalTextAlignment = TextAlignment.Center
            };
            return label;
        }
    }
}
