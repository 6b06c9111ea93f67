/*
 * Describes one step of a wizard as a node in a chain, where the previous and next button labels
 * are read from the neighbouring steps' own button text.
 */
using System;

namespace Lego.Widgets.Wizard
{
    public class Step
    {
        public string ButtonText { get; private set; }
        /// <summary>
        /// The links are independent setters, so setting NextStep here does not set that step's
        /// PreviousStep.
        /// </summary>
        public Step PreviousStep { get; set; }
        public Step NextStep { get; set; }
        public string Instruction { get; private set; }
        /// <summary>
        /// Null at either end of the chain, where there is no neighbouring step.
        /// </summary>
        public string PreviousButtonText => PreviousStep?.ButtonText;
        public string NextButtonText => NextStep?.ButtonText;
        public string InstructionTitle { get; private set; }
        public Enum Status { get; private set; }

        /// <summary>
        /// With no separate title, the button text is also used as the instruction title.
        /// </summary>
        public Step(string buttonText, string instruction, Enum status)
            : this(buttonText, instruction, status, buttonText)
        { }

        public Step(string buttonText, string instruction, Enum status, string instructionTitle)
        {
            ButtonText = buttonText;
            Instruction = instruction;
            Status = status;
            InstructionTitle = instructionTitle;
        }
    }
}
