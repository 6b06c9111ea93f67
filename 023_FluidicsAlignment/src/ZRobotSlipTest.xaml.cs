/*
 * Keeps the m_numberOfCycles box holding a whole number from 1 to the view model's MaxCycles.
 * Typed and pasted text is checked by building the text the edit would produce, and Backspace or
 * Delete is refused when it would clear the box. Setting e.Handled to true cancels the input.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Fluidics.Alignment
{
    /// <summary>
    /// Interaction logic for ZRobotSlipTest.xaml
    /// </summary>
    public partial class ZRobotSlipTest : UserControl
    {

        public ZRobotSlipTest()
        {
            InitializeComponent();
        }

        private void PreviewTextInputHandler(object sender, TextCompositionEventArgs e)
        {
            // Handled is true when VerifyTextInput rejects the text, which keeps it out of the
            // box.
            e.Handled = VerifyTextInput(e.Text);
        }

        private void PreviewExecutionHandler(object sender, ExecutedRoutedEventArgs e)
        {
            var command = ((RoutedUICommand) e.Command).Text;

            // Restrict pasting back spaces and delete if there is only 1 character or the input value is 
            // selected.
            if (command == "Backspace" || command == "Delete")
            {
                // The whole-selection check stops one key press from emptying a value of several
                // digits.
                if (m_numberOfCycles.Text.Length == 1 || m_numberOfCycles.SelectedText.Length == m_numberOfCycles.Text.Length)
                {
                    e.Handled = true;
                    return;
                }
            }

            // verify paste operation
            if (e.Command == ApplicationCommands.Paste)
                e.Handled = VerifyTextInput(Clipboard.GetText());
        }

        /// <summary>
        /// Check to ensure the input value will be valid. 
        /// </summary>
        private bool VerifyTextInput(string input)
        {
            string textToTest;
            var selStart = m_numberOfCycles.SelectionStart;
            var existingText = m_numberOfCycles.Text;
            var selLength = m_numberOfCycles.SelectedText.Length;
            // DataContext must be a ZRobotSlipTestVM, or this cast throws.
            var maxCycles = ((ZRobotSlipTestVM)DataContext).MaxCycles;

            if (m_numberOfCycles.SelectedText.Length > 0)
                textToTest = existingText.Remove(selStart, selLength).Insert(selStart, input);
            else
                textToTest = existingText.Insert(selStart, input);



            // Text that does not parse, such as "1a", is rejected. With MaxCycles 100, typing "7"
            // after "95" gives 957, which is also rejected.
            if (int.TryParse(textToTest, out var value))
            {
                if (value <= 0 || value > maxCycles)
                    return true;

                return false;
            }

            return true;
        }
    }
}
