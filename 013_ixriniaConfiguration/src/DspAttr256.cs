/*
 * Supplies a fixed table of default display attributes, one DSPDEFAULT entry per screen element,
 * and finishes that table once when the type is loaded. Each entry is built from a name resource
 * id, a font resource id or zero, sixteen color values, a DisplayCategory and DisplayAttributeFlag
 * bits, with empty strings as placeholders. The static constructor then walks the table in place.
 * It loads every entry's name and, for a positive font id, a font string prefixed with "8.".
 * Static field initializers run before the static constructor body, and that body runs before the
 * class is first used, so readers of Defaults see the loaded text.
 */
using ixrinia.Utilities;
using ixrinia.Resources;

namespace ixrinia.Configuration
{
    /// <summary>
    /// Carries no instance state; it offers only the static Defaults table and the static
    /// constructor that completes it. DF_LINKFONT appears only on the five entries whose category
    /// is not BACKGROUND: UNKNOWNSTATIC, FIXEDSTATIC and the three GRIDTITLE rows, all of which
    /// also carry DF_STD. DF_DEFBKGND appears only together with BACKGROUND and DF_STD, and
    /// DF_USEFONT only together with DF_USEFCLR. The first entry alone uses DF_USEBCLR, and
    /// DF_FIXEDFONT appears only on the FIXED_ENTRY row. Entries that set DF_USEFCLR or DF_USEBCLR
    /// carry no DF_STD, and the OIA row carries DF_STD alone.
    /// </summary>
    public class DspAttr256
    {
        /// <summary>
        /// Built by the field initializer before the static constructor runs, so at that point each
        /// entry has its ids, colors, category and flags but not its loaded name or font text.
        /// Every color list holds sixteen values in two groups of eight. The first eight are
        /// ConvertToCOLORREF results (mostly 255,204,153 or 255,255,204), LookColor.FromIndex(15)
        /// values or a leading hex literal, while the last eight are mostly hex literals.
        /// UNKNOWN_PROTECTED and FIXED_PROTECTED differ from their unprotected rows only in that
        /// second group. The first entry passes a literal 0 font id; all others pass a Strings font
        /// id.
        /// </summary>
        internal static DSPDEFAULT[] Defaults = new DSPDEFAULT[]
        {
            	//IDS_DSP_DEFAULT
				new DSPDEFAULT("", Strings.IDS_DSP_DEFAULT, "", 0, new uint[] {
        				0x00ffffff,	    LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), 0x00000000,0x00000000, 0x00000000, 0x00000000, 0x00000000,
    					0x00000000, 0x00000000, 0x00000000 },
					/* aiUsObjClr[DSPT_BGNDCLR] */	DisplayCategory.BACKGROUND,
					/* dwAttr */ DisplayAttributeFlag.DF_USEBCLR),

				//IDS_DSP_BACKGROUND						IDS_FONT_ALL_ENTRY
				new DSPDEFAULT("", Strings.IDS_DSP_BACKGROUND, "", Strings.IDS_FONT_ALL_ENTRY,	new uint[] {
				        0x00ffffff,	    LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
					    LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
      					LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
				        LookColor.ConvertToCOLORREF(255,204,153), 0x00000000,0x00660000, 0x00000000, 0x00660000, 0x00000066,
    					0x00660066, 0x00660000, 0x00660000 },
					/* aiUsObjClr[DSPT_BGNDCLR] */	DisplayCategory.BACKGROUND,
					/* dwAttr */ DisplayAttributeFlag.DF_DEFBKGND | DisplayAttributeFlag.DF_STD),

				//IDS_DSP_UNKNOWN_STATIC					IDS_FONT_ALL_ENTRY
				new DSPDEFAULT("", Strings.IDS_DSP_UNKNOWN_STATIC, "", Strings.IDS_FONT_ALL_ENTRY,	new uint[] {
				        0x00ffffff,	    LookColor.ConvertToCOLORREF(255,255,204), LookColor.ConvertToCOLORREF(255,255,204),
				        LookColor.ConvertToCOLORREF(255,255,204), LookColor.ConvertToCOLORREF(255,255,204),
				        LookColor.ConvertToCOLORREF(255,255,204), LookColor.ConvertToCOLORREF(255,255,204),
				        LookColor.ConvertToCOLORREF(255,255,204), 0x00000000,0x00660000, 0x00000000, 0x00660000, 0x00000066,
    					0x00660066, 0x00660000, 0x00660000 },
					/* aiUsObjClr[DSPT_BGNDCLR] */	DisplayCategory.UNKNOWNSTATIC,
					/* dwAttr */ DisplayAttributeFlag.DF_LINKFONT | DisplayAttributeFlag.DF_ENTRY | DisplayAttributeFlag.DF_STD),

				//IDS_DSP_FIXED_ENTRY					    IDS_FONT_DEF_ENTRY
				new DSPDEFAULT("", Strings.IDS_DSP_FIXED_ENTRY, "", Strings.IDS_FONT_DEF_ENTRY, new uint[] {
				        0x00ffffff,	    LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
					    LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
      						LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
					    LookColor.ConvertToCOLORREF(255,204,153), 0x00000000,0x00660000, 0x00000000, 0x00660000, 0x00000066,
    					0x00660066, 0x00660000, 0x00660000 },
					/* aiUsObjClr[DSPT_BGNDCLR] */	DisplayCategory.BACKGROUND,
					/* dwAttr */ DisplayAttributeFlag.DF_DEFBKGND | DisplayAttributeFlag.DF_FIXEDFONT | DisplayAttributeFlag.DF_STD),

				//IDS_DSP_FIXED_STATIC					IDS_FONT_DEF_ENTRY
				new DSPDEFAULT("", Strings.IDS_DSP_FIXED_STATIC, "", Strings.IDS_FONT_DEF_ENTRY,	new uint[] {
				        0x00ffffff,	    LookColor.ConvertToCOLORREF(255,255,204), LookColor.ConvertToCOLORREF(255,255,204),
					    LookColor.ConvertToCOLORREF(255,255,204), LookColor.ConvertToCOLORREF(255,255,204),
      						LookColor.ConvertToCOLORREF(255,255,204), LookColor.ConvertToCOLORREF(255,255,204),
					    LookColor.ConvertToCOLORREF(255,255,204), 0x00000000,0x00660000, 0x00000000, 0x00660000, 0x00000066,
    					0x00660066, 0x00660000, 0x00660000 },
					/* aiUsObjClr[DSPT_BGNDCLR] */	DisplayCategory.FIXEDSTATIC,
					/* dwAttr */ DisplayAttributeFlag.DF_LINKFONT | DisplayAttributeFlag.DF_ENTRY | DisplayAttributeFlag.DF_STD),

				//IDS_DSP_UNKNOWN_UNPROTECTED	    		IDS_FONT_ALL_ENTRY
				new DSPDEFAULT("", Strings.IDS_DSP_UNKNOWN_UNPROTECTED, "", Strings.IDS_FONT_ALL_ENTRY,	new uint[] {
			    		0x00ffffff,	    LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153),0x00000000,0x00660000, 0x00000000, 0x00660000, 0x00000066,
    					0x00660066, 0x00660000, 0x00660000 },
					/* aiUsObjClr[DSPT_BGNDCLR] */ DisplayCategory.BACKGROUND ,
					/* dwAttr */ DisplayAttributeFlag.DF_DEFBKGND | DisplayAttributeFlag.DF_STD),

			    //IDS_DSP_UNKNOWN_PROTECTED				IDS_FONT_ALL_ENTRY
				new DSPDEFAULT("", Strings.IDS_DSP_UNKNOWN_PROTECTED, "", Strings.IDS_FONT_ALL_ENTRY,	new uint[] {
        				0x00ffffff,	    LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), 0x00660000,0x00000000, 0x00660000, 0x00000000, 0x00000066,
    					0x00660066, 0x00000000, 0x00000000 },
					/* aiUsObjClr[DSPT_BGNDCLR] */ DisplayCategory.BACKGROUND ,
					/* dwAttr */ DisplayAttributeFlag.DF_DEFBKGND | DisplayAttributeFlag.DF_STD),

				//IDS_DSP_FIXED_UNPROTECTED				IDS_FONT_ALL_ENTRY
				new DSPDEFAULT("", Strings.IDS_DSP_FIXED_UNPROTECTED, "", Strings.IDS_FONT_ALL_ENTRY,	new uint[] {
			    		0x00ffffff,	    LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), 0x00000000,0x00660000, 0x00000000, 0x00660000, 0x00000066,
    					0x00660066, 0x00660000, 0x00660000 },
					/* aiUsObjClr[DSPT_BGNDCLR] */ DisplayCategory.BACKGROUND ,
					/* dwAttr */ DisplayAttributeFlag.DF_DEFBKGND | DisplayAttributeFlag.DF_STD),

				//IDS_DSP_FIXED_PROTECTED				IDS_FONT_ALL_ENTRY
				new DSPDEFAULT("", Strings.IDS_DSP_FIXED_PROTECTED, "", Strings.IDS_FONT_ALL_ENTRY,	new uint[] {
			    		0x00ffffff,	    LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), 0x00660000,0x00000000, 0x00660000, 0x00000000, 0x00000066,
    					0x00660066, 0x00000000, 0x00000000 },
					/* aiUsObjClr[DSPT_BGNDCLR] */ DisplayCategory.BACKGROUND ,
					/* dwAttr */ DisplayAttributeFlag.DF_DEFBKGND | DisplayAttributeFlag.DF_STD),

				//IDS_DSP_UNKNOWN_PROTECTED_NONNUMERIC	IDS_FONT_ALL_ENTRY
				new DSPDEFAULT("", Strings.IDS_DSP_UNKNOWN_PROTECTED_NONNUMERIC, "", Strings.IDS_FONT_ALL_ENTRY,	new uint[] {
        				0x00ffffff,	    LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), 0x00000000,0x00660000, 0x00000000, 0x00660000, 0x00000066,
    					0x00660066, 0x00660000, 0x00660000  },
					/* aiUsObjClr[DSPT_BGNDCLR] */ DisplayCategory.BACKGROUND ,
					/* dwAttr */ DisplayAttributeFlag.DF_DEFBKGND | DisplayAttributeFlag.DF_STD),

				//IDS_DSP_FIXED_PROTECTED_NONNUMERIC	IDS_FONT_ALL_ENTRY
				new DSPDEFAULT("", Strings.IDS_DSP_FIXED_PROTECTED_NONNUMERIC, "", Strings.IDS_FONT_ALL_ENTRY,	new uint[] {
			    		0x00ffffff,	    LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), 0x00000000,0x00660000, 0x00000000, 0x00660000, 0x00000066,
    					0x00660066, 0x00660000, 0x00660000 },
					/* aiUsObjClr[DSPT_BGNDCLR] */ DisplayCategory.BACKGROUND ,
					/* dwAttr */ DisplayAttributeFlag.DF_DEFBKGND | DisplayAttributeFlag.DF_STD),

				//IDS_DSP_FIELD_HIGHLIGHT				IDS_FONT_ALL_STATIC
				new DSPDEFAULT("", Strings.IDS_DSP_FIELD_HIGHLIGHT, "", Strings.IDS_FONT_ALL_STATIC, new uint[] {
			    		0x00ffffff,	    LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153),	0x00c00000, 0x00c00000, 0x00c00000, 0x00c00000, 0x00c00000,
    					0x00c00000, 0x00c00000, 0x00c00000 },
					/* aiUsObjClr[DSPT_BGNDCLR] */	DisplayCategory.BACKGROUND ,
					/* dwAttr */ DisplayAttributeFlag.DF_DEFBKGND | DisplayAttributeFlag.DF_STD),

				//IDS_DSP_FIELD_HIGHLIGHT_STATIC		IDS_FONT_ALL_ENTRY
				new DSPDEFAULT("", Strings.IDS_DSP_FIELD_HIGHLIGHT_STATIC, "", Strings.IDS_FONT_ALL_ENTRY, new uint[] {
			    		0x00ffffff,	    LookColor.ConvertToCOLORREF(255,255,204), LookColor.ConvertToCOLORREF(255,255,204),
    					LookColor.ConvertToCOLORREF(255,255,204), LookColor.ConvertToCOLORREF(255,255,204),
    					LookColor.ConvertToCOLORREF(255,255,204), LookColor.ConvertToCOLORREF(255,255,204),
    					LookColor.ConvertToCOLORREF(255,255,204),0x00000000,0x00660000, 0x00000000, 0x00660000, 0x00000066,
    					0x00660066, 0x00660000,0x00660000 },
					/* aiUsObjClr[DSPT_BGNDCLR] */	DisplayCategory.BACKGROUND ,
					/* dwAttr */ DisplayAttributeFlag.DF_ENTRY | DisplayAttributeFlag.DF_STD),

				//IDS_DSP_FIELD_HIGHLIGHT_PROTECTED		IDS_FONT_ALL_ENTRY
				new DSPDEFAULT("", Strings.IDS_DSP_FIELD_HIGHLIGHT_PROTECTED, "", Strings.IDS_FONT_ALL_ENTRY, new uint[] {
			    		0x00ffffff,	    LookColor.ConvertToCOLORREF(255, 255, 204), LookColor.ConvertToCOLORREF(255, 255, 204),
    					LookColor.ConvertToCOLORREF(255,255,204), LookColor.ConvertToCOLORREF(255,255,204),
    					LookColor.ConvertToCOLORREF(255,255,204), LookColor.ConvertToCOLORREF(255,255,204),
    					LookColor.ConvertToCOLORREF(255,255,204), 0x00000000,0x00660000, 0x00000000, 0x00660000, 0x00000066,
    					0x00660066, 0x00660000, 0x00660000 },
					/* aiUsObjClr[DSPT_BGNDCLR] */	DisplayCategory.BACKGROUND ,
					/* dwAttr */ DisplayAttributeFlag.DF_ENTRY | DisplayAttributeFlag.DF_STD),

				//IDS_DSP_SELECTION_BAR					IDS_FONT_ALL_ENTRY
				new DSPDEFAULT("", Strings.IDS_DSP_SELECTION_BAR, "", Strings.IDS_FONT_ALL_ENTRY, new uint[] {
					    0x00ffffff,	    LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
						LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), 0x00000000,0x00660000, 0x00000000, 0x00660000, 0x00000066,
    					0x00660066, 0x00660000, 0x00660000 },
					/* aiUsObjClr[DSPT_BGNDCLR] */	DisplayCategory.BACKGROUND ,
					/* dwAttr */ DisplayAttributeFlag.DF_DEFBKGND | DisplayAttributeFlag.DF_STD),

				//DSP_KEYBOARDSTATUS					IDS_FONT_ALL_ENTRY
				new DSPDEFAULT("", Strings.IDS_DSP_KEYBOARDSTATUS, "", Strings.IDS_FONT_ALL_ENTRY,	new uint[] {
					    0x00ffffff,	    LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
						LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), 0x00000000,0x00660000, 0x00000000, 0x00660000, 0x00000066,
    					0x00660066, 0x00660000, 0x00660000 },
					/* aiUsObjClr[DSPT_BGNDCLR] */	DisplayCategory.BACKGROUND ,
					/* dwAttr */ DisplayAttributeFlag.DF_DEFBKGND | DisplayAttributeFlag.DF_STD),

				//IDS_DSP_OIA						    IDS_FONT_DEF_ENTRY
				new DSPDEFAULT("", Strings.IDS_DSP_OIA, "", Strings.IDS_FONT_DEF_ENTRY,	new uint[] {
						LookColor.FromIndex(15).ToCOLORREF(), LookColor.FromIndex(15).ToCOLORREF(), LookColor.FromIndex(15).ToCOLORREF(),
    					LookColor.FromIndex(15).ToCOLORREF(), LookColor.FromIndex(15).ToCOLORREF(),
						LookColor.FromIndex(15).ToCOLORREF(), LookColor.FromIndex(15).ToCOLORREF(),
    					LookColor.FromIndex(15).ToCOLORREF(), 0x00000000,0x00660000, 0x00000000, 0x00660000, 0x00000066,
    					0x00660066, 0x00660000, 0x00660000 },
					/* aiUsObjClr[DSPT_BGNDCLR] */	DisplayCategory.BACKGROUND ,
					/* dwAttr */ DisplayAttributeFlag.DF_STD),

  				//IDS_DSP_9SC_UUc_FULL_ENABLED					IDS_FONT_DEF_ENTRY
				new DSPDEFAULT("", Strings.IDS_DSP_9SC_UUc_FULL_ENABLED, "", Strings.IDS_FONT_DEF_ENTRY,	new uint[] {
			    		LookColor.ConvertToCOLORREF(153,204,255),	    LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), 0x00000000,0x00660000, 0x00000000, 0x00660000, 0x00000066,
    					0x00660066, 0x00660000, 0x00660000 },
					/* aiUsObjClr[DSPT_BGNDCLR] */	DisplayCategory.GRIDTITLE,
					/* dwAttr */ DisplayAttributeFlag.DF_LINKFONT | DisplayAttributeFlag.DF_STD),

				//IDS_DSP_9SC_UU_FULL_ENABLED					IDS_FONT_DEF_ENTRY
				new DSPDEFAULT("", Strings.IDS_DSP_9SC_UU_FULL_ENABLED, "", Strings.IDS_FONT_DEF_ENTRY,	new uint[] {
  			    		LookColor.ConvertToCOLORREF(204,236,255),	    LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), 0x00000000,0x00660000, 0x00000000, 0x00660000, 0x00000066,
    					0x00660066, 0x00660000, 0x00660000 },
					/* aiUsObjClr[DSPT_BGNDCLR] */	DisplayCategory.GRIDTITLE,
					/* dwAttr */ DisplayAttributeFlag.DF_LINKFONT | DisplayAttributeFlag.DF_STD),

				//IDS_DSP_9SC_ENABLED					IDS_FONT_DEF_ENTRY
				new DSPDEFAULT("", Strings.IDS_DSP_9SC_ENABLED, "", Strings.IDS_FONT_DEF_ENTRY,	new uint[] {
    					0x00ffffff,	    LookColor.ConvertToCOLORREF(255,255,204), LookColor.ConvertToCOLORREF(255,255,204),
    					LookColor.ConvertToCOLORREF(255,255,204), LookColor.ConvertToCOLORREF(255,255,204),
    					LookColor.ConvertToCOLORREF(255,255,204), LookColor.ConvertToCOLORREF(255,255,204),
    					LookColor.ConvertToCOLORREF(255,255,204), 0x00000000,0x00660000, 0x00000000, 0x00660000, 0x00000066,
    					0x00660066, 0x00660000, 0x00660000 },
					/* aiUsObjClr[DSPT_BGNDCLR] */	DisplayCategory.GRIDTITLE,
					/* dwAttr */ DisplayAttributeFlag.DF_LINKFONT | DisplayAttributeFlag.DF_ENTRY | DisplayAttributeFlag.DF_STD),

				//IDS_DSP_9SC_IMPROPER				IDS_FONT_ALL_ENTRY
				new DSPDEFAULT("", Strings.IDS_DSP_9SC_IMPROPER, "", Strings.IDS_FONT_ALL_ENTRY,	new uint[] {
    					0x00ffffff,	    LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), 0x00000000,0x00660000, 0x00000000, 0x00660000, 0x00000066,
    					0x00660066, 0x00660000, 0x00660000 },
					/* aiUsObjClr[DSPT_BGNDCLR] */	DisplayCategory.BACKGROUND ,
					/* dwAttr */ DisplayAttributeFlag.DF_DEFBKGND | DisplayAttributeFlag.DF_STD),

				//IDS_DSP_9SC_UUN_FULL_ENABLED				IDS_FONT_ALL_XTABLE
				new DSPDEFAULT("", Strings.IDS_DSP_9SC_UUN_FULL_ENABLED, "", Strings.IDS_FONT_ALL_XTABLE, new uint[] {
					    LookColor.FromIndex(15).ToCOLORREF(), LookColor.FromIndex(15).ToCOLORREF(), LookColor.FromIndex(15).ToCOLORREF(),
    					LookColor.FromIndex(15).ToCOLORREF(), LookColor.FromIndex(15).ToCOLORREF(),
    					LookColor.FromIndex(15).ToCOLORREF(), LookColor.FromIndex(15).ToCOLORREF(),
    					LookColor.FromIndex(15).ToCOLORREF(), LookColor.FromIndex(18).ToCOLORREF(), LookColor.FromIndex(18).ToCOLORREF(),
    					LookColor.FromIndex(18).ToCOLORREF(), LookColor.FromIndex(18).ToCOLORREF(), 0x00000066,
    					0x00660066, 0x00660000, 0x00660000 },
					/* aiUsObjClr[DSPT_BGNDCLR] */	DisplayCategory.BACKGROUND ,
					/* dwAttr */ DisplayAttributeFlag.DF_USEFCLR | DisplayAttributeFlag.DF_USEFONT),

				//IDS_DSP_3270_CROSSH_RULER			IDS_FONT_ALL_XTABLE
				new DSPDEFAULT("", Strings.IDS_DSP_3270_CROSSH_RULER, "", Strings.IDS_FONT_ALL_XTABLE,	new uint[] {
					    LookColor.FromIndex(15).ToCOLORREF(), LookColor.FromIndex(15).ToCOLORREF(), LookColor.FromIndex(15).ToCOLORREF(),
    					LookColor.FromIndex(15).ToCOLORREF(), LookColor.FromIndex(15).ToCOLORREF(),
    					LookColor.FromIndex(15).ToCOLORREF(), LookColor.FromIndex(15).ToCOLORREF(),
    					LookColor.FromIndex(15).ToCOLORREF(), 0x000000c0,0x000000c0, 0x000000c0, 0x000000c0, 0x000000c0,
    					0x000000c0, 0x000000c0, 0x000000c0 },
					/* aiUsObjClr[DSPT_BGNDCLR] */	DisplayCategory.BACKGROUND ,
					/* dwAttr */ DisplayAttributeFlag.DF_USEFCLR),

				//IDS_DSP_GRID_ENABLED					IDS_FONT_ALL_XTABLE
				new DSPDEFAULT("", Strings.IDS_DSP_GRID_ENABLED, "", Strings.IDS_FONT_ALL_XTABLE,	new uint[] {
					    LookColor.FromIndex(15).ToCOLORREF(), LookColor.FromIndex(15).ToCOLORREF(), LookColor.FromIndex(15).ToCOLORREF(),
    					LookColor.FromIndex(15).ToCOLORREF(), LookColor.FromIndex(15).ToCOLORREF(),
    					LookColor.FromIndex(15).ToCOLORREF(), LookColor.FromIndex(15).ToCOLORREF(),
    					LookColor.FromIndex(15).ToCOLORREF(), LookColor.FromIndex(18).ToCOLORREF(),0x00660000, LookColor.FromIndex(18).ToCOLORREF(), 0x00660000, 0x00000066,
    					0x00660066, 0x00660000, 0x00660000 },
					/* aiUsObjClr[DSPT_BGNDCLR] */	DisplayCategory.BACKGROUND ,
					/* dwAttr */ DisplayAttributeFlag.DF_USEFCLR | DisplayAttributeFlag.DF_USEFONT),

				//IDS_DSP_SS_EXTNDED_ENABLED				IDS_FONT_ALL_ENTRY
				new DSPDEFAULT("", Strings.IDS_DSP_SS_EXTNDED_ENABLED, "", Strings.IDS_FONT_ALL_ENTRY, new uint[] {
					    LookColor.FromIndex(15).ToCOLORREF(), LookColor.FromIndex(15).ToCOLORREF(), LookColor.FromIndex(15).ToCOLORREF(),
    					LookColor.FromIndex(15).ToCOLORREF(), LookColor.FromIndex(15).ToCOLORREF(),
    					LookColor.FromIndex(15).ToCOLORREF(), LookColor.FromIndex(15).ToCOLORREF(),
    					LookColor.FromIndex(15).ToCOLORREF(), 0x000066ff,0x000066ff, 0x000066ff, 0x000066ff, 0x000066ff,
    					0x000066ff, 0x000066ff, 0x000066ff },
					/* aiUsObjClr[DSPT_BGNDCLR] */	DisplayCategory.BACKGROUND ,
					/* dwAttr */ DisplayAttributeFlag.DF_USEFCLR),

				//IDS_DSP_NON_DISPLAY					IDS_FONT_ALL_ENTRY
				new DSPDEFAULT("", Strings.IDS_DSP_NON_DISPLAY, "", Strings.IDS_FONT_ALL_ENTRY,	new uint[] {
			    		0x00ffffff,	    LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153),0x00000000,0x00660000, 0x00000000, 0x00660000, 0x00000066,
    					0x00660066, 0x00660000, 0x00660000 },
					/* aiUsObjClr[DSPT_BGNDCLR] */	DisplayCategory.BACKGROUND ,
					/* dwAttr */ DisplayAttributeFlag.DF_DEFBKGND | DisplayAttributeFlag.DF_STD),

				//DSP_6732_CELL_RULER					IDS_FONT_ALL_ENTRY
				new DSPDEFAULT("", Strings.IDS_DSP_6732_CELL_RULER, "", Strings.IDS_FONT_ALL_ENTRY,	new uint[] {
    					0x00ffffff,	    LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), 0x00000066,0x00000066, 0x00000066, 0x00000066, 0x00000066,
    					0x00000066, 0x00000066, 0x00000066 },
					/* aiUsObjClr[DSPT_BGNDCLR] */	DisplayCategory.BACKGROUND ,
					/* dwAttr */ DisplayAttributeFlag.DF_DEFBKGND | DisplayAttributeFlag.DF_STD),

				//IDS_DSP_GRID						IDS_FONT_ALL_ENTRY
				new DSPDEFAULT("", Strings.IDS_DSP_GRID, "", Strings.IDS_FONT_ALL_ENTRY,	new uint[] {
    					0x00ffffff,	    LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), LookColor.ConvertToCOLORREF(255,204,153),
    					LookColor.ConvertToCOLORREF(255,204,153), 0x00000000,0x00660000, 0x00000000, 0x00660000, 0x00000066,
    					0x00660066, 0x00660000, 0x00660000 },
					/* aiUsObjClr[DSPT_BGNDCLR] */	DisplayCategory.BACKGROUND ,
					/* dwAttr */ DisplayAttributeFlag.DF_DEFBKGND | DisplayAttributeFlag.DF_STD)
        };

        /// <summary>
        /// Runs once, after the field initializer has built every entry and before the first access
        /// to Defaults, so the loop can rely on each NameId and FontId already being set. The
        /// runtime lets only one thread run a static constructor, and other threads that touch the
        /// type wait until it finishes. If a Load call throws here, the type fails to initialize.
        /// Every later use of DspAttr256 then raises TypeInitializationException instead of
        /// exposing a partly filled table, so a missing resource surfaces at first use of the class
        /// rather than at the moment a name is read.
        /// </summary>
        static DspAttr256()
        {
            // Walks entries by index instead of using foreach. The foreach variable is read-only
            // and, if DSPDEFAULT is a struct, only a copy, whereas assigning through Defaults[i]
            // writes straight into the array element in either case. Copying an element into a
            // local, changing it and not storing it back would lose the update for a struct.
            // Entries are finished in table order, but no step reads another entry, so the order
            // has no effect on the result. Adding a row to the initializer needs no change here,
            // since the bound is the array's own Length.
            for (int i = 0; i < Defaults.Length; i++)
            {
                // Replaces the entry's Name with the text loaded for its NameId from the Strings
                // resources. This happens for every entry, whatever its font id, so every Name is
                // set by the time the constructor returns. For the first entry the text is the one
                // behind IDS_DSP_DEFAULT. No check is made on NameId, so a zero or unknown id is
                // handed to Load as it is. Whatever Load does with such an id decides the outcome,
                // and a throw stops initialization as described for the constructor.
                Defaults[i].Name = StringResource.Load<Strings>(Defaults[i].NameId);

                // Only positive font ids are loaded. The first entry's literal 0, and any zero or
                // negative value, leave Font as the DSPDEFAULT constructor set it, with no "8."
                // prefix added. This test is why the first entry can pass 0: it marks an entry
                // that has no font text of its own. Names get no such guard, so this is the only
                // place where an entry's id decides whether a load happens at all.
                if (Defaults[i].FontId > 0)
                {
                    // Loads the font text for the entry's FontId through the same resource loader
                    // used for the name. Several entries share one id (IDS_FONT_ALL_ENTRY,
                    // IDS_FONT_DEF_ENTRY, IDS_FONT_ALL_XTABLE, IDS_FONT_ALL_STATIC), and the same
                    // text is loaded again for each entry rather than cached. Entries that share
                    // an id therefore end up with equal Font strings. A change to one of these
                    // resources alters every row that uses it.
                    string id = StringResource.Load<Strings>(Defaults[i].FontId);
                    // Stores the loaded text behind a fixed "8." prefix, so a loaded string S
                    // becomes "8.S". The prefix is added on every positive-id entry and only here.
                    // An empty loaded string would leave Font as "8." alone. The concatenation
                    // itself does not fail on a null result, which would also give just "8.".
                    Defaults[i].Font = "8." + id;
                }
            }
        }
    }
}
