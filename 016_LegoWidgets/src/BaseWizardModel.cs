/*
 * Holds a wizard's steps and which one is current, and moves back and forward along the NextStep
 * and PreviousStep links that OrganizeSteps builds from an ordered list. Every change of
 * CurrentStep goes through one private setter. That setter first raises PreStepChangeEvent, lets a
 * handler veto the move by setting CancelStepSwitch, and only then stores the new step and raises
 * StepChangeEvent.
 */
using System;
using System.Collections.Generic;

namespace Lego.Widgets
{
    public abstract class BaseWizardModel
    {
        public event Action StepChangeEvent;
        public event Action PreStepChangeEvent;

        protected Wizard.Step StartStep { get; private set; }

        private Wizard.Step m_currentStep;
     
        public abstract void CreateSteps();
        internal int TotalSteps { get; private set; }

        /// <summary>
        /// Records the direction of the last OnNextStep or OnPreviousStep call. It is set before
        /// the switch is attempted, so it keeps that value even when the switch is vetoed.
        /// </summary>
        public bool ForwardProgress { get; private set; } = true;
        /// <summary>
        /// A one-shot veto: the CurrentStep setter reads it right after PreStepChangeEvent, and if
        /// it is true clears it and leaves the step unchanged, so each veto blocks exactly one
        /// switch.
        /// </summary>
        public bool CancelStepSwitch { get; set; }

        public BaseWizardModel(Wizard.Step startStep)
        {
            StartStep = startStep;
            CurrentStep = StartStep;
        }

        /// <summary>
        /// For wizards that bring no start step: starts at a plain "Start" step whose status is the
        /// first member (value 0) of the wizard's nested ProgressState enum, then builds the rest of
        /// the steps with CreateSteps.
        /// </summary>
        protected BaseWizardModel()
        {
            Type progressState = GetType().GetNestedType("ProgressState");
            Enum startStatus = (progressState != null && progressState.IsEnum) ? (Enum)Enum.ToObject(progressState, 0) : null;
            StartStep = new Wizard.Step("Start", string.Empty, startStatus);
            CurrentStep = StartStep;
            CreateSteps();
        }

        public void OnNextStep()
        {
            ForwardProgress = true;

            CurrentStep = CurrentStep.NextStep;
        }

        public void OnPreviousStep()
        {
            ForwardProgress = false;

            CurrentStep = CurrentStep.PreviousStep;
        }

        public Wizard.Step CurrentStep
        {
            get { return m_currentStep; }
            private set
            {
                // Assigning the step that is already current raises no events. The null check lets
                // the very first assignment through without calling Equals on a null step.
                if (m_currentStep == null || !m_currentStep.Equals(value))
                {
                    PreStepChangeEvent?.Invoke();

                    if (CancelStepSwitch)
                    {
                        CancelStepSwitch = false;
                        return;
                    }

                    m_currentStep = value;
                    StepChangeEvent?.Invoke();
                }
            }
        }

        protected void OrganizeSteps(List<Wizard.Step> steps)
        {
            // Fewer than two steps throws before any link is touched or TotalSteps is set.
            if (steps.Count < 2)
            {
                throw new Exception("Wizard needs to contain at least 2 steps.");
            }

            // For steps A, B, C this gives A.NextStep = B, B.PreviousStep = A and B.NextStep = C;
            // the loop covers only the middle steps.
            steps[0].NextStep = steps[1];
            for (int i = 1; i < steps.Count - 1; ++i)
            {
                steps[i].PreviousStep = steps[i - 1];
                steps[i].NextStep = steps[i + 1];
            }
            steps[steps.Count - 1].PreviousStep = steps[0];
            TotalSteps = steps.Count;
        }
    }
}
