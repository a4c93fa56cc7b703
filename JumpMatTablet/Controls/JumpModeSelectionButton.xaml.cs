/*
 * A tappable card for one jump mode, driven by three bindable properties. Each property's change
 * callback pushes its value into the child views. Colour sets the inner Grid's background. Align
 * sets both labels' layout and text alignment. JumpType fills the title and description from
 * AppResources. The CLR setters store only real changes, while the callbacks apply visuals, so
 * values arriving through a binding still update the card. A tap sends the card's JumpType to the
 * page view model's JumpModeNavigateCommand.
 */
using JumpMatTablet.Models;
using JumpMatTablet.Resx;
using JumpMatTablet.Utilities;
using JumpMatTablet.ViewModels;
using System;
using Xamarin.Forms;

namespace JumpMatTablet.Controls
{
    public partial class JumpModeSelectionButton : ContentView
    {
        #region Bindable Properties
        /// <summary>
        /// Black is the default; the callback fires only when a different colour is stored.
        /// </summary>
        public static readonly BindableProperty ColourProperty = BindableProperty.Create(propertyName: "Colour", returnType: typeof(Color), declaringType: typeof(JumpModeSelectionButton), defaultValue: Color.Black, defaultBindingMode: BindingMode.TwoWay, propertyChanged: HandleColourBindablePropertyChanged);
        public Color Colour 
        {
            set 
            {
                // Colours are compared through their StringUtilities.GetHexString form. Two values
                // that give the same string count as unchanged and are not stored.
                var currentColour = StringUtilities.GetHexString(Colour);
                var newColour = StringUtilities.GetHexString(value);
                if (string.Compare(currentColour, newColour, StringComparison.Ordinal) != 0)
                {
                    SetValue(JumpModeSelectionButton.ColourProperty, value);
                }
            }
            get 
            {
                return (Color)GetValue(JumpModeSelectionButton.ColourProperty);
            }
        }

        public static readonly BindableProperty AlignProperty = BindableProperty.Create(propertyName: "Align", returnType: typeof(LayoutOptions), declaringType: typeof(JumpModeSelectionButton), defaultValue: LayoutOptions.Start, defaultBindingMode: BindingMode.TwoWay, propertyChanged: HandleAlignBindablePropertyChanged);
        public LayoutOptions Align
        {
            set
            {
                // Both fields are compared, so Center and CenterAndExpand count as different: they
                // differ only in Expands, and the new value is stored.
                if (Align.Alignment != value.Alignment || Align.Expands != value.Expands)
                {
                    SetValue(JumpModeSelectionButton.AlignProperty, value);
                }
            }
            get
            {
                return (LayoutOptions)GetValue(JumpModeSelectionButton.AlignProperty);
            }
        }

        /// <summary>
        /// The int must match one of the JumpTypeList constants for the labels to get text. Because
        /// change callbacks run only when the value changes, the labels are filled only once
        /// JumpType differs from the default 0.
        /// </summary>
        public static readonly BindableProperty JumpTypeProperty = BindableProperty.Create(propertyName: "JumpType", returnType: typeof(int), declaringType: typeof(JumpModeSelectionButton), defaultValue: 0, defaultBindingMode: BindingMode.TwoWay, propertyChanged: HandleJumpTypeBindablePropertyChanged);
        public int JumpType 
        {
            set 
            {
                if (JumpType != value)
                {
                    SetValue(JumpModeSelectionButton.JumpTypeProperty, value);
                }
            }
            get 
            {
                return (int)GetValue(JumpModeSelectionButton.JumpTypeProperty);
            }
        }
        #endregion

        #region Bindable Callbacks 
        static void HandleColourBindablePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            JumpModeSelectionButton ctrl;
            if ((ctrl = bindable as JumpModeSelectionButton) != null)
            {
                if (newValue is Color bindableColour)
                {
                    // The colour goes on the named Grid child, not on the ContentView itself.
                    ctrl.Grid.BackgroundColor = bindableColour;
                }
            }
        }

        static void HandleAlignBindablePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            JumpModeSelectionButton ctrl;
            if ((ctrl = bindable as JumpModeSelectionButton) != null)
            {
                if (newValue is LayoutOptions bindableAlign)
                {
                    ctrl.lblTitle.HorizontalOptions = bindableAlign;
                    // The layout option alone moves only the label box. Converting it to a
                    // TextAlignment also aligns the text inside the label, which matters when the
                    // label is Fill and spans the full width.
                    ctrl.lblTitle.HorizontalTextAlignment = LayoutToTextAlign(bindableAlign);
                    ctrl.lblDescription.HorizontalOptions = bindableAlign;
                    ctrl.lblDescription.HorizontalTextAlignment = LayoutToTextAlign(bindableAlign);
                }
            }
        }

        /// <summary>
        /// Only the Alignment part is checked; Expands is ignored. Fill maps to Center. For
        /// example, EndAndExpand has End alignment and returns End. Anything that matches no branch
        /// keeps the Start default.
        /// </summary>
        static TextAlignment LayoutToTextAlign(LayoutOptions align)
        {
            var mode = TextAlignment.Start;

            if
            (align.Alignment.Equals(LayoutOptions.Center.Alignment) ||
             align.Alignment.Equals(LayoutOptions.CenterAndExpand.Alignment) ||
             align.Alignment.Equals(LayoutOptions.Fill.Alignment) ||
             align.Alignment.Equals(LayoutOptions.FillAndExpand.Alignment))
            {
                mode = TextAlignment.Center;
            }
            else if
            (align.Alignment.Equals(LayoutOptions.End.Alignment) ||
             align.Alignment.Equals(LayoutOptions.EndAndExpand.Alignment))
            {
                mode = TextAlignment.End;
            }
            else if
            (align.Alignment.Equals(LayoutOptions.Start.Alignment) ||
             align.Alignment.Equals(LayoutOptions.StartAndExpand.Alignment))
            {
                mode = TextAlignment.Start;
            }

            return mode;
        }

        static void HandleJumpTypeBindablePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            JumpModeSelectionButton ctrl;
            if ((ctrl = bindable as JumpModeSelectionButton) != null)
            {
                if (newValue is int bindableJumpType)
                {
                    // These empty defaults mean an int matching no case clears both labels rather
                    // than leaving the old text.
                    var title = string.Empty;
                    var description = string.Empty;
                    switch (bindableJumpType)
                    {
                        case JumpTypeList.JUMP_ONLY_ENUM_VALUE:
                            title = AppResources.JumpOnlyModeTitle;
                            description = AppResources.JumpOnlyModeDescription; 
                            break;
                        case JumpTypeList.REBOUND_JUMP_ENUM_VALUE:
                            title = AppResources.ReboundModeTitle;
                            description = AppResources.ReboundModeDescription;
                            break;
                        case JumpTypeList.REPEAT_JUMP_ENUM_VALUE:
                            title = AppResources.RepeatModeTitle;
                            description = AppResources.RepeatModeDescription;
                            break;
                        case JumpTypeList.DROP_JUMP_ENUM_VALUE:
                            title = AppResources.DropModeTitle;
                            description = AppResources.DropModeDescription;
                            break;
                    }

                    ctrl.lblTitle.Text = title;
                    ctrl.lblDescription.Text = description;
                }
            }
        }
        #endregion

        #region Init
        public JumpModeSelectionButton()
        {
            InitializeComponent();
        }
        #endregion

        #region UI Event Handlers
        void Handle_Tapped(object sender, EventArgs e)
        {
            // A tap does anything only when the inherited BindingContext is a
            // JumpModeSelectionPageViewModel; the card's JumpType becomes the command parameter.
            JumpModeSelectionPageViewModel viewModel;
            if ((viewModel = BindingContext as JumpModeSelectionPageViewModel) != null)
            {
                viewModel.JumpModeNavigateCommand.Execute(JumpType);
            }
        }
        #endregion
    }
}
