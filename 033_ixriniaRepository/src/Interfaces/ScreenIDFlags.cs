using System;

namespace ixrinia.Repository.Interfaces
{
    /// <summary>
    /// The screen ID options as seen by recognition and verification. The bits are those of
    /// <see cref="ScreenIDOptions"/>, so a stored options value casts to these flags.
    /// </summary>
    [Flags]
    public enum ScreenIDFlags : ushort
    {
        None                    = 0,
        /// <summary>Invalid screen ID: excluded from searching and verification.</summary>
        Excluded                = ScreenIDOptions.Invalid,
        NoAttrsFrom8000         = Excluded,
        /// <summary>Added form without a presentation space: nothing to match.</summary>
        Cancel                  = ScreenIDOptions.HasNoPs,
        PreserveSysReq          = Cancel,
        Verified1               = ScreenIDOptions.Verify1,
        Verified2               = ScreenIDOptions.Verify2,
        /// <summary>Window position and size are not compared.</summary>
        Trim                    = ScreenIDOptions.IgnorePos,
        WildCardDim             = Trim,
        IgnoreSize              = ScreenIDOptions.Generic,
        Continued               = ScreenIDOptions.Continue,
        Preserve                = ScreenIDOptions.Preserve,
        /// <summary>The screen may sit anywhere: the first string is searched for.</summary>
        MovingScreen            = ScreenIDOptions.Moving,
        WildCardMode            = MovingScreen,
        Use24x80                = ScreenIDOptions.Use24x80,
        MasterForm              = ScreenIDOptions.MasterForm,
        GeneratedForm           = ScreenIDOptions.GeneratedForm,
        Disabled                = ScreenIDOptions.Disabled
    }
}
