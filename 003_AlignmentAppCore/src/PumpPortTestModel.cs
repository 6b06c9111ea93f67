using System;
using System.Collections.Generic;
using System.Linq;
using Prinera.Fluidics;
using Prinera.Fluidics.Hardware;
using CodexOperations;
using FenteRia;
using Lego.Util;

namespace AlignmentApp.Core
{
    /// <summary>
    /// This class is responsible for the pump port test operations. It relies on BaseFluidicsModel,
    /// which is the base class for all fluidics modules.
    /// </summary>
    public class PumpPortTestModel : BaseFluidicsModel
    {
        #region Member Data

        /// <summary>
        /// Keys are the port display names; a key containing "sample" in any letter case counts as
        /// a sample port, and every other key is a bottle port.
        /// </summary>
        private Dictionary<string, PumpChannel> m_pumpChannels;

        #endregion

        #region Construction and Initialization

        /// <summary>The public constructor.</summary>
        public PumpPortTestModel(IConfigurableInstrument instrument) : base(instrument)
        {
            // Captured once at construction; ports added to the instrument later are not picked up
            // by this model.
            m_pumpChannels = FluidicsInstrument.AvailablePumpPorts;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the bottle ports.
        /// </summary>
        /// <value>The bottle ports.</value>
        public List<string> BottlePorts 
        {
            get { return m_pumpChannels.Keys.Where(z => !z.ToLowerInvariant().Contains("sample")).ToList(); }
        }


        /// <summary>
        /// Gets the sample ports.
        /// </summary>
        /// <value>The sample ports.</value>
        public List<string> SamplePorts
        {
            get { return m_pumpChannels.Keys.Where(z => z.ToLowerInvariant().Contains("sample")).ToList(); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Executes the 5 ml pull and dispense from a sample port.
        /// </summary>
        public void TestSamplePort(string portName, IProgress<string> progressReport)
        {
            Log.TraceInformation($"TestSamplePort, with port={portName}.");

            // Throws KeyNotFoundException for a name not in the port map, before any pump action.
            PumpChannel channel = m_pumpChannels[portName];

            if (FluidicsInstrument.IsInitialized == false)
            {
                FluidicsInstrument.Initialize();
            }
            
            // Pull the 5ml volume from a water bottle
            progressReport.Report(string.Format("Pulling {0} " + LegoUtil.MILLILITER_STRING + " volume from {1}\n", 5, "water bottle"));
            // Volume is given in microliters: 5000 means 5 mL, matching the reported figure.
            FluidicsInstrument.RetrieveFromChannel(PumpChannel.WaterBottle,
                                                                        5000,
                                                                        CavroPumpUtils.WaterBottleDrawSpeed);

            // Push the 5ml volume out into the sample chamber.
            progressReport.Report(string.Format("Dispensing {0} {1} volume from {2}\n", 5,
                                                                                         LegoUtil.MILLILITER_STRING,
                                                                                         portName));

            SampleChamber chamber;

            // Find the right chamber
            if (channel == PumpChannel.SampleChamber1)
            {
                chamber = FluidicsInstrument.SampleChamber;
            }
            else if (channel == PumpChannel.SampleChamber2)
            {
                chamber = FluidicsInstrument.SampleChamber2;
            }
            else
            {
                throw new ArgumentException(@"PumpPortTestModel.TestSamplePort: invalid sample port name");
            }

            FluidicsInstrument.Dispense(chamber,
                                                                     5000,
                                                                     CavroPumpUtils.WaterBottleDrawSpeed);
        }

        /// <summary>
        /// Executes the purge function for a given port line. A pull 5 milliliter dispense cycle will be executed 3x in a row.
        /// </summary>
        public void PurgeLine(string portName, IProgress<string> progressReport)
        {
            Log.TraceInformation($"PurgeLine with port={portName}.");

            PumpChannel channel = m_pumpChannels[portName];

            if (FluidicsInstrument.IsInitialized == false)
            {
                FluidicsInstrument.Initialize();
            }

            // Three pull-and-expel cycles, so 15 mL in total passes through the line.
            const int numberOfRetries = 3;
            for (int i = 1; i <= numberOfRetries; i++)
            {
                // Pull the 5ml volume from the port
                progressReport.Report(string.Format("Pulling {0} " + LegoUtil.MILLILITER_STRING + " volume from {1}\n", 5, portName));
                
                FluidicsInstrument.RetrieveFromChannel(channel,
                                                                            5000,
                                                                            CavroPumpUtils.WaterBottleDrawSpeed);
                // Push the 5ml volume out to the waste port.
                progressReport.Report("Expelling to waste port");
                
                FluidicsInstrument.DisposeToWastePort(5000,
                                                                            CavroPumpUtils.WastePortDispenseSpeed);
            }
        }


        /// <summary>
        /// Executes the pull and dispense from a selected bottle port.
        /// </summary>
        public void TestBottlePort(string portName, IProgress<string> progressReport)
        {
            PumpChannel channel = m_pumpChannels[portName];

            if (FluidicsInstrument.IsInitialized == false)
            {
                FluidicsInstrument.Initialize();
            }

            // Pull the 5ml volume from the bottle port
            progressReport.Report(string.Format("Dispensing {0} {1} volume from {2}\n", 5, LegoUtil.MILLILITER_STRING, portName));
            FluidicsInstrument.RetrieveFromChannel(channel, 5000, CavroPumpUtils.WaterBottleDrawSpeed);

            // Push the 5ml volume out to the waste port.
            progressReport.Report("Expelling to waste port");
            
            FluidicsInstrument.DisposeToWastePort(5000, CavroPumpUtils.WastePortDispenseSpeed);
        }

        #endregion

    }
}
