using Prinera.Fluidics;
using Mango.Serialization;
using Mango.Data;
using Location = Prinera.Fluidics.Location;
using FenteRia;

namespace CodexOperations
{
    /// <summary>
    /// Interface for parents that create and execute a FluidicsTask.
    /// </summary>
    /// <remarks>
    /// Necessary because even though IFluidicsTask (implemented by AbstractFluidicsTask)
    /// is serializable, some information needs to be added such as the CancelToken and MaxTime
    /// after a serialized object is created.
    /// </remarks>
    public interface IFluidicsTask : IInstrumentTask, IHaveNewsAndDetails, IHaveTaskDescription, IMangoSerializable
    {
        /// <summary>
        /// Gets or sets the FluidicsInstrument.
        /// </summary>
        /// <value>The FluidicsInstrument.</value>
        IInstrument FluidicsInstrument { set; }

        /// <summary>
        /// The amount which will be drawn from the location, in microliters.
        /// </summary>
        int MicroLitersToDraw(Location loc);

        /// <summary>
        /// The amount which will be dispensed to the location, in microliters.
        /// </summary>
        int MicroLitersToDispense(Location loc);

        /// <summary>
        /// The amount of waste produced, in microliters.
        /// </summary>
        int MicroLitersWasteProduced();

        /// <summary>
        /// Reservoir numbers skip 2; only 0, 1 and 3 have draw and dispense totals here.
        /// </summary>
        int Reservoir0DrawUl();

        int Reservoir1DrawUl();

        int Reservoir3DrawUl();

        int Reservoir0DispenseUl();

        int Reservoir1DispenseUl();

        int Reservoir3DispenseUl();

        /// <summary>
        /// Total drawn from the given plate well, in microliters.
        /// </summary>
        int PlateWellDrawUl(Well plateWell);

        /// <summary>
        /// Gets the microliter to be taken out of the Right Reservoir.
        /// </summary>
        int RightReservoir0DrawUl();
    }

}
