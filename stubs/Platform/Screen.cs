// Stand-in for the tablet's renderer and screen: writes the visible page as lines of text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using OxyPlot.Series;
using Xamarin.Forms;
using PlotView = OxyPlot.Xamarin.Forms.PlotView;

namespace TextScreen
{
    /// <summary>
    /// Renders a page as text: its title, its labels, and its interactive views numbered in order.
    /// The numbered views are kept so commands can address them.
    /// </summary>
    internal static class Screen
    {
        public static string Render(Page page, List<View> targets)
        {
            targets.Clear();
            var text = new StringBuilder();
            if (page == null)
            {
                text.AppendLine("== (no page) ==");
                return text.ToString();
            }

            string title = string.IsNullOrEmpty(page.Title) ? "(" + page.GetType().Name + ")" : page.Title;
            text.AppendLine("== " + title + " ==");
            // Only a ContentPage's content is written; any other page shows just its title line,
            // where a renderer would draw that page's views too.
            if (page is ContentPage contentPage && contentPage.Content != null)
            {
                Walk(contentPage.Content, text, targets);
            }
            return text.ToString();
        }

        private static void Walk(Element element, StringBuilder text, List<View> targets)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }

            switch (element)
            {
                case Label label:
                    string labelText = LabelText(label);
                    if (!string.IsNullOrEmpty(labelText))
                    {
                        text.AppendLine(labelText);
                    }
                    return;
                case Button button:
                    text.AppendLine(Number(button, targets) + "button " + Quote(button.Text) + Disabled(button));
                    return;
                case Entry entry:
                    text.AppendLine(Number(entry, targets) + "entry " + Quote(entry.Placeholder) + " = " + Quote(entry.Text) + Disabled(entry));
                    return;
                case Picker picker:
                    string selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : string.Empty;
                    text.AppendLine(Number(picker, targets) + "picker " + Quote(picker.Title) + " = " + Quote(selected)
                        + " (" + string.Join(" | ", picker.Items.Select(OneLine)) + ")" + Disabled(picker));
                    return;
                case Switch toggle:
                    text.AppendLine(Number(toggle, targets) + "switch = " + (toggle.IsToggled ? "on" : "off") + Disabled(toggle));
                    return;
                case DatePicker datePicker:
                    // Always written as yyyy-MM-dd, whatever the picker's Format, which a real
                    // DatePicker uses to show the date.
                    text.AppendLine(Number(datePicker, targets) + "date = " + datePicker.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + Disabled(datePicker));
                    return;
                case ListView list:
                    var rows = new StringBuilder();
                    IList<Cell> cells = Rows(list);
                    for (int i = 0; i < cells.Count; i++)
                    {
                        rows.Append(" " + i + " " + Quote(CellText(cells[i])));
                    }
                    text.AppendLine(Number(list, targets) + "list:" + rows + Disabled(list));
                    return;
                case PlotView plot:
                    WritePlot(plot, text);
                    return;
            }

            // A tappable view is numbered as one target, and only its labels are read out; its
            // children are not walked, so a button nested inside it gets no number, unlike on a
            // real screen.
            if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                var labels = new List<string>();
                CollectLabels(view, labels);
                text.AppendLine(Number(view, targets) + "tap " + Quote(string.Join(" | ", labels)) + Disabled(view));
                return;
            }

            if (element is ILayoutController layout)
            {
                foreach (Element child in layout.Children.ToList())
                {
                    Walk(child, text, targets);
                }
            }
        }

        /// <summary>
        /// The list's rows, the cells made from its ItemTemplate (or TextCells) for its items.
        /// </summary>
        public static IList<Cell> Rows(ListView list)
        {
            var cells = new List<Cell>();
            // A grouped list gives no rows here, so its items can be neither shown nor addressed,
            // where a real ListView shows them under their group headers.
            if (list.IsGroupingEnabled)
            {
                return cells;
            }
            var templated = list.TemplatedItems;
            for (int i = 0; i < templated.Count; i++)
            {
                cells.Add(templated[i]);
            }
            return cells;
        }

        private static string CellText(Cell cell)
        {
            switch (cell)
            {
                case TextCell textCell:
                    return textCell.Text ?? string.Empty;
                case ViewCell viewCell:
                    var labels = new List<string>();
                    if (viewCell.View != null)
                    {
                        CollectLabels(viewCell.View, labels);
                    }
                    return string.Join(" | ", labels);
                default:
                    return string.Empty;
            }
        }

        private static void CollectLabels(Element element, List<string> labels)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            if (element is Label label)
            {
                string labelText = LabelText(label);
                if (!string.IsNullOrEmpty(labelText))
                {
                    labels.Add(OneLine(labelText));
                }
                return;
            }
            if (element is ILayoutController layout)
            {
                foreach (Element child in layout.Children.ToList())
                {
                    CollectLabels(child, labels);
                }
            }
        }

        private static void WritePlot(PlotView plot, StringBuilder text)
        {
            if (plot.Model == null)
            {
                text.AppendLine("chart: (empty)");
                return;
            }

            // Only line-style data point series and scatter series list their points; any other
            // series shows just its title, where a PlotView would draw it.
            foreach (Series series in plot.Model.Series)
            {
                var line = new StringBuilder("chart: series " + Quote(series.Title));
                switch (series)
                {
                    case DataPointSeries dataPoints:
                        foreach (var point in dataPoints.Points)
                        {
                            line.Append(" (" + Number(point.X) + ", " + Number(point.Y) + ")");
                        }
                        break;
                    case ScatterSeries scatter:
                        foreach (var point in scatter.Points)
                        {
                            line.Append(" (" + Number(point.X) + ", " + Number(point.Y) + ")");
                        }
                        break;
                }
                text.AppendLine(line.ToString());
            }
        }

        private static string LabelText(Label label)
        {
            if (label.FormattedText != null)
            {
                return label.FormattedText.ToString();
            }
            return label.Text;
        }

        private static string Number(View view, List<View> targets)
        {
            targets.Add(view);
            return "[" + targets.Count + "] ";
        }

        private static string Number(double value)
        {
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }

        private static string Disabled(View view)
        {
            return view.IsEnabled ? string.Empty : " (disabled)";
        }

        private static string Quote(string value)
        {
            return "\"" + OneLine(value) + "\"";
        }

        private static string OneLine(string value)
        {
            return (value ?? string.Empty).Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
        }
    }
}
