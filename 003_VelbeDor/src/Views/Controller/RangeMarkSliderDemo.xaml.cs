/*
 * Displays the range slider's reports as text: segment handlers write the progress into StatusText
 * and mark handlers write the new mark into MarkText, each formatted with no decimal places.
 */
using System.Windows;
using System.Windows.Controls;

namespace VelbeDor.Views.Controller
{
    public partial class RangeMarkSliderDemo : UserControl
    {
        public RangeMarkSliderDemo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Signatures match the slider's EventHandler&lt;double&gt; events, with a nullable sender.
        /// </summary>
        private void OnProgressLow(object? sender, double value)
        {
            StatusText.Text = $"Progress {value:F0} in Low segment";
        }

        private void OnProgressMid(object? sender, double value)
        {
            StatusText.Text = $"Progress {value:F0} in Middle segment";
        }

        private void OnProgressHigh(object? sender, double value)
        {
            StatusText.Text = $"Progress {value:F0} in High segment";
        }

        private void OnLeftMarkChanged(object? sender, double value)
        {
            MarkText.Text = $"Left mark -> {value:F0}";
        }

        private void OnRightMarkChanged(object? sender, double value)
        {
            MarkText.Text = $"Right mark -> {value:F0}";
        }
    }
}
