/*
 * Base for plates that builds a rows-by-columns grid of Well objects once, in its constructor.
 * GetWell hands back those same instances. Each well is named from the plate's Name, a shared
 * prefix and its position.
 */
namespace Prinera.Fluidics
{
    public abstract class PlateBase
    {
        private Well[,] m_wells;
        private string m_name;

        protected PlateBase(string plateName, string wellPrefix, int rows, int cols, WellType type)
        {
            // Name must be set before InitWells, because each Well is named from it.
            Name = plateName;
            InitWells(wellPrefix, rows, cols, type);
        }

        public string Name
        {
            get { return m_name; }
            private set { m_name = value; }
        }

        public Well GetWell(int row, int column)
        {
            return m_wells[row, column];
        }

        private void InitWells(string wellPrefix, int rows, int cols, WellType type)
        {
            m_wells = new Well[rows, cols];

            for (int row = 0; row < rows; row++)
            {
                for (int col = 0; col < cols; col++)
                {
                    m_wells[row, col] = new Well(Name, wellPrefix, row, col, type);
                }
            }
        }
    }
}
