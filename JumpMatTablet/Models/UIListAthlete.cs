namespace JumpMatTablet.Models
{
    /// <summary>
    /// UI list representation of an athlete with selection status handling.
    /// </summary>
    public class UIListAthlete
    {
        private Athlete m_data;
        private bool m_selected;
        private string m_textColour;
        private string m_textColourSelected;
        private string m_backgroundColour;
        private string m_backgroundColourSelected;

        /// <summary>
        /// Initialises a new instance of the UIListAthlete class.
        /// </summary>
        /// <param name="data">Reference to the athlete on which the list entry is based.</param>
        /// <param name="selected">Whether or not the athlete is the currently selected athlete.</param>
        /// <param name="text_colour">Text colour of an unselected athlete in the list.</param>
        /// <param name="text_colour_selected">Text colour of a selected athlete in the list.</param>
        /// <param name="background_colour">Background colour of an unselected athlete in the list.</param>
        /// <param name="background_colour_selected">Background colour of a selected athlete in the list.</param>
        public UIListAthlete(Athlete data, bool selected, string text_colour, string text_colour_selected, string background_colour, string background_colour_selected)
        {
            m_data = data;
            m_selected = selected;
            m_textColour = text_colour;
            m_textColourSelected = text_colour_selected;
            m_backgroundColour = background_colour;
            m_backgroundColourSelected = background_colour_selected;
        }

        /// <summary>
        /// Gets the current background colour.
        /// </summary>
        public string BackgroundColour
        {
            get
            {
                // Colours are computed on every read; the IsSelected setter raises no change
                // notification, so a bound view does not repaint on its own.
                return this.IsSelected ? m_backgroundColourSelected : m_backgroundColour;
            }
        }

        /// <summary>
        /// Gets a reference to the athlete that the list entry is based on.
        /// </summary>
        public Athlete Data
        {
            get
            {
                return m_data;
            }
        }

        /// <summary>
        /// Gets or sets whether or not the athlete is the currently selected one.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return m_selected;
            }

            set
            {
                // Only a real change is stored, though no property change is raised either way.
                if (value != m_selected)
                {
                    m_selected = value;
                }
            }
        }

        /// <summary>
        /// Gets the athletes name.
        /// </summary>
        public string Name
        {
            get
            {
                string name = string.Empty;
                // A null athlete shows as an empty name rather than throwing.
                if (m_data != null) name = m_data.Name;
                return name;
            }
        }
       
        /// <summary>
        /// Gets the current text colour.
        /// </summary>
        public string TextColour
        {
            get
            {
                return this.IsSelected ? m_textColourSelected : m_textColour;
            }
        }
    }
}
