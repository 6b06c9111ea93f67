/*
 * Describes one deck arrangement: four plate corner wells, six reservoir sites in two groups of
 * three, a home location and the waste port. The constructor fills the position list that the base
 * VerifyDeckLocation checks names against. IsReservoir and GetLocationsForReservoir test the same
 * six site names, so a new site must be added in all three places.
 */
using System;
using System.Collections.Generic;

namespace Prinera.Fluidics.Layout
{
    /// <summary>
    /// Layout of the deck for 40 uL, 150 uL and 30 uL plate.
    /// 
    /// Original layout.
    /// </summary>
    public class DeckLayout1 : DeckLayout
    {
        /// <summary>
        /// Deck location keys, by reservoir for this layout.
        /// </summary>
        internal const string RESERVOIR_A1_STR = "Reservoir_Site_A0"; // lgtm [cs/const-is-static]
        /// <summary>
        /// Sites that share a trailing digit form one group in GetLocationsForReservoir: A0, B0 and
        /// C0 together, and A1, B1 and C1 together.
        /// </summary>
        internal const string RESERVOIR_B1_STR = "Reservoir_Site_B0"; // lgtm [cs/const-is-static]
        internal const string RESERVOIR_C1_STR = "Reservoir_Site_C0"; // lgtm [cs/const-is-static]
        internal const string RESERVOIR_A2_STR = "Reservoir_Site_A1"; // lgtm [cs/const-is-static]
        internal const string RESERVOIR_B2_STR = "Reservoir_Site_B1"; // lgtm [cs/const-is-static]
        internal const string RESERVOIR_C2_STR = "Reservoir_Site_C1"; // lgtm [cs/const-is-static]

        /// <summary>
        /// Construct a new instance.
        /// </summary>
        public DeckLayout1()
        {
            Reservoirs = new QuadReservoir(RESERVOIR_A1_STR);
            // This layout has no dual reservoir, so anything that reads DualReservoir on it gets
            // null.
            DualReservoir = null;
            // Only names in this list pass VerifyDeckLocation. A well name other than the four
            // corners, such as Plate_Well_B3, is rejected.
            m_serializableDeckPositions = new List<string>() {
                // This is the order as we access them.
                WELL_PLATE_A1_STR,          // 0
                WELL_PLATE_A12_STR,         // 1
                WELL_PLATE_H1_STR,          // 2
                WELL_PLATE_H12_STR,         // 3
                RESERVOIR_A1_STR,           // 4
                RESERVOIR_B1_STR,          // 5
                RESERVOIR_C1_STR,           // 6
                RESERVOIR_A2_STR,           // 7
                RESERVOIR_B2_STR,          // 8
                RESERVOIR_C2_STR,           // 9
                HOME_STR,                   // 10
                WastePort.NAME,             // 11
            };
        }

        /// <inheritdoc/>
        public override bool IsReservoir(string name)
        {
            // Plate corners, the home location, the waste port, unknown names and null all fall
            // through to false.
            if (name == RESERVOIR_A1_STR || name == RESERVOIR_B1_STR || name == RESERVOIR_C1_STR
                || name == RESERVOIR_A2_STR || name == RESERVOIR_B2_STR || name == RESERVOIR_C2_STR)
                return true;
            return false;
        }

        /// <inheritdoc/>
        public override List<string> GetLocationsForReservoir(string name)
        {
            // Each call returns a new list holding the whole group, so asking for
            // Reservoir_Site_B1 yields the three names ending in 1. A name that is not one of the
            // six sites throws.
            if (name == RESERVOIR_A1_STR || name == RESERVOIR_B1_STR || name == RESERVOIR_C1_STR)
                return new List<string>() { RESERVOIR_A1_STR, RESERVOIR_B1_STR, RESERVOIR_C1_STR };
            else if (name == RESERVOIR_A2_STR || name == RESERVOIR_B2_STR || name == RESERVOIR_C2_STR)
                return new List<string>() { RESERVOIR_A2_STR, RESERVOIR_B2_STR, RESERVOIR_C2_STR };
            else
                throw new System.ArgumentException(name + " is not a valid reservoir.");
        }
    }
}
