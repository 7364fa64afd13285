namespace Agilent.Cdf.Api.Security
{
    /// <summary>
    /// Identifies a secure stream. The twelve streams hold the values 0..11; the later names are
    /// aliases of those streams (the ATS names of the primaries and their mirrors).
    /// </summary>
    public enum SecureStreamId
    {
        Common = 0,
        Crypto = 1,
        Cal = 2,
        InstrSpecific = 3,
        Scratch1Pad = 4,
        Scratch2Pad = 5,
        CommonMirror = 6,
        CryptoMirror = 7,
        CalMirror = 8,
        InstrSpecificMirror = 9,
        ScratchPad1Mirror = 10,
        ScratchPad2Mirror = 11,

        IDCommon = Common,
        Ats = Crypto,
        Mirror0 = CryptoMirror,
        SelfComplianceTest = Cal,
        Mirror1 = CalMirror,
        AtsTransplant = InstrSpecific,
        Mirror2 = InstrSpecificMirror,
        Expansion1 = Scratch1Pad,
        Mirror3 = ScratchPad1Mirror,
        Expansion2 = Scratch2Pad,
        Mirror4 = ScratchPad2Mirror
    }
}
