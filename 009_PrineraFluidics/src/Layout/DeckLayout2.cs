/*
 * Describes a deck arrangement with a left reservoir bank of six sites in two groups of three and
 * a right bank of two sites. The layout also has the four plate corner wells, the home location
 * and the waste port. The left bank backs the quad reservoir and the right bank backs the dual
 * reservoir. The constructor's position list feeds the base VerifyDeckLocation, while IsReservoir
 * and GetLocationsForReservoir test the same eight site names.
 */
using System;
using System.Collections.Generic;

namespace Prinera.Fluidics.Layout
{
    /// <summary>
    /// Layout of the deck for 40 uL, 150 uL and 30 uL plate.
    /// 
    /// This version includes left and right chambers for 30 uL mixing.
    /// </summary>
    public class DeckLayout2 : DeckLayout
    {
        /// <summary>
        /// Deck location keys, by reservoir for this layout.
        /// </summary>
        internal const string RESERVOIR_A1_LEFT_STR = "ReservoirL_Site_A0"; // lgtm [cs/const-is-static]
        /// <summary>
        /// L or R in a name picks the bank. Within the left bank the trailing digit picks the
        /// group, so A0, B0 and C0 form one group and A3, B3 and C3 form another.
        /// </summary>
        internal const string RESERVOIR_B1_LEFT_STR = "ReservoirL_Site_B0"; // lgtm [cs/const-is-static]
        internal const string RESERVOIR_C1_LEFT_STR = "ReservoirL_Site_C0"; // lgtm [cs/const-is-static]
        internal const string RESERVOIR_A4_LEFT_STR = "ReservoirL_Site_A3"; // lgtm [cs/const-is-static]
        internal const string RESERVOIR_B4_LEFT_STR = "ReservoirL_Site_B3"; // lgtm [cs/const-is-static]
        internal const string RESERVOIR_C4_LEFT_STR = "ReservoirL_Site_C3"; // lgtm [cs/const-is-static]
        internal const string RESERVOIR_A1_RIGHT_STR = "ReservoirR_Site_A0"; // lgtm [cs/const-is-static]
        internal const string RESERVOIR_B1_RIGHT_STR = "ReservoirR_Site_B0"; // lgtm [cs/const-is-static]

        /// <summary>
        /// Construct a new instance.
        /// </summary>
        public DeckLayout2()
        {
            // The quad reservoir starts at the first left-bank site.
            Reservoirs = new QuadReservoir(RESERVOIR_A1_LEFT_STR);
            // Unlike DeckLayout1, this layout sets a dual reservoir, starting at the first
            // right-bank site.
            DualReservoir = new DualReservoir(RESERVOIR_A1_RIGHT_STR);
            // These fourteen names are the whole set VerifyDeckLocation accepts for this layout. A
            // site left out of this list fails verification even if IsReservoir accepts it.
            m_serializableDeckPositions = new List<string>() {
                // This is the order as we access them.
                WELL_PLATE_A1_STR,          // 0
                WELL_PLATE_A12_STR,         // 1
                WELL_PLATE_H1_STR,          // 2
                WELL_PLATE_H12_STR,         // 3
                RESERVOIR_A1_LEFT_STR,      // 4
                RESERVOIR_B1_LEFT_STR,      // 5
                RESERVOIR_C1_LEFT_STR,      // 6
                RESERVOIR_A4_LEFT_STR,      // 7
                RESERVOIR_B4_LEFT_STR,      // 8
                RESERVOIR_C4_LEFT_STR,      // 9
                RESERVOIR_A1_RIGHT_STR,     // 10
                RESERVOIR_B1_RIGHT_STR,     // 11
                HOME_STR,                   // 12
                WastePort.NAME,             // 13
            };
        }

        /// <inheritdoc/>
        public override bool IsReservoir(string name)
        {
            // The eight site cases share one return. Any other string, including null, matches no
            // case and reaches the false below.
            switch (name)
            {
                case RESERVOIR_A1_LEFT_STR:
                case RESERVOIR_B1_LEFT_STR:
                case RESERVOIR_C1_LEFT_STR:
                case RESERVOIR_A4_LEFT_STR:
                case RESERVOIR_B4_LEFT_STR:
                case RESERVOIR_C4_LEFT_STR:
                case RESERVOIR_A1_RIGHT_STR:
                case RESERVOIR_B1_RIGHT_STR:
                    return true;
            }
            return false;
        }

        /// <inheritdoc/>
        public override List<string> GetLocationsForReservoir(string name)
        {
            // Returns a new list holding every site of the given site's group. For example,
            // ReservoirL_Site_C3 falls into the second left case and yields the A3, B3 and C3 left
            // names, while ReservoirR_Site_B0 yields the two right-bank names.
            switch (name)
            {
                case RESERVOIR_A1_LEFT_STR:
                case RESERVOIR_B1_LEFT_STR:
                case RESERVOIR_C1_LEFT_STR:
                    return new List<string>() { RESERVOIR_A1_LEFT_STR, RESERVOIR_B1_LEFT_STR, RESERVOIR_C1_LEFT_STR };
                case RESERVOIR_A4_LEFT_STR:
                case RESERVOIR_B4_LEFT_STR:
                case RESERVOIR_C4_LEFT_STR:
                    return new List<string>() { RESERVOIR_A4_LEFT_STR, RESERVOIR_B4_LEFT_STR, RESERVOIR_C4_LEFT_STR };
                case RESERVOIR_A1_RIGHT_STR:
                case RESERVOIR_B1_RIGHT_STR:
                    return new List<string>() { RESERVOIR_A1_RIGHT_STR, RESERVOIR_B1_RIGHT_STR };
            }
            // Reached for plate wells, the home location, the waste port or any unknown name.
            throw new System.ArgumentException(name + " is not a valid reservoir.");
        }
    }
}
