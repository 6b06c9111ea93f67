/*
 * Groups a cell's Nucleus, Membrane and Cyto compartments as settable properties.
 */
namespace Mango.Data
{
    public class Cell
    {
        public CellCompartment Nucleus { get; set; }
        public CellCompartment Membrane { get; set; }
        public CellCompartment Cyto { get; set; }
    }
}
