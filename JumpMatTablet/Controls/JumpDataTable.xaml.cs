/*
 * Shows a collection of FormattedJumpData rows in the tblJumpData list view. The bindable
 * SelectedJumps property feeds that list. Both its CLR setter and its change callback copy the
 * collection into ItemsSource, because values set through a binding reach only the callback.
 * Tapping a row clears the list's selection at once, so rows are never left highlighted.
 */
using JumpMatTablet.Models;
using JumpMatTablet.Resx;
using Xamarin.Forms;

namespace JumpMatTablet.Controls
{
    public partial class JumpDataTable : ContentView
    {
        #region Bindable Properties
        /// <summary>
        /// Defaults to TwoWay. Every change runs HandleBindablePropertyChanged, whichever way the
        /// value was set.
        /// </summary>
        public static readonly BindableProperty SelectedJumpsProperty = BindableProperty.Create(propertyName: "SelectedJumps", returnType: typeof(System.Collections.Generic.IEnumerable<FormattedJumpData>), declaringType: typeof(JumpDataTable), defaultValue: default(System.Collections.Generic.IEnumerable<FormattedJumpData>), defaultBindingMode: BindingMode.TwoWay, propertyChanged: HandleBindablePropertyChanged);
        public System.Collections.Generic.IEnumerable<FormattedJumpData> SelectedJumps 
        {
            get 
            {
                return GetValue(SelectedJumpsProperty) as System.Collections.Generic.IEnumerable<FormattedJumpData>;
            }
            set 
            {
                // This is a reference comparison: assigning the same collection instance skips the
                // store and the refresh.
                if (SelectedJumps != value)
                {
                    SetValue(SelectedJumpsProperty, value);
                    UpdateJumpDataListSource();
                }
            }
        }
        #endregion

        #region Bindable Property Callbacks
        static void HandleBindablePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            JumpDataTable ctrl;
            if ((ctrl = bindable as JumpDataTable) != null)
            {
                System.Collections.Generic.IEnumerable<FormattedJumpData> selectedJumps;
                // A null new value is skipped, so clearing the binding leaves the previous rows
                // showing; the CLR setter, by contrast, would pass null on to ItemsSource.
                if ((selectedJumps = newValue as System.Collections.Generic.IEnumerable<FormattedJumpData>) != null)
                {
                    // The stored value already equals newValue here, so the setter's check stops
                    // any recursion. The explicit refresh on the next line is what actually
                    // updates the list.
                    ctrl.SelectedJumps = selectedJumps;
                    ctrl.UpdateJumpDataListSource();
                }
            }
        }
        #endregion

        #region Init
        public JumpDataTable()
        {
            InitializeComponent();
        }
        #endregion

        #region Helpers
        public void UpdateJumpDataListSource()
        {
            this.tblJumpData.ItemsSource = SelectedJumps;
        }
        #endregion

        #region UI Event Handlers
        void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps that carry no item leave the list untouched.
            if (e.Item == null)
            {
                return;
            }

            ((ListView)sender).SelectedItem = null;
        }
        #endregion
    }
}
