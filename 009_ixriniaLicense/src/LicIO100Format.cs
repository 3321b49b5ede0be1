namespace ixrinia.License
{
    using ixrinia.Utilities;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Struct LicIO100Format.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 25)]
    public struct LicIO100Format
    {
        // LicIO100 Format:
        // -----------------
        // SD - Component Metering Model   (2 bytes)
        // db - Compliance                 (2 bytes)  see flags below
        // dd - DefaultUsageLimit          (4 bytes)  Little Endian
        // db - LicenseTerm                (1 byte) 0 = fixed, 1 = floating
        // db - AllowLicToBeReleased       (1 byte)
        // db - VendorPassword             (10 bytes)
        // dd - GracePeriod                (4 bytes)  Little Endian
        // db - AllowDefaultUsageLimitGracePeriod (1 byte)
        //
        // APPENDIX Z LicIO100.inc
		/// <summary>
		/// The usage type
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] UsageType;
		/// <summary>
		/// The compliance
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Compliance;
		/// <summary>
		/// The default usage limit
		/// </summary>
		[Endian(Endianness.Little)]
        public int DefaultUsageLimit;
		/// <summary>
		/// The license term
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[] LicenseTerm;
		/// <summary>
		/// The allow license to be released
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[] AllowLicenseToBeReleased;
		/// <summary>
		/// The vendor password
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] VendorPassword;
		/// <summary>
		/// The grace period
		/// </summary>
		[Endian(Endianness.Little)]
        public int GracePeriod;
		/// <summary>
		/// The allow default usage limit grace period
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[] AllowDefaultUsageLimitGracePeriod;
    }

    /// <summary>
    /// Struct LicIO200Format.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 30)]
    public struct LicIO200Format
    {
        // BYTE offset Type Description
        // 0           dd   Size of the following LIO Structure (in bytes), currently 30.
		[Endian(Endianness.Little)]
        public int SizeOfStructure;

        // 4           LIO_L LIO100
        public LicIO100Format LicIO100;

        // 26      db        CountUsageAcrossLogicalPartitions   Y/N (defaults to ?N?). See Appendix ?G?.
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[] CountUsageAcrossLogicalPartitions;
    }
}
