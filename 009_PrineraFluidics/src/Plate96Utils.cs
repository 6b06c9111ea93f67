using System;

namespace Prinera.Fluidics
{
    public class Plate96Utils
    {
        /// <summary>
        /// Accepts only wells whose Name contains the plate's "Plate_Well". Returns a 1-based column name, so
        /// row 0, col 0 gives "A1".
        /// </summary>
        public static string GetPlate96WellName(Well plateWell) {
            if (!plateWell.Name.Contains(Layout.DeckLayout.PLATE_WELL_STR)) {
                throw new ArgumentException("Well is not on Plate96");
            }
            string rowName = Well.RowName(plateWell.Row, WellType.SLAS96);
            return string.Format("{0}{1}", rowName, plateWell.Col + 1);

        }

        /// <summary>
        /// Parses names like "B7" into row 1, col 6. Only the first character is read as the row,
        /// and a bad number throws from int.Parse.
        /// </summary>
        public static Well GetWellFromName(string wellName) {
            int row = ((byte)wellName[0]) - ((byte)'A');
            int col = int.Parse(wellName.Substring(1)) - 1;
            Plate96 plate96 = new Plate96();
            // Builds a new plate on each call, so the Well returned is a separate instance from
            // the instrument's plate.
            return plate96.GetWell(row, col);
        }
    }
}
