/*
 * Runs fluidic checks on the instrument: water from the water bottle goes into a target, the same
 * volume is drawn back from a target, and it is then sent to the waste port. The instrument moves
 * home before and after each run. Well-plate runs cover three fixed wells on the 96-well plate in
 * turn. After each well, a message is passed to whatever handlers subscribed to
 * ShowDialogWithOKEvent. Reservoir runs first check the reservoir index against the instrument's
 * layout version and then pick a pair of reservoirs. Shutdown is a separate call that homes the
 * instrument first.
 */
using Prinera.Fluidics;
using FenteRia;
using System;
using System.ComponentModel;
using CodexOperations;

namespace AlignmentApp.Core
{
    public class FluidicsConfTestsModel : BaseFluidicsModel
    {
        private Well _well96_A1;
        private Well _well96_E6;
        private Well _well96_H12;
        private Bottle _water;
        private Action<string, string> _showOkDialogAction;

        private readonly string CONF_TEST = "Configurational test to well {0:S} was successful.";

        public FluidicsConfTestsModel(IConfigurableInstrument instrument) : base(instrument) 
        {
            var Plate96 = instrument.Plate96;
            // Rows and columns are zero-based, so row 4, column 5 is well E6 and row 7, column 11
            // is well H12.
            _well96_A1 = Plate96.GetWell(row: 0, column: 0);
            _well96_E6 = Plate96.GetWell(row: 4, column: 5);
            _well96_H12 = Plate96.GetWell(row: 7, column: 11);
            _water = instrument.WaterBottle;
        }

        public event Action<string, string> ShowDialogWithOKEvent
        {
            // Adds the handler without a lock. If another thread changes the delegate between the
            // read and the CompareExchange, the loop rebuilds the combined delegate from the new
            // value and tries again.
            add
            {
                Action<string, string> originalValue;
                Action<string, string> newValue;
                do
                {
                    originalValue = _showOkDialogAction;
                    newValue = (Action<string, string>)Delegate.Combine(originalValue, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref _showOkDialogAction, newValue, originalValue) != originalValue);
            }
            // Removes the handler with the same retry loop as add, so concurrent subscribe and
            // unsubscribe calls do not drop each other's changes.
            remove
            {
                Action<string, string> originalValue;
                Action<string, string> newValue;
                do
                {
                    originalValue = _showOkDialogAction;
                    newValue = (Action<string, string>)Delegate.Remove(originalValue, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref _showOkDialogAction, newValue, originalValue) != originalValue);
            }
        }

        /// <summary>
        /// Runs the wells in a fixed order: A1, E6, then H12. Each well finishes, including its
        /// message, before the next begins.
        /// </summary>
        public void RunWellPlateTest()
        {
            foreach (Well well in new [] { _well96_A1, _well96_E6, _well96_H12 })
            {
                RunToWellPlate(well);
            }
        }

        /// <summary>
        /// The same well receives the water and then has it drawn back before disposal. The
        /// plate-draw speed is used here, rather than the reservoir speed the reservoir tests use.
        /// </summary>
        private void RunToWellPlate(Well well96)
        {
            Log.TraceInformation("Move to home and run transfer from water bottle to the well plate");

            FluidicsInstrument.MoveToHome();

            FluidicsInstrument.Transfer(_water, well96, 300 /* 30 microliters */,
                draw_speed: CavroPumpUtils.WaterBottleDrawSpeed,
                dispense_speed: CavroPumpUtils.ReservoirDispenseSpeed,
                draw_wait_time: CavroPumpUtils.WaterBottleDrawWait);

            FluidicsInstrument.Retrieve(well96, 
                volume: 300 /* 30 microliters */, 
                speed: CavroPumpUtils.WellPlateDrawSpeed);

            FluidicsInstrument.DisposeToWastePort(
                volume: 300 /* 30 microliters */, 
                dispense_speed: CavroPumpUtils.WastePortDispenseSpeed);

            // Show dialog box for configurational test completion
            ShowMessage(string.Format(CONF_TEST, well96.DisplayName), "Left Column to Well Plate Test");
            
            FluidicsInstrument.MoveToHome();
        }

        /// <summary>
        /// Accepts only index 0, and only when the layout version is not 1. Layout 1 is rejected
        /// whatever the index. A layout version other than 1 passes the first check, and index 0 is
        /// still required.
        /// </summary>
        public void RunRightReservoirTest(int reservoirId)
        {
            // Logs before the checks, so rejected calls are still traced.
            Log.TraceInformation($"Move to home and aspirated and dispensed water in reservoir {reservoirId} on right side");

            if (FluidicsInstrument.LayoutVersion == 1)
            {
                throw new ArgumentException($"Invalid reservoir={reservoirId} ");
            }

            if (reservoirId != 0)
            {
                throw new ArgumentException($"Invalid reservoir={reservoirId} ");
            }

            // Get reservoirs
            Well drawReservoir = FluidicsInstrument.ReservoirRightA1;
            Well dispenseReservoir = FluidicsInstrument.ReservoirRightB1;


            FluidicsInstrument.MoveToHome();

            // Water goes into right reservoir A1, and the same 3000 units are drawn back from
            // right reservoir B1 before going to waste. Unlike the well-plate test, no message is
            // shown.
            FluidicsInstrument.Transfer(_water, 
                                  location: drawReservoir, 
                                  volume: 3000 /* 300 microliters */,
                                  draw_speed: CavroPumpUtils.WaterBottleDrawSpeed,
                                  dispense_speed: CavroPumpUtils.ReservoirDispenseSpeed,
                                  draw_wait_time: CavroPumpUtils.ReservoirDrawWait);

            FluidicsInstrument.Retrieve(dispenseReservoir, 
                volume: 3000 /* 300 microliters */, 
                speed: CavroPumpUtils.ReservoirDrawSpeed);

            FluidicsInstrument.DisposeToWastePort(
                volume: 3000 /* 300 microliters */, 
                dispense_speed: CavroPumpUtils.WastePortDispenseSpeed);

            FluidicsInstrument.MoveToHome();
        }

        public void RunLeftReservoirTest(int reservoirId)
        {
            Log.TraceInformation($"Move to home and aspirated and dispensed water in reservoir {reservoirId} on left side");

            // Layout 1 allows indexes 0 and 1, and layout 2 allows 0 and 3. For example, layout 2
            // with index 1 throws here. Other layout versions skip both checks, but the switch
            // below still limits the index to 0, 1 or 3.
            if (FluidicsInstrument.LayoutVersion == 1 && (reservoirId != 0 && reservoirId != 1))
            {
                throw new ArgumentException($"Invalid reservoir={reservoirId} ");
            }

            if (FluidicsInstrument.LayoutVersion == 2 && (reservoirId != 0 && reservoirId != 3))
            {
               throw new ArgumentException($"Invalid reservoir={reservoirId} ");
            }

            // Get reservoirs
            Well drawReservoir;
            Well dispenseReservoir;
            // Each index pairs row A, which receives water, with row C of the same column, from
            // which it is drawn back. Index 3 selects column 4.
            switch (reservoirId)
            {
                case 0:
                    drawReservoir = FluidicsInstrument.ReservoirLeftA1;
                    dispenseReservoir = FluidicsInstrument.ReservoirLeftC1;
                    break;
                case 1:
                    drawReservoir = FluidicsInstrument.ReservoirLeftA2;
                    dispenseReservoir = FluidicsInstrument.ReservoirLeftC2;
                    break;
                case 3: // test reservoir 4. Reservoir 3 is actually blank and never used!
                    drawReservoir = FluidicsInstrument.ReservoirLeftA4;
                    dispenseReservoir = FluidicsInstrument.ReservoirLeftC4;
                    break;
                default:
                    throw new ArgumentException($"Invalid reservoir={reservoirId} ");
            }

            FluidicsInstrument.MoveToHome();

            FluidicsInstrument.Transfer(_water, 
                                  location: drawReservoir, 
                                  volume: 3000 /* 300 microliters */,
                                  draw_speed: CavroPumpUtils.WaterBottleDrawSpeed, 
                                  dispense_speed: CavroPumpUtils.ReservoirDispenseSpeed,
                                  draw_wait_time: CavroPumpUtils.ReservoirDrawWait);

            FluidicsInstrument.Retrieve(dispenseReservoir, 
                volume: 3000 /* 300 microliters */, 
                speed: CavroPumpUtils.ReservoirDrawSpeed);

            FluidicsInstrument.DisposeToWastePort(
                volume: 3000 /* 300 microliters */, 
                dispense_speed: CavroPumpUtils.WastePortDispenseSpeed);  

            FluidicsInstrument.MoveToHome();
        }

        /// <summary>
        /// Homes the instrument before shutting it down.
        /// </summary>
        public void MoveToHomeAndShutdown()
        {
            FluidicsInstrument.MoveToHome();
            FluidicsInstrument.Shutdown();
        }

        /// <summary>
        /// Does nothing when no handler is subscribed, so a run completes without any dialog.
        /// </summary>
        private void ShowMessage(string message, string title)
        {
            _showOkDialogAction?.Invoke(message, title);
        }
    }
}
