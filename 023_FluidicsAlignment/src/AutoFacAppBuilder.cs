using Prinera.Fluidics;
using AlignmentApp.Core;
using Autofac;
using Lego.Util;
using Mango.WPFWidgets;

namespace Fluidics.Alignment
{
    /// <summary>
    /// Holds the one process-wide Autofac container; CreateBuilder replaces it on every call.
    /// </summary>
    public class AutoFacAppBuilder
    {
        private static IContainer _container;

        public static IContainer Container
        {
            get { return _container; }
            set { _container = value; }
        }

        public static void CreateBuilder(IModalDialogService modalDialogService, IConfigurableInstrument instrument)
        {
            // Disposing the old container also disposes the singletons it created, such as the
            // dialog service and view models. The instance registered with RegisterInstance is
            // disposed by default as well.
            Container?.Dispose();
            // If you need more information on AutoFac, please see this
            // https://autofac.readthedocs.io/en/latest/getting-started/index.html

            var builder = new ContainerBuilder();

            // Create the dialog host/modal dialog service
            builder.RegisterInstance(modalDialogService).As<IModalDialogService>().SingleInstance();

            // instrument
            builder.RegisterInstance(instrument).As<IConfigurableInstrument>().SingleInstance();

            // tests/models
            RegisterModels(builder);

            // viewmodels
            RegisterViewModels(builder);

            // build the container
            Container = builder.Build();
        }

        /// <summary>
        /// The models are registered without a lifetime, so each resolve creates a new instance.
        /// </summary>
        private static void RegisterModels(ContainerBuilder builder)
        {
            builder.RegisterType<PCHomeEditorModel>();
            builder.RegisterType<FluidicsCalibrationModel>();
            builder.RegisterType<FluidicsDoorTestModel>();
            builder.RegisterType<PhenoCyclerConfidenceTestModel>();
            builder.RegisterType<PressureCheckModel>();
            builder.RegisterType<PumpPortTestModel>();
            builder.RegisterType<WeightStationTareModel>();
        }

        private static void RegisterViewModels(ContainerBuilder builder)
        {
            // The home editor view model is the only view model shared across resolves; the others
            // are created again on each resolve.
            builder.RegisterType<PCHomeEditorViewModel>().SingleInstance();
            builder.RegisterType<DoorLockVM>();
            builder.RegisterType<FluidicsMotorWidgetVM>();
            builder.RegisterType<FluidicsTestsVM>();
            builder.RegisterType<RobotStressTestVM>();
            builder.RegisterType<LeakDetectionVM>();
            builder.RegisterType<ZRobotSlipTestVM>();
        }
    }
}
