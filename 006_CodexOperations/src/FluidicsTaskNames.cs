namespace CodexOperations
{
    /// <summary>
    /// Names and descriptions of the protein (layout 2) fluidics steps, as shown in the run log and task list.
    /// </summary>
    public static class FluidicsTaskNames
    {
        /// <summary>Part of the name of every reservoir well (see <see cref="Codex.RESERVOIR_WELL_NAME"/>).</summary>
        public const string RESERVOIR_IDENTIFIER = Codex.RESERVOIR_WELL_NAME;

        public const string PRIME_BOTTLE_LINE_NAME = "PrimeBottleLine";
        public const string PRIME_BOTTLE_LINE_DESC = "Primes the cannula line with buffer to the waste port";
        public const string PRIME_CAB1_LINE_NAME = "PrimeCAB1Line";
        public const string PRIME_LINE_CAB1_DESC = "Primes the CAB1 line to the waste port";
        public const string PRIME_CAB2_LINE_NAME = "PrimeCAB2Line";
        public const string PRIME_LINE_CAB2_DESC = "Primes the CAB2 line to the waste port";

        public const string TRANSFER_CAB1_LEFT_RESERVOIR_NAME = "TransferCAB1ToLeftReservoir";
        public const string TRANSFER_CAB1_LEFT_RESERVOIR_DESC = "Moves CAB1 from its bottle to the left reservoir";
        public const string TRANSFER_CAB1_PRIME_NAME = "PrimeSampleLineWithCAB1";
        public const string TRANSFER_CAB1_PRIME_DESC = "Primes the sample line with CAB1";

        public const string TRANSFER_REPORTER_PLATE_NAME = "TransferReporterFromPlate";
        public const string TRANSFER_REPORTER_PLATE_DESC = "Moves the reporter mix from the plate well to the sample";
        public const string TRANSFER_REPORTER_RES_NAME = "MixReporterWithReservoir";
        public const string TRANSFER_REPORTER_RES_DESC = "Mixes the reporter on the sample with the reservoir contents";
        public const string TRANSFER_REPORTER_SAMPLE_NAME = "DeliverReporterToSample";
        public const string TRANSFER_REPORTER_SAMPLE_DESC = "Pushes reservoir contents over the sample to deliver the reporter";
        public const string RESERVOIR_WITHDRAW_NAME = "WithdrawReservoir";
        public const string RESERVOIR_WITHDRAW_DESC = "Withdraws the reservoir contents to the waste port";

        public const string DRAW_RES_PRE_CAB1_NAME = "DrawReservoirBeforeCAB1Wash";
        public const string DRAW_RES_PRE_CAB1_DESC = "Draws from the reservoir before the CAB1 wash";
        public const string TRANSFER_WASH_CAB1_NAME = "WashSampleWithCAB1";
        public const string TRANSFER_WASH_CAB1_DESC = "Washes the sample with CAB1";
        public const string TRANSFER_WASH_BUFFER_NAME = "WashSampleWithBuffer";
        public const string TRANSFER_WASH_BUFFER_DESC = "Washes the sample with buffer";

        public const string TRANSFER_CAB2_NAME = "TransferCAB2ToSample";
        public const string TRANSFER_CAB2_DESC = "Dispenses CAB2 over the sample in steps with incubations";
        public const string TRANSFER_DYE_WASH_NAME = "DyeWash";
        public const string TRANSFER_DYE_WASH_DESC = "Washes the dye off the sample with buffer";
        public const string TRANSFER_DEHYBE_WITHDRAW_NAME = "DehybridizationCAB1Wash";
        public const string TRANSFER_DEHYBE_WITHDRAW_DESC = "Washes the sample with CAB1 after dehybridization";

        public const string FINAL_WITHDRAW_NAME = "EmptyReservoir";
        /// <summary>{0} volume, {1} unit, {2} reservoir well display name.</summary>
        public const string FINAL_WITHDRAW_DESC_FMT = "Withdraw {0} {1} from {2}";

        public const string CANNULA_WASH_NAME = "DeionizedWaterWash";
        public const string CANNULA_WASH_DESC = "Washes the cannula line with deionized water to the waste port";
        public const string CARRIER_WASH_NAME = "WasherWater";
        public const string CARRIER_WASH_DESC = "Washes the sample carrier with deionized water";
    }
}
