namespace Plugin.BravoRia.Abstractions
{
    /// <summary>
    /// Wi-Fi 1, Ethernet 2 and Bluetooth 4, each under the several names the library uses.
    /// MPosConnectionBuilder builds no connection for USB or TYPE_MPOS_UNKNOWN.
    /// </summary>
    public enum MPosInterfaceType
    {
        TYPE_MPOS_UNKNOWN = 0,
        WIFI = 1,
        MPOS_INTERFACE_WIFI = WIFI,
        MPOS_IF_WIFI = WIFI,
        WiFi = WIFI,
        WLAN = WIFI,
        ETHERNET = 2,
        MPOS_INTERFACE_ETHERNET = ETHERNET,
        MPOS_IF_ETHERNET = ETHERNET,
        Ethernet = ETHERNET,
        BLUETOOTH = 4,
        MPOS_INTERFACE_BLUETOOTH = BLUETOOTH,
        MPOS_IF_BLUETOOTH = BLUETOOTH,
        Bluetooth = BLUETOOTH,
        USB = 8,
    }

    /// <summary>
    /// A printer starts in UNKNOWN (also named AUTO), which openService refuses. Native puts the
    /// frame header of getMPosHeaderData before every block the connection sends.
    /// </summary>
    public enum MPosCommandMode
    {
        UNKNOWN = 0,
        AUTO = UNKNOWN,
        Native = 1,
    }

    public enum MPosDeviceType
    {
        ReceiptPrinter = 0,
        LabelPrinter = 1,
    }

    public enum MPosAlignment
    {
        LEFT = 0,
        CENTER = 1,
        RIGHT = 2,
        MPosAlignmentLeft = LEFT,
        MPosAlignmentCenter = CENTER,
        MPosAlignmentRight = RIGHT,
    }

    public enum MPosFontType
    {
        ANK_FONTA = 0,
        ANK_FONTB = 1,
        CHINESE_SIMPLE = 2,
    }

    public enum MPosFontUnderline
    {
        NORMAL = 1,
        DOUBLE = 2,
    }

    /// <summary>
    /// Character code tables of the receipt printer. A member is the Windows code page number
    /// that Encoding.GetEncoding takes for it; a table with no such code page holds its printer
    /// table number negated. setCharacterset maps each member to the printer's table number.
    /// </summary>
    public enum MPosCodePage
    {
        PC437 = 437,
        PC932 = 932,
        PC850 = 850,
        PC860 = 860,
        PC863 = 863,
        PC865 = 865,
        WPC1252 = 1252,
        PC866 = 866,
        PC852 = 852,
        SPC858 = 858,
        PC862 = 862,
        ARABIC = 864,
        THAI42 = -23,
        WPC1253 = 1253,
        WPC1254 = 1254,
        WPC1257 = 1257,
        FARSI = -27,
        WPC1251 = 1251,
        PC737 = 737,
        WPC775 = 775,
        THAI14 = -31,
        HEBREW = 28598,
        WPC1255 = 1255,
        WPC1256 = 1256,
        PC855 = 855,
        PC857 = 857,
        IBMCKU2 = 20880,
        IRVUSA = 20105,
        WPC1256_2 = -40,
        WPC1258 = 1258,
        KHMERCAMBODIA = -42,
        WPC1250 = 1250,
        ISO88605T = 28596,
        GBK24 = -49,
        GBK27 = -50,
        GBK31 = -51,
    }

    /// <summary>
    /// International character sets, the n of ESC R n.
    /// </summary>
    public enum MPosICS
    {
        MPOS_ICS_USA = 0,
        MPOS_ICS_FRANCE = 1,
        MPOS_ICS_GERMANY = 2,
        MPOS_ICS_UK = 3,
        MPOS_ICS_DENMARK1 = 4,
        MPOS_ICS_SWEDEN = 5,
        MPOS_ICS_ITALY = 6,
        MPOS_ICS_SPAIN = 7,
        MPOS_ICS_JAPAN = 8,
        MPOS_ICS_NORWAY = 9,
        MPOS_ICS_DENMARK2 = 10,
        MPOS_ICS_SPAIN2 = 11,
        MPOS_ICS_LATIN = 12,
        MPOS_ICS_KOREA = 13,
        MPOS_LABELICS_USA1ALT = MPOS_ICS_USA,
    }

    public enum MPosPageMode
    {
        MPOS_PAGEMODE_OUT = 0,
        MPOS_PAGEMODE_IN = 1,
    }

    public enum MPosTransactionMode
    {
        MPOS_TRANSACTION_OUT = 0,
        MPOS_TRANSACTION_IN = 1,
    }

    public enum MPosPageModeDirection
    {
        LEFT_TO_RIGHT = 0,
        BOTTOM_TO_TOP = 1,
        RIGHT_TO_LEFT = 2,
        TOP_TO_BOTTOM = 3,
    }

    /// <summary>
    /// The n of GS H n.
    /// </summary>
    public enum MPosBarcodeTextPosition
    {
        HRI_NOT_PRINTED = 0,
        HRI_ABOVE_BARCODE = 1,
        HRI_BELOW_BARCODE = 2,
        HRI_ABOVE_AND_BELOW_BARCODE = 3,
    }

    public enum MPos1dCodeType
    {
        UPCE_A = 0,
        UPCE = 1,
        EAN13 = 2,
        EAN8 = 3,
        CODE39 = 4,
        ITF = 5,
        CODABAR = 6,
        CODE93 = 7,
        CODE128 = 8,
    }

    public enum MPos2dCodeType
    {
        PDF_417_NORMAL = 0,
        PDF_417_TRUNCATED = 1,
        QR_CODE_MODEL1 = 2,
        QR_CODE_MODEL2 = 3,
    }

    public enum MPosQRCodeECCLevel
    {
        L = 0,
        M = 1,
        Q = 2,
        H = 3,
    }

    public enum MPosPDF417ECCLevel
    {
        EccLevel0 = 0,
        EccLevel1 = 1,
        EccLevel2 = 2,
        EccLevel3 = 3,
        EccLevel4 = 4,
        EccLevel5 = 5,
        EccLevel6 = 6,
        EccLevel7 = 7,
        EccLevel8 = 8,
    }
}
