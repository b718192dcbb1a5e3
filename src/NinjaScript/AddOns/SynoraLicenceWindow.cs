/*
 * Builds a fixed-width WPF dialog in code that shows the current licence state, lets the user type
 * a key, and runs activation or deactivation through the static licensing class. Each button
 * handler disables the buttons through Busy, makes the licensing call on a thread-pool thread,
 * then returns to the UI dispatcher to show the returned message and refresh the display with
 * ShowState. The status colour, the prefilled key and whether deactivation is enabled are all read
 * again from the licensing class's properties each time ShowState runs.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NinjaTrader.NinjaScript.AddOns
{
    // Small window: enter key / activate / deactivate.
    public class SynoraLicenceWindow : Window
    {
        /// <summary>
        /// These controls are assigned once in the constructor, and ShowState and Busy rely on them
        /// being set before either runs.
        /// </summary>
        private readonly TextBox keyBox;
        private readonly TextBlock status;
        private readonly TextBlock message;
        private readonly Button activateBtn;
        private readonly Button deactivateBtn;

        public SynoraLicenceWindow()
        {
            Title = "Synora Licence";
            Width = 480;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Background = new SolidColorBrush(Color.FromRgb(20, 24, 34));

            var panel = new StackPanel { Margin = new Thickness(20) };
            panel.Children.Add(Text("Synora Pro licence", 18, true));

            status = Text("", 13, false);
            status.Margin = new Thickness(0, 8, 0, 14);
            panel.Children.Add(status);

            panel.Children.Add(Text("Licence key (from your welcome email):", 13, false));
            keyBox = new TextBox
            {
                FontFamily = new FontFamily("Consolas"), FontSize = 16,
                Padding = new Thickness(6), Margin = new Thickness(0, 6, 0, 12)
            };
            panel.Children.Add(keyBox);

            var row = new StackPanel { Orientation = Orientation.Horizontal };
            activateBtn = Btn("Activate", true);
            deactivateBtn = Btn("Deactivate this computer", false);
            var getBtn = Btn("Get Pro", false);
            activateBtn.Click += OnActivate;
            deactivateBtn.Click += OnDeactivate;
            getBtn.Click += (s, e) => { try { Process.Start("https://vendor.example/#pricing"); } catch { } };
            row.Children.Add(activateBtn);
            row.Children.Add(deactivateBtn);
            row.Children.Add(getBtn);
            panel.Children.Add(row);

            message = Text("", 13, false);
            message.Margin = new Thickness(0, 14, 0, 0);
            panel.Children.Add(message);

            panel.Children.Add(Text("Your key works on up to 2 computers. Help: support@vendor.example", 11, false,
                Color.FromRgb(147, 160, 180)));

            Content = panel;
            // Called last, after every control exists, because ShowState reads status, keyBox and
            // deactivateBtn.
            ShowState();
        }

        private void ShowState()
        {
            status.Text = SynoraLicensing.StatusText;
            status.Foreground = new SolidColorBrush(SynoraLicensing.IsLicensed
                ? Color.FromRgb(47, 191, 113) : Color.FromRgb(240, 180, 41));
            // The box is filled only when empty, so a key the user typed before a failed
            // activation stays in place for editing.
            if (keyBox.Text.Length == 0) keyBox.Text = SynoraLicensing.Key;
            // Deactivation needs a stored key, so with an empty stored key the button stays
            // disabled.
            deactivateBtn.IsEnabled = SynoraLicensing.Key.Length > 0;
        }

        private void OnActivate(object sender, RoutedEventArgs e)
        {
            // The key is read here on the UI thread because the worker thread must not touch the
            // TextBox.
            string key = keyBox.Text;
            Busy(true, "Checking your key...");
            ThreadPool.QueueUserWorkItem(delegate
            {
                string msg;
                SynoraLicensing.Activate(key, out msg);
                // BeginInvoke goes back to the window's dispatcher because WPF controls may only
                // be changed on the thread that created them.
                Dispatcher.BeginInvoke((Action)delegate { Busy(false, msg); ShowState(); });
            });
        }

        private void OnDeactivate(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(this, "Turn off Synora Pro on this computer so you can use your key on another one?",
                "Synora", MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;
            Busy(true, "Deactivating...");
            ThreadPool.QueueUserWorkItem(delegate
            {
                string msg;
                SynoraLicensing.Deactivate(out msg);
                // The box is emptied before ShowState, which refills it from the stored key only
                // if one is still present after deactivation.
                Dispatcher.BeginInvoke((Action)delegate { Busy(false, msg); keyBox.Text = ""; ShowState(); });
            });
        }

        private void Busy(bool busy, string msg)
        {
            activateBtn.IsEnabled = !busy;
            // Even when not busy, deactivate stays off without a stored key, matching the rule in
            // ShowState; a null message is shown as empty text.
            deactivateBtn.IsEnabled = !busy && SynoraLicensing.Key.Length > 0;
            message.Text = msg ?? "";
        }

        /// <summary>
        /// Default text colour is a light grey-white chosen to read against the dark window
        /// background.
        /// </summary>
        private static TextBlock Text(string s, double size, bool bold)
        {
            return Text(s, size, bold, Color.FromRgb(230, 233, 239));
        }

        private static TextBlock Text(string s, double size, bool bold, Color c)
        {
            return new TextBlock
            {
                Text = s, FontSize = size,
                FontWeight = bold ? FontWeights.Bold : FontWeights.Normal,
                Foreground = new SolidColorBrush(c), TextWrapping = TextWrapping.Wrap
            };
        }

        private static Button Btn(string s, bool primary)
        {
            var b = new Button { Content = s, Padding = new Thickness(12, 6, 12, 6), Margin = new Thickness(0, 0, 8, 0) };
            // Only the primary button, Activate here, gets the blue fill, white text and bold
            // weight; the others keep the default button style.
            if (primary)
            {
                b.Background = new SolidColorBrush(Color.FromRgb(57, 135, 229));
                b.Foreground = Brushes.White;
                b.FontWeight = FontWeights.Bold;
            }
            return b;
        }
    }
}
