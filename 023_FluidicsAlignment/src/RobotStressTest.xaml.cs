using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Fluidics.Alignment
{
    public partial class RobotStressTest : UserControl
    {
        #region  Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public RobotStressTest()
        {
            InitializeComponent();
        }
        private void NumberOfCycles_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true rejects the typed text; it is accepted only when the
            // resulting text parses to a value from 1 to MaxCycles.
            e.Handled = this.ShouldUpdateNumbers(e.Text);
        }
        private void HandlerForSpaceStuff(object sender, ExecutedRoutedEventArgs e)
        {
            string commandName = ((RoutedUICommand)e.Command).Text;

            // Blocks space or delete when one character remains or the whole text is selected, so
            // the box cannot be emptied through these commands.
            if ((commandName == "Space" || commandName == "Delete") && (m_numberOfCycles.Text.Length == 1 || m_numberOfCycles.SelectedText.Length == m_numberOfCycles.Text.Length))
            {
                // using delete/space here will clear the box.  Don't let that happen
                e.Handled = true;
                return;
            }
            else if (e.Command == ApplicationCommands.Paste)
            {
                // Pasted text goes through the same range check as typed text.
                e.Handled = this.ShouldUpdateNumbers(Clipboard.GetText());
            }
        }
        private bool ShouldUpdateNumbers(string newText)
        {
            string realText;
            int index = this.m_numberOfCycles.SelectionStart;
            string currentText = this.m_numberOfCycles.Text;
            int selectionLength = this.m_numberOfCycles.SelectedText.Length;

            // Assumes the DataContext is a RobotStressTestVM; any other DataContext throws here.
            uint maxCycles = (this.DataContext as RobotStressTestVM).MaxCycles;

            // check if we have a selection
            if (this.m_numberOfCycles.SelectedText.Length > 0)
            {
                // yes, replace selection with new text
                realText = currentText.Remove(index, selectionLength).Insert(index, newText);
            }
            else
            {
                // let user insert
                realText = currentText.Insert(index, newText);
            }

            int trueValue;

            // if so then check if too big or <=0
            if (int.TryParse(realText, out trueValue))
            {
                // Example with MaxCycles 1000: "0" and "1001" are rejected, "999" is accepted.
                // Text that does not parse, such as letters or a leading minus, is rejected too.
                if (trueValue <= 0 || trueValue > maxCycles)
                    return true;

                return false;
            }

            // else
            // this is a typing situation, not fully typed yet, or so
            return true;
        }

        #endregion
    }
}
