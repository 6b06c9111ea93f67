namespace Scanner.Data
{
    public static class ProgressUnits
    {
        // busy bar increments
        public static int
            TOTAL = 40,
            CARRIER_OVERVIEW = 6,
            LABEL_OVERVIEW = 2, //scan the label and produce barcode reading 1
            BF_OVERVIEW = CARRIER_OVERVIEW - LABEL_OVERVIEW, //barcode reading 2 and stitch
            WHOLE_SLIDE_SCAN = TOTAL - CARRIER_OVERVIEW,
            SCAN_HSO = 4,
            SCAN_FOCUS_MAP = 8,
            MSI_HSO = 4,
            MSI_ACQUISITION = TOTAL - CARRIER_OVERVIEW - MSI_HSO,
            DEFAULT_PROGRESS = 1;
    }
}
