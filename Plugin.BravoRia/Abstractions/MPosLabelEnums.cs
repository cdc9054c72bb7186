namespace Plugin.BravoRia.Abstractions
{
    // The values of the label enums are what the label commands take; a char enum holds the
    // command letter.

    /// <summary>
    /// Text code pages of the label printer; each member is its Windows code page number.
    /// </summary>
    public enum MPosLabelCodePage
    {
        MPOS_LABELCCP_437 = 437,
        MPOS_LABELCCP_737 = 737,
        MPOS_LABELCCP_775 = 775,
        MPOS_LABELCCP_850 = 850,
        MPOS_LABELCCP_852 = 852,
        MPOS_LABELCCP_855 = 855,
        MPOS_LABELCCP_857 = 857,
        MPOS_LABELCCP_858 = 858,
        MPOS_LABELCCP_860 = 860,
        MPOS_LABELCCP_862 = 862,
        MPOS_LABELCCP_863 = 863,
        MPOS_LABELCCP_864 = 864,
        MPOS_LABELCCP_865 = 865,
        MPOS_LABELCCP_866 = 866,
        MPOS_LABELCCP_1250 = 1250,
        MPOS_LABELCCP_1251 = 1251,
        MPOS_LABELCCP_1252 = 1252,
        MPOS_LABELCCP_1253 = 1253,
        MPOS_LABELCCP_1254 = 1254,
        MPOS_LABELCCP_1255 = 1255,
        MPOS_LABELCCP_1257 = 1257,
    }

    public enum MPosLabelRotation
    {
        MPOS_LABEL_ROTATION_0 = 0,
        MPOS_LABEL_ROTATION_90 = 1,
        MPOS_LABEL_ROTATION_180 = 2,
        MPOS_LABEL_ROTATION_270 = 3,
    }

    /// <summary>
    /// Where the human readable text of a barcode goes, and in which font.
    /// </summary>
    public enum MPosLabelHRI
    {
        MPOS_LABEL_HRI_NOT_PRINT = 0,
        MPOS_LABEL_HRI_FONTA_ABOVE = 1,
        MPOS_LABEL_HRI_FONTA_BELOW = 2,
        MPOS_LABEL_HRI_FONTB_ABOVE = 3,
        MPOS_LABEL_HRI_FONTB_BELOW = 4,
        MPOS_LABEL_HRI_FONTC_ABOVE = 5,
        MPOS_LABEL_HRI_FONTC_BELOW = 6,
        MPOS_LABEL_HRI_ABOVE = 7,
        MPOS_LABEL_HRI_BELOW = 8,
    }

    public enum MPosLabelRSSType
    {
        MPOS_LABEL_RSS_14 = 1,
        MPOS_LABEL_RSS_14_TRUNCATED = 2,
        MPOS_LABEL_RSS_14_STACKED = 3,
        MPOS_LABEL_RSS_14_STACKED_OMNIDIRECTIONAL = 4,
        MPOS_LABEL_RSS_LIMITED = 5,
        MPOS_LABEL_RSS_EXPANDED = 6,
    }

    public enum MPosLabelCodaBlockMode
    {
        MPOS_LABEL_CODABLOCK_MODE_A = 'A',
        MPOS_LABEL_CODABLOCK_MODE_E = 'E',
        MPOS_LABEL_CODABLOCK_MODE_F = 'F',
    }

    public enum MPosLabelCheckDigitSelection
    {
        MPOS_LABEL_CHECKDIGIT_NONE = 0,
        MPOS_LABEL_CHECKDIGIT_1MOD10 = 1,
        MPOS_LABEL_CHECKDIGIT_2MOD10 = 2,
        MPOS_LABEL_CHECKDIGIT_1MOD11_1MOD10 = 3,
    }

    public enum MPosLabelMediaType
    {
        MPOS_LABEL_MEDIA_TYPE_GAP = 'G',
        MPOS_LABEL_MEDIA_TYPE_CONTINUOUS = 'C',
        MPOS_LABEL_MEDIA_TYPE_BLACKMARK = 'B',
    }

    public enum MPosLabelOrientation
    {
        MPOS_LABEL_PRINTING_DIRECTION_TOP = 'T',
        MPOS_LABEL_PRINTING_DIRECTION_BOTTOM = 'B',
    }

    public enum MPosLabelCircle
    {
        MPOS_LABEL_CIRCLE_SIZE1 = 1,
        MPOS_LABEL_CIRCLE_SIZE2 = 2,
        MPOS_LABEL_CIRCLE_SIZE3 = 3,
        MPOS_LABEL_CIRCLE_SIZE4 = 4,
        MPOS_LABEL_CIRCLE_SIZE5 = 5,
        MPOS_LABEL_CIRCLE_SIZE6 = 6,
    }

    /// <summary>
    /// The drawBlock options: D E O draw without a thickness, B S with one, C clears.
    /// </summary>
    public enum MPosLabelBlock
    {
        MPOS_LABEL_BLOCK_DRAW = 'D',
        MPOS_LABEL_BLOCK_EXCLUSIVE_OR = 'E',
        MPOS_LABEL_BLOCK_OR = 'O',
        MPOS_LABEL_BLOCK_BOX = 'B',
        MPOS_LABEL_BLOCK_SLOPE = 'S',
        MPOS_LABEL_BLOCK_CLEAR = 'C',
    }

    public enum MPosLabelMaxicodeMode
    {
        MPOS_LABEL_MAXICODE_MODE2 = 2,
        MPOS_LABEL_MAXICODE_MODE3 = 3,
        MPOS_LABEL_MAXICODE_MODE4 = 4,
    }

    public enum MPosLabelPrintingType
    {
        MPOS_LABEL_PRINTING_TYPE_DIRECT_THERMAL = 'd',
        MPOS_LABEL_PRINTING_TYPE_THERMAL_TRANSFER = 't',
    }

    /// <summary>
    /// Indexes of drawBarcodeITF's parameter checks.
    /// </summary>
    public enum Param
    {
        checkDigitSelection = 0,
        rotation = 1,
        hri = 2,
    }
}
