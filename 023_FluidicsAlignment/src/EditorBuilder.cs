/*
 * Turns an EditorType into the view model shown for that editor. Every object it hands out comes
 * from, or is assembled from, services taken from the static Autofac container, so that container
 * must be ready before BuildEditor runs. Home is resolved whole from the container, while the
 * other editors are built here from a modal dialog service plus their own model or
 * sub-view-models. A type with no branch throws.
 */
using System;
using Mango.WPFWidgets;
using AlignmentApp.Core;
using Lego.Widgets;
using Autofac;
using Prinera.Fluidics;


namespace Fluidics.Alignment
{
	public class EditorBuilder : Lego.Widgets.EditorBuilder
	{
		/// <summary>
		/// The branches compare editor against one value at a time, and the first match returns.
		/// </summary>
		protected override EditorViewModel BuildEditor(EditorType editor)
		{
			if (editor == EditorType.Home)
			{
				// The container supplies all of Home's dependencies here, unlike the later
				// branches, which pick their constructor arguments themselves.
				return AutoFacAppBuilder.Container.Resolve<PCHomeEditorViewModel>();
			}
            else if (editor == EditorType.PhenoCyclerConfidenceTest)
            {
                // The confidence test combines the robot stress, fluidics and Z-slip test view
                // models with its own model.
                return new PhenoCyclerConfidenceTestVM(AutoFacAppBuilder.Container.Resolve<IModalDialogService>(), AutoFacAppBuilder.Container.Resolve<RobotStressTestVM>(), AutoFacAppBuilder.Container.Resolve<FluidicsTestsVM>(), AutoFacAppBuilder.Container.Resolve<ZRobotSlipTestVM>(), AutoFacAppBuilder.Container.Resolve<AlignmentApp.Core.PhenoCyclerConfidenceTestModel>());
            }
            else if (editor == EditorType.RoboticsCalibration)
            {
                return new FluidicsCalibrationVM(AutoFacAppBuilder.Container.Resolve<IModalDialogService>(), AutoFacAppBuilder.Container.Resolve<FluidicsMotorWidgetVM>(), AutoFacAppBuilder.Container.Resolve<FluidicsCalibrationModel>());
            }
            else if (editor == EditorType.PressureCheck)
            {
                return new PressureCheckVM(AutoFacAppBuilder.Container.Resolve<IModalDialogService>(), AutoFacAppBuilder.Container.Resolve<PressureCheckModel>());
            }
            else if (editor == EditorType.PumpPortTest)
            {
                return new PumpPortTestVM(AutoFacAppBuilder.Container.Resolve<IModalDialogService>(), AutoFacAppBuilder.Container.Resolve<PumpPortTestModel>());
            }
            else if (editor == EditorType.FluidicsDoorTest)
            {
                return new FluidicsDoorTestVM(AutoFacAppBuilder.Container.Resolve<IModalDialogService>(), AutoFacAppBuilder.Container.Resolve<DoorLockVM>(), AutoFacAppBuilder.Container.Resolve<FluidicsDoorTestModel>());
            }
            else if (editor == EditorType.WeightStationTare)
            {
                return new WeightStationTareVM(AutoFacAppBuilder.Container.Resolve<IModalDialogService>(), AutoFacAppBuilder.Container.Resolve<WeightStationTareModel>());
            }
            else if (editor == EditorType.LeakDetection)
            {
                // Leak detection takes the instrument interface in place of a dedicated model.
                return new LeakDetectionVM(AutoFacAppBuilder.Container.Resolve<IModalDialogService>(), AutoFacAppBuilder.Container.Resolve<IConfigurableInstrument>());
            }
            else
            {
                // Any value not matched above, such as a newly added enum member, ends here with
                // its name in the message.
                throw new ArgumentException(string.Format("EditorType '{0}' does not have an editor in InstrumentAlignment.", editor));
            }
        }
	}
}
