/*
 * Code-behind for a WPF control that holds output settings: four page margins, a Bates increment,
 * a password checkbox and a destination folder. Margins stay between 2.0 and 10.0 in 0.1 steps,
 * and the increment stays a whole number from 1 to 1000. Up and down buttons route through
 * SetMargin or SetBatesIncrement, which parse the current text, step it and clamp it.
 * Preview-input handlers filter keystrokes, while the LostFocus handlers repair whatever full text
 * results. The checkbox handler posts a status message to the main window's view model, and the
 * browse handler builds a timestamped subfolder path.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TorroTia.ViewModels;

namespace TorroTia.Views
{
    public partial class OutputSettingsControl : UserControl
    {
        /// <summary>
        /// Matches one or more ASCII digits and nothing else, so it can filter each typed fragment.
        /// </summary>
        private static readonly Regex NumericTextRegex = new Regex(@"^[0-9]+$");
        private static readonly Regex BatesFormatRegex = new Regex(@"^(\d{1,3}([ -–]\d{1,3})?)( \d{3,4})+$");
        
        public OutputSettingsControl()
        {
            InitializeComponent();
            // "0.##" with invariant culture shows 2.0 as "2" with a point decimal separator,
            // matching the invariant parsing used when margins are read back.
            TxtTopMargin.Text = 2.0.ToString("0.##", CultureInfo.InvariantCulture);
            TxtBottomMargin.Text = 2.0.ToString("0.##", CultureInfo.InvariantCulture);
            TxtLeftMargin.Text = 2.0.ToString("0.##", CultureInfo.InvariantCulture);
            TxtRightMargin.Text = 2.0.ToString("0.##", CultureInfo.InvariantCulture);
            TxtBatesStart.Text = "1";
            TxtBatesIncrement.Text = "1";
        }
        
        private void UpdateEncryptionStatus(object sender, RoutedEventArgs e)
        {
            // The message goes to the view model found in the main window's DataContext; if that
            // is not a MainWindowViewModel, nothing is shown.
            var mainVm = Application.Current.MainWindow.DataContext as MainWindowViewModel;
            if (mainVm == null)
                return;
            // IsChecked is nullable, so only true counts and an indeterminate box reads as no
            // password.
            var hasPassword = ChkAddPassword.IsChecked == true;
            mainVm.OutputStatusMessage = hasPassword
                ? "Encryption enabled (password set)."
                : "No encryption (no password set).";
        }

        private void OutputSettingsControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void MarginTopUp_Click(object sender, RoutedEventArgs e)
        {
            SetMargin(TxtTopMargin, 0.1);
        }

        private void MarginTopDown_Click(object sender, RoutedEventArgs e)
        {
            SetMargin(TxtTopMargin, -0.1);
        }
        private void MarginBottomUp_Click(object sender, RoutedEventArgs e)
        {
            SetMargin(TxtBottomMargin, 0.1);
        }

        private void MarginBottomDown_Click(object sender, RoutedEventArgs e)
        {
            SetMargin(TxtBottomMargin, -0.1);
        }
        private void MarginLeftUp_Click(object sender, RoutedEventArgs e)
        {
            SetMargin(TxtLeftMargin, 0.1);
        }

        private void MarginLeftDown_Click(object sender, RoutedEventArgs e)
        {
            SetMargin(TxtLeftMargin, -0.1);
        }

        private void MarginRightUp_Click(object sender, RoutedEventArgs e)
        {
            SetMargin(TxtRightMargin, 0.1);
        }

        private void MarginRightDown_Click(object sender, RoutedEventArgs e)
        {
            SetMargin(TxtRightMargin, -0.1);
        }
        
        private void SetMargin(TextBox textBox, double delta)
        {
            // Unparsable text falls back to 2.0, the lower bound, before the step is applied.
            double current = 2.0;
            if (double.TryParse(textBox.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out var parsed))
                current = parsed;
            current += delta;
            // Rounding to one decimal stops repeated 0.1 steps from drifting; for example, 9.95 +
            // 0.1 = 10.05 rounds away from zero to 10.1 and is then clamped to 10.
            current = Math.Round(current, 1, MidpointRounding.AwayFromZero);
            if (current < 2.0) current = 2.0;
            if (current > 10.0) current = 10.0;
            textBox.Text = current.ToString("0.##", CultureInfo.InvariantCulture);
        }

        private void MarginTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            if (!double.TryParse(tb.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out var v)) v = 2.0;
            if (v < 2.0) v = 2.0;
            if (v > 10.0) v = 10.0;
            // Math.Round without a mode rounds halves to even, so an exact 2.25 becomes 2.2 here,
            // while SetMargin's away-from-zero rounding would give 2.3.
            tb.Text = Math.Round(v, 1).ToString("0.##", CultureInfo.InvariantCulture);
        }

        private void MarginTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // This check sees only the newly typed characters, not the whole box, so the LostFocus
            // handler still has to clamp and fix the full text. The point lets 2.5 be typed.
            e.Handled = !NumericTextRegex.IsMatch(e.Text) && e.Text != ".";
        }

        private void BatesIncrementUp_Click(object sender, RoutedEventArgs e)
        {
            SetBatesIncrement(1);
        }

        private void BatesIncrementDown_Click(object sender, RoutedEventArgs e)
        {
            SetBatesIncrement(-1);
        }

        private void SetBatesIncrement(int delta)
        {
            int current = 1;
            // A fallback of 1 means empty text stepped Up gives 2. Stepping Down from 1 gives 0,
            // which is clamped back to 1.
            if (int.TryParse(TxtBatesIncrement.Text, out var parsed)) current = parsed;
            current += delta;
            if (current < 1) current = 1;
            if (current > 1000) current = 1000;
            TxtBatesIncrement.Text = current.ToString(CultureInfo.InvariantCulture);
        }

        private void TxtBatesIncrement_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            if (!int.TryParse(tb.Text, out var v)) v = 1;
            if (v < 1) v = 1;
            if (v > 1000) v = 1000;
            tb.Text = v.ToString(CultureInfo.InvariantCulture);
        }

        private void TxtBatesIncrement_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only digits pass, with no sign or point, so the increment is typed as a whole
            // positive number and range checks wait for LostFocus.
            e.Handled = !NumericTextRegex.IsMatch(e.Text);
        }

        private void BrowseDestination_Click(object sender, RoutedEventArgs e)
        {
            // Any exception from the dialog is swallowed, leaving the destination text as it was.
            try
            {
                using var folderDlg = new System.Windows.Forms.FolderBrowserDialog
                {
                    Description = "Select Output Folder",
                    ShowNewFolderButton = true
                };

                if (folderDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The result is the chosen folder, a separator, then "Converted_" with
                    // hour-minute-second and month-day-year. The month abbreviation follows the
                    // current culture, and no folder is created here.
                    TxtDestination.Text = string.Concat(
                        folderDlg.SelectedPath,
                        System.IO.Path.DirectorySeparatorChar.ToString(),
                        $"Converted_{DateTime.Now:HH-mm-ss_MMM-dd-yyyy}");
                }
            }
            catch (Exception)
            {
            }

        }
    }
}
