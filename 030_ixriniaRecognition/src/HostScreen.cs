using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using ixrinia.Resources;

namespace ixrinia.Recognition
{
    using System.Diagnostics;
    using System.Drawing;
    using ixrinia.Communications;
    using ixrinia.Fields;
    using ixrinia.Objects;
    using ixrinia.Repository.Interfaces;
    using ixrinia.Utilities;

    public partial class HostScreen : HostObject
    {
        public const int MINCOLS = 80;
        public const int MINROWS = 24;
        public const int MAXCOLS = 132;
        public const int MAXROWS = 27;

        private const uint ScreenFlagFromHost = 0x00000001;
        private const uint ScreenFlagIsPopup = 0x00000002;
        private const uint ScreenFlagHasError = 0x00000004;
        private const uint ScreenFlagHasErrorMore = 0x00000008;
        private const uint ScreenFlagHasGrid = 0x00000010;
        private const uint ScreenFlagIsHelp = 0x00000020;
        private const uint ScreenFlagIsMenu = 0x00000040;
        private const uint ScreenFlagIsOs400Panel = 0x00000080;
        private const uint ScreenFlagMultMatch = 0x00000200;
        private const uint ScreenFlagHasScrollUp = 0x00001000;
        private const uint ScreenFlagHasScrollDown = 0x00002000;
        private const uint ScreenFlagNoPS = 0x00010000;
        private const uint ScreenFlagNoLayout = 0x10000000;

        private const int ScreenIDFlagMoving = 0x0100;
        private const int ScreenIDFlagLogical = 0x0200;

        private const uint FieldFlagFromMap = 0x04;
        private const uint FieldFlagApplied = 0x10;
        private const uint FieldFlagIdentified = 0x40;

        private const uint CellAttributeFlag = 0x00100000;
        private const uint CellProtected = 0x00400000;
        private const uint CellNullAttribute = 0x00600000;

        private RecognitionLevel m_RecogLevel;
        private int m_CursorPosition;

        internal Rectangle m_PopupBorder;

        internal Locations<IBorder, BorderLocation> m_BorderLocations;
        internal Locations<ICheckValue, CheckValueLocation> m_CheckValueLocations;
        internal Locations<IFilter, FilterLocation> m_FilterLocations;
        internal Locations<ISubMarker, SubMarkerLocation> m_SubMarkerLocations;

        internal int[] m_RowStart;
        internal int[] m_RowEnd;
        internal bool m_RowsInvalid;

        private readonly List<HostField> m_Fields;

        private HostScreenData m_HostScreenData;

        private readonly List<IScreenID> m_AppliedScreenIDs;

        private OpenAccessScreenInfo m_OpenAccessScreenInfo;

        internal StatusIndicators m_Status;
        private uint m_Flags;

        private bool m_IsDesignMode;
        private bool m_IsEditingFromSession;

        private int m_WindowOffset;
        private int m_WindowRow;
        private int m_WindowColumn;

        /// <summary>
        /// Links bundled fields through their next pointers and resolves field parents.
        /// </summary>
        private void BuildFieldRelationShips()
        {
            // FC_END marks the start of the trailing records that hold properties, so linking
            // stops there.
            for (int i = 0; i < this.FieldCount; i++)
            {
                HostField pFld = this.Fields[i];

                if (pFld.Class == FieldClass.FC_END)
                    break;

                int bundle = pFld.GetShort(FieldPropertyCodes.PROP_FLD_INTERNAL_BUNDLE_ID, 0);

                // Each field with a bundle ID is linked to every later field with the same ID. The
                // chain therefore follows list order, and the last field in a bundle keeps its
                // Next unchanged.
                if (bundle > 0)
                {
                    HostField pCurrent = pFld;

                    for (int j = i + 1; j < this.FieldCount; j++)
                    {
                        HostField pNext = this.Fields[j];

                        if (pNext.Class != FieldClass.FC_END &&
                            pNext.GetShort(FieldPropertyCodes.PROP_FLD_INTERNAL_BUNDLE_ID, 0) == bundle)
                        {
                            pCurrent.Next = pNext;
                            pCurrent = pCurrent.Next;
                        }
                    }
                }

                uint parentID = (uint)pFld.GetLong(FieldPropertyCodes.PROP_FLD_INTERNAL_PARENT, 0);

                // A parent ID that no longer resolves is removed, so the missing link is not saved
                // again.
                if (parentID > 0)
                {
                    pFld.Parent = this.FindFieldByID(parentID);

                    if (pFld.Parent == null)
                        pFld.RemoveProperty(FieldPropertyCodes.PROP_FLD_INTERNAL_PARENT);
                }
            }
        }

        /// <summary>
        /// Applies the identify map to the fields of the whole screen.
        /// </summary>
        internal bool ApplyMap()
        {
            Rectangle rApply = new Rectangle(0, 0, this.PSColumns, this.PSRows);
            return this.ApplyMap(rApply, false);
        }

        /// <summary>
        /// Applies the identify map to the fields within the passed area.
        /// </summary>
        internal bool ApplyMap(Rectangle rApply)
        {
            return this.ApplyMap(rApply, false);
        }

        /// <summary>
        /// Applies the identify map to the fields within the passed area.
        /// Returns false if conflicts were found.
        /// </summary>
        internal bool ApplyMap(Rectangle rApply, bool bRemoveConflicts)
        {
            // dwFormat tracks the attribute of the field being scanned and starts as protected, so
            // text before the first attribute is treated as protected.
            int iOffset;
            FieldClass _class;
            uint dwFormat = CellProtected;
            bool bConflicts = false;

            // The from-map flag is cleared on every field first. Identification is cleared on
            // every field that was not added by hand, so a cell run no longer in the map does not
            // leave a field marked as identified.
            for (int i = 0; i < this.FieldCount; i++)
            {
                HostField pFld = this.Fields[i];
                pFld.Flags &= ~FieldFlagFromMap;

                if (!pFld.IsAdded)
                    pFld.Flags &= ~FieldFlagIdentified;
            }

            int iCells = this.PSRows * this.PSColumns;

            // The loop jumps over each run. After a run is applied, r and c are set to its last
            // cell, and the loop increment moves to the cell after it. A run can span rows, so r
            // changes inside the column loop.
            for (int r = rApply.Top; r < rApply.Bottom; r++)
            {
                for (int c = rApply.Left; c < rApply.Right; c++)
                {
                    iOffset = r * this.PSColumns + c;
                    _class = this.Map[iOffset].Class;

                    // An attribute cell starts no run. It only updates the current format.
                    if ((this.Cell(iOffset) & CellAttributeFlag) == CellAttributeFlag)
                    {
                        dwFormat = this.Cell(iOffset);
                        continue;
                    }

                    int iRowStart = r * this.PSColumns;
                    int iRowEnd = (r + 1) * this.PSColumns;
                    int iEnd;

                    // find the end of the run of cells with the same class
                    for (iEnd = iOffset; iEnd < iCells; iEnd++)
                    {
                        if (_class != this.Map[iEnd].Class ||
                            this.Map[iOffset].IsIdentified != this.Map[iEnd].IsIdentified)
                            break;

                        if ((this.Cell(iEnd) & CellAttributeFlag) == CellAttributeFlag)
                        {
                            dwFormat = this.Cell(iEnd);
                            break;
                        }

                        if (iEnd >= iRowEnd && (dwFormat & CellProtected) == CellProtected)
                            break;
                    }

                    // skip leading attribute cells
                    while (iOffset < iRowEnd && (this.Cell(iOffset) & CellAttributeFlag) == CellAttributeFlag)
                    {
                        dwFormat = this.Cell(iOffset);
                        c++;
                        iOffset++;

                        if (iOffset < iCells)
                            _class = this.Map[iOffset].Class;
                    }

                    // find the start of the run of cells with the same class
                    while (iOffset > 0)
                    {
                        if (_class != this.Map[iOffset - 1].Class ||
                            this.Map[iOffset - 1].IsIdentified != this.Map[iOffset].IsIdentified)
                            break;

                        uint dwPrevious = this.Cell(iOffset - 1);

                        if ((dwPrevious & CellAttributeFlag) == CellAttributeFlag ||
                            iOffset <= iRowStart && (dwPrevious & CellProtected) == CellProtected)
                            break;

                        iOffset--;
                    }

                    bool bIdentified = this.Map[iOffset].IsIdentified;

                    // Empty runs are skipped. The row and column passed are taken from the run
                    // start. For example, offset 165 with 80 columns is row 2, column 5.
                    if (iEnd - iOffset > 0)
                        this.ApplyField(iOffset / this.PSColumns, iOffset % this.PSColumns, iEnd - iOffset,
                            _class, bIdentified, ref bConflicts, bRemoveConflicts);

                    iEnd--;
                    r = iEnd / this.PSColumns;
                    c = iEnd % this.PSColumns;
                }
            }

            // Fields the map did not produce, but whose first cell lies on an identified map cell,
            // take that cell's class and are marked as applied. An open access field qualifies
            // only when it is not zapped and sits on its aligned row.
            for (int i = 0; i < this.FieldCount; i++)
            {
                HostField pFld = this.Fields[i];

                if ((pFld.Flags & FieldFlagFromMap) != FieldFlagFromMap &&
                    pFld.Column >= 0 && pFld.Column < this.LogicalColumns &&
                    pFld.Row >= 0 && pFld.Row < this.LogicalRows &&
                    pFld.Length != 0 &&
                    pFld.Class != FieldClass.FC_MLE_PADDING_BLANKS &&
                    pFld.Class != FieldClass.FC_END)
                {
                    if (!pFld.IsOpenAccessField || !pFld.IsZapped && pFld.Row == pFld.AlignRow)
                    {
                        iOffset = pFld.Row * this.PSColumns + pFld.Column;
                        _class = this.Map[iOffset].Class;

                        if (this.Map[iOffset].IsIdentified)
                        {
                            pFld.Class = _class;
                            pFld.Flags |= FieldFlagIdentified | FieldFlagApplied;
                        }
                    }
                }
            }

            // The field list may have changed through ApplyField, so the row index is rebuilt
            // lazily.
            this.ResetRows();
            // Conflicts do not stop the pass; they are reported only through the return value.
            return !bConflicts;
        }

        /// <summary>
        /// Applies a run of identified cells to the fields of the screen.
        /// </summary>
        internal bool ApplyField(int iRow, int iCol, int iLen, FieldClass _class, bool bIdentified, ref bool pbConflicts)
        {
            return this.ApplyField(iRow, iCol, iLen, _class, bIdentified, ref pbConflicts, false);
        }

        /// <summary>
        /// Writes the classes of the fields on the screen into the identify map.
        /// </summary>
        internal void MapFields()
        {
            // Unidentified cells are reset to inside or outside of the current window before
            // fields are written. Cells already identified keep their class.
            int iTop = this.WindowRow;
            int iBottom = this.WindowRow + this.WindowHeight;
            int iLeft = this.WindowColumn;
            int iRight = this.WindowColumn + this.WindowWidth;
            int iPosition = 0;

            for (int r = 0; r < this.PSRows; r++)
            {
                for (int c = 0; c < this.PSColumns; c++)
                {
                    if (!this.Map[iPosition].IsIdentified)
                    {
                        if (r >= iTop && r < iBottom && c >= iLeft && c < iRight)
                            this.Map[iPosition].Class = FieldClass.FC_INSIDE;
                        else
                            this.Map[iPosition].Class = FieldClass.FC_OUTSIDE;
                    }

                    iPosition++;
                }
            }

            // zapped fields are mapped first, then the remaining fields
            for (int pass = 0; pass < 2; pass++)
            {
                for (int i = 0; i < this.FieldCount; i++)
                {
                    HostField pFld = this.Fields[i];

                    if (!pFld.IsOriginal)
                        continue;

                    if (pass == 0 && !pFld.IsZapped)
                        continue;

                    if (pass == 1 && pFld.IsZapped)
                        continue;

                    if (pFld.Length <= 0 ||
                        pFld.Class == FieldClass.FC_OUTSIDE ||
                        pFld.Class == FieldClass.FC_MLE_PADDING_BLANKS ||
                        pFld.Row >= this.PSRows ||
                        pFld.Column >= this.PSColumns)
                        continue;

                    int iFirstRow = pFld.Row;
                    // OutCount is the number of rows the field spans. With an OutCount of 0, the
                    // last row is set to the field's own row, so the field still covers one row.
                    // Combo boxes and command entry fields always cover one row.
                    int iLastRow = pFld.Row + pFld.OutCount - 1;

                    if (pFld.OutCount == 0)
                        iLastRow++;

                    if (pFld.Type == FieldType.ComboBox || pFld.Type == FieldType.CommandEntry)
                        iLastRow = iFirstRow;

                    for (int r = iFirstRow; r <= iLastRow; r++)
                    {
                        int iStartCol = pFld.Column;
                        int iEndCol = pFld.Column + pFld.Length;
                        iPosition = r * this.PSColumns + iStartCol;

                        // The write stops at the end of the map. A field that runs past the last
                        // cell is cut, not wrapped.
                        for (int iMapLength = this.Map.Length, c = iStartCol; c < iEndCol && iPosition < iMapLength; c++, iPosition++)
                        {
                            if (!this.Map[iPosition].IsIdentified)
                            {
                                this.Map[iPosition].Class = pFld.Class;

                                // Only identified fields with a real class lock the cell.
                                // Unidentified ones set the class but leave the cell open to later
                                // fields.
                                if (pFld.Class != FieldClass.FC_NULL &&
                                    (pFld.Flags & FieldFlagIdentified) == FieldFlagIdentified)
                                    this.Map[iPosition].IsIdentified = true;
                            }
                        }
                    }
                }
            }

            // Screen ID strings are marked shifted by WindowOffset, so a moving screen marks the
            // strings where they actually matched. Generated forms have no ID strings on the PS.
            if (this.HasScreenID && !this.ScreenID.IsGeneratedForm)
            {
                foreach (IdString idStr in this.ScreenID.IdStrings)
                {
                    iPosition = idStr.Row * this.PSColumns + idStr.Column + this.WindowOffset;

                    for (int i = 0; i < idStr.Match.Length; i++)
                    {
                        this.Map[iPosition].IsScreenID = true;
                        iPosition++;
                    }
                }
            }
        }

        /// <summary>
        /// Returns if the cells under the passed field permit the field.
        /// </summary>
        private bool IsFieldAllowed(HostField pFld)
        {
            bool bAllowProtected = true;
            bool bAllowUnprotected = true;

            // A field outside the logical screen, or running past its right edge, is not checked
            // and is always allowed.
            if (pFld.Column < 0 || pFld.Row < 0)
                return true;

            if (pFld.Row >= this.LogicalRows)
                return true;

            if (pFld.Column + pFld.Length > this.LogicalColumns)
                return true;

            // The field reports which kinds of cell it may sit on. A single cell of the wrong kind
            // rejects the whole field.
            pFld.allowedAttrs(ref bAllowProtected, ref bAllowUnprotected);

            for (int i = 0; i < pFld.Length; i++)
            {
                PresentationSpace.ReadOnlyCell cell = this.PS.Cell(pFld.Row, pFld.Column + i);

                if (!bAllowProtected && cell.IsProtected)
                    return false;

                if (!bAllowUnprotected && !cell.IsProtected)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns if the character of the passed cell is a full width character.
        /// </summary>
        private bool IsFullWidth(int iOffset, uint dwCell)
        {
            // A field's own CCSID, if not zero, overrides the host code page when the width of its
            // characters is decided.
            short codePage = this.ScreenData.RegionInfo.HostCodePage;
            FieldInfo fieldInfo = this.ScreenData.GetFieldInfo((uint)iOffset);

            if (fieldInfo != null && fieldInfo.CCSID != 0)
                codePage = fieldInfo.CCSID;

            if (DBCS.IsFullWidthCharacter(codePage, HostHelper.PS_CHAR(dwCell)))
                return true;

            return false;
        }

        /// <summary>
        /// Removes empty and merges adjacent identified fields.
        /// Returns if no field was kept.
        /// </summary>
        private bool CleanFieldList()
        {
            bool bEmpty = true;

            // The list is walked from the end so that deleting the current field or the next one
            // does not shift indexes not yet visited.
            for (int i = this.FieldCount - 1; i >= 0; i--)
            {
                HostField pFld = this.Fields[i];
                bool isOpenAccess = pFld.IsOpenAccessField;

                // For fields that are not open access the field format word is cleared, both in
                // memory and as a property.
                if (!isOpenAccess)
                {
                    pFld.FieldFormatWord = default(FieldFormatWord);
                    pFld.RemoveProperty(FieldPropertyCodes.PROP_FLD_INTERNAL_FFW);
                }

                // An empty, unclassified field that was not added by hand is removed. Open access
                // fields are always kept.
                if (pFld.Class == FieldClass.FC_NULL && pFld.GetSize() == 0 && !pFld.IsAdded && !isOpenAccess)
                {
                    this.DeleteField(pFld);
                }
                else if (!this.IsFieldAllowed(pFld))
                {
                    pFld.Class = FieldClass.FC_NULL;
                    pFld.Flags &= ~FieldFlagIdentified;
                }
                else
                {
                    bEmpty = false;

                    if (i < this.Fields.Count - 1)
                    {
                        HostField pNext = this.Fields[i + 1];

                        // Two adjacent identified fields of the same class on one row are merged
                        // when the next one starts inside the current one or right at its end.
                        // Added fields are never merged. The current field takes the properties of
                        // the next one, and the next one is removed.
                        if (!pFld.IsAdded && !pNext.IsAdded &&
                            pFld.IsIdentified && pNext.IsIdentified &&
                            pFld.Class == pNext.Class &&
                            pFld.Row == pNext.Row &&
                            pNext.Column >= pFld.Column &&
                            pNext.Column <= pFld.Column + pFld.Length)
                        {
                            pFld.CopyPropertiesFrom(pNext, false);
                            this.DeleteField(pNext);
                        }
                    }
                }
            }

            // The result is true when every field was removed or reset.
            return bEmpty;
        }

        /// <summary>
        /// Sets the passed screen flag.
        /// </summary>
        public void AddFlag(uint flag)
        {
            this.m_Flags |= flag;
        }

        /// <summary>
        /// Clears the passed screen flag.
        /// </summary>
        public void RemoveFlag(uint flag)
        {
            this.m_Flags &= ~flag;
        }

#pragma warning restore 1591

        public int CursorRRN { get; set; } = -1;

#pragma warning disable 1591

        private string m_Title = string.Empty;

        /// <summary>
        /// Constructor for creating a recognized screen.
        /// </summary>
        /// <param name="configuration">Configuration settings.</param>
        /// <param name="repository">Repository the screen belongs to.</param>
        public HostScreen(RecognitionConfiguration configuration, IRepository repository) :
            this(configuration, repository, HostScreenData.CreateEmpty())
        {
            // A screen built without host data is marked as having no PS, so ExtractScreenID
            // accepts it without ID strings.
            this.m_Flags |= ScreenFlagNoPS;
        }

        /// <summary>
        /// Constructor for running recognition on the screen..
        /// </summary>
        /// <param name="configuration">Configuration settings.</param>
        /// <param name="repository">Repository the screen belongs to.</param>
        /// <param name="screenData">Screen data.</param>
        public HostScreen(RecognitionConfiguration configuration, IRepository repository, HostScreenData screenData)
        {
            // Each dependency is required; a null one throws ArgumentException and not
            // ArgumentNullException.
            this.Configuration = configuration ?? throw new ArgumentException("configuration");
            this.Repository = repository ?? throw new ArgumentException("repository");
            this.m_HostScreenData = screenData ?? throw new ArgumentException("screenData");

            this.m_Fields = new List<HostField>();
            this.m_AppliedScreenIDs = new List<IScreenID>();

            this.m_BorderLocations = new Locations<IBorder, BorderLocation>();
            this.m_CheckValueLocations = new Locations<ICheckValue, CheckValueLocation>();
            this.m_FilterLocations = new Locations<IFilter, FilterLocation>();
            this.m_SubMarkerLocations = new Locations<ISubMarker, SubMarkerLocation>();

            this.IsDummy = false;

            this.Map = null;

            // One slot per row up to MAXROWS, plus the overflow slot used for rows outside the
            // screen.
            this.m_RowStart = new int[MAXROWS + 1];
            this.m_RowEnd = new int[MAXROWS + 1];

            this.m_CursorPosition = 0;
            this.CursorRRN = -1;
            this.IsOpenAccessScreen = false;
            this.IsDesignMode = false;
            this.IsEditingFromSession = false;
            this.m_OpenAccessScreenInfo = new OpenAccessScreenInfo(this);

            // The map is created here, so a screen is usable right after construction.
            InitFromScreenData(true);
        }

        /// <summary>
        /// Called whenever a host field is added
        /// </summary>
        public event HostFieldAddedDelegate OnHostFieldAdded;

        /// <summary>
        /// Called whenever a host field is moved.
        /// </summary>
        public event HostFieldMovedDelegate OnHostFieldMoved;

        /// <summary>
        /// Called whenever a host field is deleted.
        /// </summary>
        public event HostFieldDeletedDelegate OnHostFieldDeleted;

        /// <summary>
        /// Called when all host fields are reset.
        /// </summary>
        public event HostFieldsResetDelegate OnHostFieldsReset;

#pragma warning restore 1591

        /// <summary>
        /// Gets or sets whether the screen is a design mode screen.
        /// </summary>
        /// <remarks>
        /// A design mode screen has higher precedence than all other states.
        /// </remarks>
        public bool IsDesignMode
        {
            get
            {
                return this.m_IsDesignMode;
            }
            set
            {
                this.m_IsDesignMode = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the screen is being edited from a session
        /// </summary>
        /// <remarks>
        /// The screen can only be edited from a session
        /// if the screen is in design mode.
        /// </remarks>
        public bool IsEditingFromSession
        {
            get
            {
                // The session flag is reported only while design mode is on, but the stored value
                // survives a design mode toggle.
                return this.IsDesignMode && this.m_IsEditingFromSession;
            }
            set
            {
                this.m_IsEditingFromSession = value;
            }
        }

        /// <summary>
        /// Returns if a graphical screen is passed.
        /// </summary>
        /// <param name="hostScreen"></param>
        /// <returns></returns>
        public static bool IsGraphicalScreen(HostScreen hostScreen)
        {
            return hostScreen.RecogLevel == RecognitionLevel.Graphical ||
                (hostScreen.RecogLevel == RecognitionLevel.Global &&
                hostScreen.Configuration.RecogLevel == RecognitionLevel.Graphical);
        }

        /// <summary>
        /// Returns if a graphical only screen is passed.
        /// </summary>
        /// <param name="hostScreen"></param>        /// <returns></returns>
        public static bool IsGraphicalOnlyScreen(HostScreen hostScreen)
        {
            return hostScreen.Configuration.RecogLevel == RecognitionLevel.GraphicalOnly ||
                hostScreen.RecogLevel == RecognitionLevel.GraphicalOnly ||
                (hostScreen.RecogLevel == RecognitionLevel.Global &&
                hostScreen.Configuration.RecogLevel == RecognitionLevel.GraphicalOnly);
        }

        /// <summary>
        /// Returns if an emulator screen is passed.
        /// </summary>
        /// <param name="hostScreen"></param>        /// <returns></returns>
        public static bool IsEmulatorScreen(HostScreen hostScreen)
        {
            // A level of 0 is the emulator level.
            return hostScreen.RecogLevel == 0 ||
                (hostScreen.RecogLevel == RecognitionLevel.Global &&
                hostScreen.Configuration.RecogLevel == RecognitionLevel.Emulator);
        }

        /// <summary>
        /// Returns if an emulator only screen is passed.
        /// </summary>
        /// <param name="hostScreen"></param>        /// <returns></returns>
        public static bool IsEmulatorOnlyScreen(HostScreen hostScreen)
        {
            return hostScreen.Configuration.RecogLevel == RecognitionLevel.EmulatorOnly ||
                hostScreen.RecogLevel == RecognitionLevel.EmulatorOnly ||
                (hostScreen.RecogLevel == RecognitionLevel.Global &&
                hostScreen.Configuration.RecogLevel == RecognitionLevel.EmulatorOnly);
        }

        /// <summary>
        /// Returns if graphical or visual should be performed of the passed screen.
        /// </summary>
        /// <param name="hostScreen"></param>
        /// <returns></returns>
        public static bool IsGraphicalRecogition(HostScreen hostScreen)
        {
            return hostScreen.IsDesignMode || IsGraphicalScreen(hostScreen) || IsGraphicalOnlyScreen(hostScreen);
        }

        /// <summary>
        /// Returns if emulator recognition should be performed of the passed screen.
        /// </summary>
        /// <param name="hostScreen"></param>
        /// <returns></returns>
        public static bool IsEmulatorRecognition(HostScreen hostScreen)
        {
            // In design mode only the EmulatorOnly settings still force emulator recognition.
            return !hostScreen.IsDesignMode && IsEmulatorScreen(hostScreen) || IsEmulatorOnlyScreen(hostScreen);
        }

        /// <summary>
        /// Gets or sets the width of the screen border; otherwise zero.
        /// </summary>
        public int BorderWidth { get; internal set; }

        /// <summary>
        /// Gets or sets the offset into the host screen of the cursor.
        /// </summary>
        public int CursorPosition
        {
            get
            {
                return this.m_CursorPosition;
            }
            set
            {
                // Positions past the end of the PS are ignored and keep the old cursor. A valid
                // position clears CursorRRN.
                if (value >= this.PS.Length)
                {
                    return;
                }
                this.m_CursorPosition = value;
                this.CursorRRN = -1;
            }
        }

        /// <summary>
        /// Gets or sets the offset into the host of the home position.
        /// </summary>
        public int HomeCursorPosition { get; set; }

        /// <summary>
        /// Gets the decimal symbol to use with this screen.
        /// </summary>
        public string DecimalSymbol
        {
            get
            {
                string result = this.ScreenData.RegionInfo.Decimal;
                return this.GetText(ScreenPropertyCodes.PROP_SCR_DSPLY_DECIMAL, result);
            }
        }

        /// <summary>
        /// Gets or sets the row zero-based position of the row containing the display error message area.
        /// </summary>
        public int ErrorMessageRow { get; set; }

        /// <summary>
        /// Gets total field count
        /// </summary>
        public int FieldCount
        {
            [DebuggerStepThrough]
            get
            {
                return this.m_Fields.Count;
            }
        }

        /// <summary>
        /// Gets the list of fields on the screen.
        /// </summary>
        public List<HostField> Fields
        {
            [DebuggerStepThrough]
            get
            {
                return this.m_Fields;
            }
        }

        /// <summary>
        /// Gets or sets whether this screen is part of an error condition.
        /// </summary>
        public bool HasError
        {
            get
            {
                return (this.m_Flags & ScreenFlagHasError) != 0;
            }
            set
            {
                if (value)
                {
                    this.AddFlag(ScreenFlagHasError);
                }
                else
                {
                    this.RemoveFlag(ScreenFlagHasError);
                }
            }
        }

        /// <summary>
        /// Returns if there is more than one error string on this error screen.
        /// </summary>
        public bool HasErrorMore
        {
            get
            {
                return (this.m_Flags & ScreenFlagHasErrorMore) != 0;
            }
            set
            {
                if (value)
                {
                    this.AddFlag(ScreenFlagHasErrorMore);
                }
                else
                {
                    this.RemoveFlag(ScreenFlagHasErrorMore);
                }
            }
        }

        /// <summary>
        /// Returns if there is a grid in this screen or not.
        /// </summary>
        public bool HasGrid
        {
            get
            {
                return (this.m_Flags & ScreenFlagHasGrid) != 0;
            }
        }

        /// <summary>
        /// Returns if there is less than full ps data.
        /// </summary>
        public bool HasPS
        {
            get
            {
                return (this.m_Flags & ScreenFlagNoPS) == 0;
            }
        }

        /// <summary>
        /// Returns if the screen has a screen ID or not.
        /// </summary>
        public bool HasScreenID
        {
            get
            {
                return this.ScreenID != null;
            }
        }

        /// <summary>
        /// Gets or sets whether this screen has scroll up.
        /// </summary>
        public bool HasScrollUp
        {
            get
            {
                return (this.m_Flags & ScreenFlagHasScrollUp) != 0;
            }
            set
            {
                if (value)
                {
                    this.AddFlag(ScreenFlagHasScrollUp);
                }
                else
                {
                    this.RemoveFlag(ScreenFlagHasScrollUp);
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the screen has scroll down.
        /// </summary>
        public bool HasScrollDown
        {
            get
            {
                return (this.m_Flags & ScreenFlagHasScrollDown) != 0;
            }
            set
            {
                if (value)
                {
                    this.AddFlag(ScreenFlagHasScrollDown);
                }
                else
                {
                    this.RemoveFlag(ScreenFlagHasScrollDown);
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the screen is a dummy.
        /// </summary>
        public bool IsDummy { get; set; }

        /// <summary>
        /// Returns if emulator recognition applies to this screen.
        /// </summary>
        public bool IsEmulatorMode
        {
            get
            {
                return IsEmulatorRecognition(this);
            }
        }

        /// <summary>
        /// Returns if this screen is from the host or a session emulator.
        /// </summary>
        public bool IsFromHost
        {
            get
            {
                return (this.m_Flags & ScreenFlagFromHost) != 0;
            }
        }

        /// <summary>
        /// Returns if this screen is a help screen or not.
        /// </summary>
        public bool IsHelpScreen
        {
            get
            {
                return (this.m_Flags & ScreenFlagIsHelp) != 0;
            }
        }

        /// <summary>
        /// Returns whether this screen is a menu or not.
        /// </summary>
        public bool IsMenu
        {
            get
            {
                return (this.m_Flags & ScreenFlagIsMenu) != 0;
            }
        }

        /// <summary>
        /// Return if this screen has multiple matches to a table of screens.
        /// </summary>
        /// <remarks>
        /// It is possible in some cases to obtain multiple matches when comparing
        /// a host screen to a table of screens.
        /// </remarks>
        public bool IsMultMatch
        {
            get
            {
                return (this.m_Flags & ScreenFlagMultMatch) != 0;
            }
        }

        /// <summary>
        /// Returns if this screen has no layout.
        /// </summary>
        public bool IsNoLayout
        {
            get
            {
                return (this.m_Flags & ScreenFlagNoLayout) != 0;
            }
        }

        /// <summary>
        /// Returns if this might be an Open Access screen.
        /// </summary>
        public bool IsOpenAccessScreen { get; set; }

        /// <summary>
        /// Returns if the screen is an OS/400 PC5250 OS/400 Panel or not.
        /// </summary>
        public bool IsOS400Panel
        {
            get
            {
                return (this.m_Flags & ScreenFlagIsOs400Panel) != 0;
            }
            internal set
            {
                if (value)
                {
                    this.m_Flags |= ScreenFlagIsOs400Panel;
                }
                else
                {
                    this.m_Flags &= ~ScreenFlagIsOs400Panel;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether this screen is a popup screen.
        /// </summary>
        public bool IsPopup
        {
            get
            {
                return (this.m_Flags & ScreenFlagIsPopup) != 0;
            }
            internal set
            {
                if (value)
                {
                    this.AddFlag(ScreenFlagIsPopup);
                }
                else
                {
                    this.RemoveFlag(ScreenFlagIsPopup);
                }
            }
        }

        /// <summary>
        /// Returns if this screen recognized is right to left.
        /// </summary>
        public bool IsRightToLeft { get; internal set; }

        /// <summary>
        /// Gets the logical number of rows for this screen.
        /// </summary>
        public int LogicalRows { get; set; }

        /// <summary>
        /// Gets the logical number of columns for this screen.
        /// </summary>
        public int LogicalColumns { get; set; }

        /// <summary>
        /// Gets the map describing the recognized screen.
        /// </summary>
        /// <remarks>
        /// Typically this is to be used by the recognition dll when performing
        /// identification.  The map is a neutral graphical description of the screen.
        /// </remarks>
        public IdentifyMap Map { get; set; }

        /// <summary>
        /// Gets the next bundle number for this screen.
        /// </summary>
        public int NextBundleNumber { get; set; }

        /// <summary>
        /// Gets the Open Access Info properties
        /// </summary>
        public ref OpenAccessScreenInfo OA
        {
            [DebuggerStepThrough]
            get
            {
                return ref this.m_OpenAccessScreenInfo;
            }
        }

        /// <summary>
        /// Gets the PresentationSpace of the screen.
        /// </summary>
        public PresentationSpace PS { get; private set; }

        /// <summary>
        /// Gets the PS row count.
        /// </summary>
        public int PSRows { get; set; }

        /// <summary>
        /// Gets the PS column count.
        /// </summary>
        public int PSColumns { get; set; }

        /// <summary>
        /// Gets or sets the recognition level of the screen.
        /// </summary>
        public RecognitionLevel RecogLevel
        {
            get
            {
                // In design mode the level always reads as Graphical, whatever is stored.
                if (this.IsDesignMode)
                    return RecognitionLevel.Graphical;
                else
                    return this.m_RecogLevel;
            }
            set
            {
                this.m_RecogLevel = value;
            }
        }

        /// <summary>
        /// Gets the screen data used.
        /// </summary>
        public HostScreenData ScreenData
        {
            [DebuggerStepThrough]
            get
            {
                return this.m_HostScreenData;
            }
        }

        /// <summary>
        /// Gets or sets the screen id that has been matched by recognition to the host screen.
        /// </summary>
        public IScreenID ScreenID { get; set; }

        /// <summary>
        /// Gets the thousand symbol to use with this screen.
        /// </summary>
        public string ThousandSymbol
        {
            get
            {
                string result = this.ScreenData.RegionInfo.Thousand;
                return this.GetText(ScreenPropertyCodes.PROP_SCR_DSPLY_THOUSAND, result);
            }
        }

        /// <summary>
        /// Gets or sets the title of the screen.
        /// </summary>
        public string Title
        {
            get
            {
                return this.m_Title;
            }
            private set
            {
                this.m_Title = value;
            }
        }

        /// <summary>
        /// Gets or sets the offset into the history screen that this screen is displaying.
        /// </summary>
        internal int WindowOffset
        {
            get
            {
                return this.m_WindowOffset;
            }
            set
            {
                this.m_WindowOffset = value;
            }
        }

        /// <summary>
        /// Gets or sets the window offset from the top.
        /// </summary>
        public int WindowRow
        {
            get
            {
                return this.m_WindowRow;
            }
            set
            {
                this.m_WindowRow = value;
            }
        }

        /// <summary>
        /// Gets or sets the window offset from the left.
        /// </summary>
        public int WindowColumn
        {
            get
            {
                return this.m_WindowColumn;
            }
            set
            {
                this.m_WindowColumn = value;
            }
        }

        /// <summary>
        /// Gets or sets the window height in rows.
        /// </summary>
        public int WindowHeight { get; set; }

        /// <summary>
        /// Gets or sets the window width in columns.
        /// </summary>
        public int WindowWidth { get; set; }

        /// <summary>
        /// Returns if the passed screen ID matches the one on this screen.
        /// </summary>
        /// <param name="pID"></param>
        /// <returns></returns>
        public bool IsSameID(IScreenID pID)
        {
            IScreenID thisScreenID = this.ScreenID;
            IScreenID paramScreenID = pID;

            if (thisScreenID == null) return false;
            if (paramScreenID == null) return false;

            return thisScreenID.Name == paramScreenID.Name;
        }

        /// <summary>
        /// Adds a screen ID that has been applied to the host screen.
        /// </summary>
        /// <param name="screenID">The screen ID that was applied to the host screen.</param>
        internal void AddAppliedScreenID(IScreenID screenID)
        {
            this.m_AppliedScreenIDs.Add(screenID);
        }

        /// <summary>
        /// Clears all screen IDs that have been added to the screen.
        /// </summary>
        internal void ClearAppliedScreenIDs()
        {
            this.m_AppliedScreenIDs.Clear();
        }

        /// <summary>
        /// Returns the list of screen IDs that have been have been added to the host screen data.
        /// </summary>
        public ICollection<IScreenID> AppliedScreenIDs
        {
            get
            {
                // The returned view is read only but shows later changes to the list.
                return this.m_AppliedScreenIDs.AsReadOnly();
            }
        }

        /// <summary>
        /// Returns the final list of border locations for this screen.
        /// </summary>
        public ReadOnlyCollection<BorderLocation> BorderLocations
        {
            get
            {
                return this.m_BorderLocations.ToFlatList();
            }
        }

        /// <summary>
        /// Returns the final list of check values for this screen.
        /// </summary>
        public ReadOnlyCollection<CheckValueLocation> CheckValueLocations
        {
            get
            {
                return this.m_CheckValueLocations.ToFlatList();
            }
        }

        /// <summary>
        /// Gets list of filter locations (terminology changed at some point).
        /// </summary>
        public ReadOnlyCollection<FilterLocation> FilterLocations
        {
            get
            {
                return this.m_FilterLocations.ToFlatList();
            }
        }

        /// <summary>
        /// Returns the final list of sub marker locations for this screen.
        /// </summary>
        public ReadOnlyCollection<SubMarkerLocation> SubMarkerLocations
        {
            get
            {
                return this.m_SubMarkerLocations.ToFlatList();
            }
        }

        /// <summary>
        /// Returns if two presenation spaces are the same.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="prectInclude"></param>
        /// <returns></returns>
        internal int ComparePS(HostScreen s, Rectangle prectInclude)
        {
            return this.ComparePS(s, prectInclude, null);
        }

        /// <summary>
        /// Returns if two presenation spaces are the same.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="prectInclude"></param>
        /// <param name="prectExclude"></param>
        /// <returns></returns>
        internal int ComparePS(HostScreen s, Rectangle? prectInclude, Rectangle? prectExclude)
        {
            int r, c;
            ushort aA, aB;
            ushort aaA, aaB;
            bool bAttr = false;
            bool bAttrIdentify = false;
            bool bChar = false;
            bool bExclude = false;
            bool[] bSkip = new bool[MAXCOLS];
            int iMismatchedChars = 0;

            // A screen of a different size counts as one mismatch, so it never compares equal.
            if (this.PSRows != s.PSRows || this.PSColumns != s.PSColumns)
                return 1;

            int iPosFirst = 0;
            int iPosSecond = 0;

            ushort attrNull = HostHelper.PS_ATTR(CellNullAttribute);
            aaA = attrNull;
            aaB = attrNull;
            aB = attrNull;
            aA = attrNull;

            // If the host reported no error line (a negative value), the last logical row is used
            // as the error message row.
            int rowErrorMessage = ((this.ErrorMessageRow >= 0) ? this.ErrorMessageRow : (this.LogicalRows - 1));

            // On the error row a difference is tolerated only in columns that are not part of any
            // screen ID string of either screen. The columns that ID strings cover on that row are
            // marked as not skippable.
            for (c = 0; c < MAXCOLS; c++)
                bSkip[c] = true;

            if (this.HasScreenID)
                foreach (IdString idStr in this.ScreenID.IdStrings)
                {
                    if (idStr.Row == rowErrorMessage)
                    {
                        for (c = idStr.Column + idStr.Match.Length - 1; c >= idStr.Column; c--)
                            bSkip[Math.Min(c, MAXCOLS)] = false;
                    }
                }

            if (s.HasScreenID)
                foreach (IdString idStr in s.ScreenID.IdStrings)
                {
                    if (idStr.Row == rowErrorMessage)
                    {
                        for (c = idStr.Column + idStr.Match.Length - 1; c >= idStr.Column; c--)
                            bSkip[Math.Min(c, MAXCOLS)] = false;
                    }
                }

            for (r = 0; r < this.PSRows; r++)
            {
                for (c = 0; c < this.PSColumns; c++)
                {
                    bExclude = false;

                    // The exclude and include rectangles use inclusive bounds on both edges
                    // through Left/Right/Top/Bottom. A cell is compared only when it is outside
                    // the exclude rectangle and inside the include rectangle.
                    if (prectExclude != null)
                    {
                        Rectangle rectExclude = (Rectangle)prectExclude;
                        bExclude = true;

                        if (c < rectExclude.Left || c > rectExclude.Right || r < rectExclude.Top || r > rectExclude.Bottom)
                            bExclude = false;
                    }

                    if (!bExclude && prectInclude != null)
                    {
                        Rectangle rectInclude = (Rectangle)prectInclude;

                        if (c < rectInclude.Left || c > rectInclude.Right || r < rectInclude.Top || r > rectInclude.Bottom)
                            bExclude = true;
                    }

                    // aA and aB hold the attribute that governs the current cell, and aaA and aaB
                    // hold the attribute before it. Both start as the null attribute, so cells
                    // before the first attribute compare as unprotected-null. The attributes are
                    // tracked even for excluded cells, so the state is right when the compared
                    // area begins.
                    if ((this.PS[iPosFirst] & CellAttributeFlag) == CellAttributeFlag)
                    {
                        aaA = aA;
                        aA = HostHelper.PS_ATTR(this.PS[iPosFirst]);
                    }

                    if ((s.PS[iPosSecond] & CellAttributeFlag) == CellAttributeFlag)
                    {
                        aaB = aB;
                        aB = HostHelper.PS_ATTR(s.PS[iPosSecond]);
                    }

                    if (!bExclude)
                    {
                        // If both cells are attributes, only a difference is recorded; it is a
                        // soft difference and the scan continues.
                        if ((this.PS[iPosFirst] & CellAttributeFlag) == CellAttributeFlag &&
                            (s.PS[iPosSecond] & CellAttributeFlag) == CellAttributeFlag)
                        {
                            if (this.PS[iPosFirst] != s.PS[iPosSecond])
                                bAttr = true;
                        }
                        else if ((this.PS[iPosFirst] & CellAttributeFlag) == CellAttributeFlag &&
                            HostHelper.PS_CHAR(s.PS[iPosSecond]) == ' ')
                        {
                            if (aA != aaA)
                            {
                                if (r == rowErrorMessage && bSkip[c])
                                {
                                    bAttrIdentify = true;
                                }
                                else
                                {
                                    iMismatchedChars++;
                                    return iMismatchedChars;
                                }
                            }
                        }
                        else if ((s.PS[iPosSecond] & CellAttributeFlag) == CellAttributeFlag &&
                            HostHelper.PS_CHAR(this.PS[iPosFirst]) == ' ')
                        {
                            if (aB != aaB)
                            {
                                if (r == rowErrorMessage && bSkip[c])
                                {
                                    bAttrIdentify = true;
                                }
                                else
                                {
                                    iMismatchedChars++;
                                    return iMismatchedChars;
                                }
                            }
                        }
                        else if ((this.PS[iPosFirst] & CellAttributeFlag) == CellAttributeFlag ||
                            (s.PS[iPosSecond] & CellAttributeFlag) == CellAttributeFlag)
                        {
                            iMismatchedChars++;
                            return iMismatchedChars;
                        }
                        else
                        {
                            if (HostHelper.PS_CHAR(this.PS[iPosFirst]) != HostHelper.PS_CHAR(s.PS[iPosSecond]))
                            {
                                // Different characters inside unprotected (entry) areas of either
                                // screen are only recorded in bChar, because entry data is
                                // expected to differ. In protected text they are tolerated only on
                                // the skippable error row cells.
                                if ((aA & HostHelper.PS_ATTR(CellProtected)) !=
                                    HostHelper.PS_ATTR(CellProtected) ||
                                    (aB & HostHelper.PS_ATTR(CellProtected)) !=
                                    HostHelper.PS_ATTR(CellProtected))
                                {
                                    bChar = true;
                                }
                                else if (r == rowErrorMessage && bSkip[c])
                                {
                                    bAttrIdentify = true;
                                }
                                else
                                {
                                    iMismatchedChars++;
                                    return iMismatchedChars;
                                }
                            }
                        }
                    }
                    iPosFirst++;
                    iPosSecond++;
                }
            }

            // The early returns give 1 in every case, so this line returns at most 1.
            if (iMismatchedChars > 0)
                return iMismatchedChars;

            // The return value is positive for a hard mismatch, 0 for identical, and negative for
            // soft differences. The negative value carries bit flags: 1 for an attribute
            // difference, 2 for an error row difference and 4 for an entry character difference.
            // For example, an attribute change plus an entry text change gives -5. Bit 4 on its
            // own never makes the result non-zero.
            if (bAttr | bAttrIdentify)
                return -(((bAttr == true) ? 0x01 : 0x00) |
                    ((bAttrIdentify == true) ? 0x02 : 0x00) |
                    ((bChar == true) ? 0x04 : 0x00));

            return 0;
        }

        /// <summary>
        /// Returns the portion of one presentation space that is different than od another ps
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        internal Rectangle DeltaPS(HostScreen s)
        {
            int r;
            int c;
            ushort aA;
            ushort aB;
            ushort aaA;
            ushort aaB;
            bool bAttr = false;

            // Screens of different sizes report the whole screen as changed.
            if (this.PSRows != s.PSRows || this.PSColumns != s.PSColumns)
                return new Rectangle(0, 0, this.PSColumns - 1, this.PSRows - 1);

            // The rectangle starts inverted, with left and top at the maximum and right and bottom
            // at zero, so the first difference sets the bounds through Math.Min and Math.Max.
            Rectangle rect = Rectangle.FromLTRB(this.PSColumns - 1, this.PSRows - 1, 0, 0);
            int iPosFirst = 0;
            int iPosSecond = 0;

            ushort attrNull = HostHelper.PS_ATTR(CellNullAttribute);
            aaA = attrNull;
            aaB = attrNull;
            aB = attrNull;
            aA = attrNull;

            int rowErrorMessage = ((this.ErrorMessageRow >= 0) ? this.ErrorMessageRow : (this.LogicalRows - 1));

            for (r = 0; r < this.PSRows; r++)
            {
                for (c = 0; c < this.PSColumns; c++)
                {
                    if ((this.PS[iPosFirst] & CellAttributeFlag) == CellAttributeFlag)
                    {
                        aaA = aA;
                        aA = HostHelper.PS_ATTR(this.PS[iPosFirst]);
                    }

                    if ((s.PS[iPosSecond] & CellAttributeFlag) == CellAttributeFlag)
                    {
                        aaB = aB;
                        aB = HostHelper.PS_ATTR(s.PS[iPosSecond]);
                    }

                    // Cells where both sides are attributes are skipped here, unlike ComparePS.
                    // Differences on the error message row are never included.
                    if (((this.PS[iPosFirst] & CellAttributeFlag) != CellAttributeFlag) ||
                        ((s.PS[iPosSecond] & CellAttributeFlag) != CellAttributeFlag))
                    {
                        if ((this.PS[iPosFirst] & CellAttributeFlag) == CellAttributeFlag &&
                            HostHelper.PS_CHAR(s.PS[iPosSecond]) == ' ')
                        {
                            if (aA != aaA && r != rowErrorMessage)
                            {
                                int iLeft = Math.Min(c, rect.Left);
                                int iRight = Math.Max(c, rect.Right);
                                int iTop = Math.Min(r, rect.Top);
                                int iBot = Math.Max(r, rect.Bottom);

                                rect = new Rectangle(iLeft, iTop, iRight - iLeft, iBot - iTop);

                                bAttr = true;
                            }
                        }
                        else if ((s.PS[iPosSecond] & CellAttributeFlag) == CellAttributeFlag &&
                            HostHelper.PS_CHAR(this.PS[iPosFirst]) == ' ')
                        {
                            if (aB != aaB && r != rowErrorMessage)
                            {
                                int iLeft = Math.Min(c, rect.Left);
                                int iRight = Math.Max(c, rect.Right);
                                int iTop = Math.Min(r, rect.Top);
                                int iBot = Math.Max(r, rect.Bottom);

                                rect = new Rectangle(iLeft, iTop, iRight - iLeft, iBot - iTop);

                                bAttr = true;
                            }
                        }
                        else if (HostHelper.PS_CHAR(this.PS[iPosFirst]) != HostHelper.PS_CHAR(s.PS[iPosSecond]) &&
                            r != rowErrorMessage)
                        {
                            int iLeft = Math.Min(c, rect.Left);
                            int iRight = Math.Max(c, rect.Right);
                            int iTop = Math.Min(r, rect.Top);
                            int iBot = Math.Max(r, rect.Bottom);

                            rect = new Rectangle(iLeft, iTop, iRight - iLeft, iBot - iTop);

                            bAttr = true;
                        }
                    }
                    iPosFirst++;
                    iPosSecond++;
                }
            }

            // When nothing differs, an empty rectangle is returned, not the inverted start value.
            if (!bAttr)
                return new Rectangle();

            return rect;
        }

        /// <summary>
        /// Returns the PS cell at the row, col position.
        /// </summary>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        /// <returns></returns>
        internal uint Cell(int iRow, int iCol)
        {
            return this.Cell(iRow * this.PSColumns + iCol);
        }

        /// <summary>
        /// Returns the PS cell at the offset position.
        /// </summary>
        /// <param name="iOffset"></param>
        /// <returns></returns>
        internal uint Cell(int iOffset)
        {
            // An offset outside the PS gives 0, which reads as a plain cell with no attribute
            // flag, so the scanning loops can look one cell past the end.
            if (iOffset < 0 || iOffset >= this.PSRows * this.PSColumns)
                return 0;

            uint dwCell = this.PS[iOffset];

            // Before a map exists the raw PS cell is returned.
            if (this.Map == null)
                return dwCell;

            // The map can overlay the host PS. A new attribute becomes a null attribute with a
            // blank character. New text replaces the low 16 bits (the character) and clears the
            // attribute flag. When both are set, the text overlay is applied last and wins.
            if (this.Map[iOffset].IsNewAttribute)
            {
                dwCell |= CellAttributeFlag | CellNullAttribute;
                dwCell &= 0xffff0000; // remove old remnant
                dwCell |= (uint)' ';
            }
            if (this.Map[iOffset].IsNewText)
            {
                dwCell &= 0xffff0000; // remove old remnant
                dwCell |= this.Map[iOffset].Character;
                dwCell &= ~CellAttributeFlag;
            }

            return dwCell;
        }

        /// <summary>
        /// Creates a new field with the specified index and adds it at that position.
        /// </summary>
        /// <param name="iIndex">The index where the field should be added.</param>
        /// <returns>The field created.</returns>
        public HostField NewField(int iIndex)
        {
            HostField pFld = new HostField(this)
            {
                Class = FieldClass.FC_NULL
            };

            if (!this.AddField(pFld, iIndex))
                pFld = null;

            this.ResetRows();

            return pFld;
        }

        /// <summary>
        /// Creates a new field at the specified offset position.
        /// </summary>
        public HostField NewFieldAt(int iOffset)
        {
            return this.NewFieldAt(iOffset / this.PSColumns, iOffset % this.PSColumns);
        }

        /// <summary>
        /// Creates a new field at the specified row and column position.
        /// </summary>
        public HostField NewFieldAt(int r, int c)
        {
            if (r >= this.LogicalRows)
                r = this.LogicalRows;

            HostField pNew = new HostField(this)
            {
                Class = FieldClass.FC_NULL
            };

            if (!this.AddFieldAt(pNew, r, c))
            {
                pNew = null;
            }
            else
            {
                pNew.Row = r;
                pNew.Column = c;
            }

            return pNew;
        }

        /// <summary>
        /// Adds the field at the specified index.  If the index is -1 it is added in
        /// before the end.  Returns if the field was added.
        /// </summary>
        public bool AddField(HostField pFld, int iIndex)
        {
            // A negative index means "append before the trailing FC_END records". For example, if
            // the list ends with two FC_END entries, the field goes in front of them.
            if (iIndex < 0)
            {
                iIndex = this.m_Fields.Count;

                while (iIndex > 0)
                {
                    if (this.Fields[iIndex - 1].Class != FieldClass.FC_END)
                        break;

                    iIndex--;
                }
            }

            this.m_Fields.Insert(iIndex, pFld);

            // The index of every field after the insertion point is raised by one so that Index
            // stays equal to the list position.
            for (int i = iIndex; i < this.m_Fields.Count - 1; i++)
            {
                HostField pF = this.Fields[i + 1];
                pF.setIndex(pF.Index + 1);
            }

            pFld.setIndex(iIndex);
            pFld.Screen = this;

            this.ResetRows();
            this.OnHostFieldAdded?.Invoke(pFld);

            // Insertion always succeeds; callers that test the result never see false from here.
            return true;
        }

        /// <summary>
        /// Adds the passed field at the offset position.
        /// </summary>
        public bool AddFieldAt(HostField pNew, int iOffset)
        {
            return this.AddFieldAt(pNew, iOffset / this.PSColumns, iOffset % this.PSColumns);
        }

        /// <summary>
        /// Adds the passed field at the row and column position.
        /// </summary>
        public bool AddFieldAt(HostField pNew, int r, int c)
        {
            // Row 99, column 99 is the position used for fields that have no place on the screen.
            // Such fields go before the trailing FC_END records.
            if (r == 99 && c == 99)
                return this.AddField(pNew, -1);

            // Rows past the logical screen are pulled to the first row after it, so they sort
            // after all on-screen fields.
            if (r >= this.LogicalRows)
                r = this.LogicalRows;

            int iPos;

            // The field list is kept sorted by row and then column, and a new field is inserted at
            // its place. A field of length 0 goes before any field at the same position. A field
            // with a length goes after the fields at that position.
            for (iPos = 0; iPos < this.m_Fields.Count; iPos++)
            {
                HostField pFld = this.Fields[iPos];

                if (pFld.Class == FieldClass.FC_END)
                    break;

                if (r < pFld.Row)
                    break;

                if (r != pFld.Row)
                    continue;

                if (c < pFld.Column)
                    break;

                if (c != pFld.Column)
                    continue;

                if (pNew.Length == 0)
                    break;
            }

            if (!this.AddField(pNew, iPos))
                return false;

            pNew.Row = r;
            pNew.Column = c;

            this.ResetRows();

            return true;
        }

        /// <summary>
        /// Deletes the field at the idx but only the one and not children.
        /// </summary>
        /// <param name="idx"></param>
        private void DeleteFieldInner(int idx, bool justDelete = false)
        {
            // Children are deleted first, each one recursively with its own children. The field's
            // indexes change while this runs, so the field is looked up again by reference at
            // removal.
            HostField pField = this.Fields[idx];

            if (!justDelete) this.DeleteFieldChildren(pField);

            pField.Screen = null;
            pField.Link = null;
            pField.Next = null;
            pField.Parent = null;

            this.m_Fields.Remove(pField);
            this.ResetRows();

            // The bulk path skips the index renumbering, the clearing of references and the delete
            // event. Only FreeFields uses it, when the whole list is dropped.
            if (justDelete)
                return;

            // After removal, all indexes are renumbered. References from other fields to the
            // removed field are cleared so that no field points at a detached one.
            for (int i = 0; i < this.m_Fields.Count; i++)
            {
                HostField pFld = this.Fields[i];
                pFld.setIndex(i);

                if (object.ReferenceEquals(pFld.Link, pField))
                    pFld.Link = null;

                if (object.ReferenceEquals(pFld.Next, pField))
                    pFld.Next = null;

                if (object.ReferenceEquals(pFld.Parent, pField))
                    pFld.Parent = null;
            }

            this.OnHostFieldDeleted?.Invoke(pField);
        }

        /// <summary>
        /// Deletes the children of the passed field along with the
        /// passed one.
        /// </summary>
        /// <param name="pParentField"></param>
        private void DeleteFieldChildren(HostField pParentField)
        {
            bool bFinished = false;

            // The scan restarts after each delete, because deleting a child also removes its own
            // children and moves positions. It ends when no field has this parent.
            while (!bFinished)
            {
                bFinished = true;
                int i;

                for (i = this.m_Fields.Count - 1; i >= 0; i--)
                {
                    if (object.ReferenceEquals(this.Fields[i].Parent, pParentField))
                        break;
                }

                if (i >= 0)
                {
                    bFinished = false;
                    this.DeleteFieldInner(i);
                    for (int j = i; j < this.m_Fields.Count; j++)
                        this.Fields[j].setIndex(j);
                }
            }
        }

        /// <summary>
        /// Removes the field at the index.
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
        public bool DeleteField(int idx)
        {
            this.DeleteFieldInner(idx);
            this.ResetRows();
            return true;
        }

        /// <summary>
        /// Removes the passed field from the screen.
        /// </summary>
        /// <param name="pFld"></param>
        /// <returns></returns>
        public bool DeleteField(HostField pFld)
        {
            return this.DeleteField(pFld.Index);
        }

        /// <summary>
        /// References to the old field are moved to the replacement before the delete. Otherwise
        /// DeleteFieldInner would clear them, and the children of the old field would be deleted
        /// along with it.
        /// </summary>
        internal bool ReplaceField(int iIndex, HostField replaceWith)
        {
            for (int i = 0; i < this.m_Fields.Count; i++)
            {
                if (i != iIndex)
                {
                    if (object.ReferenceEquals(this.Fields[i].Parent, this.Fields[iIndex]))
                        this.Fields[i].Parent = replaceWith;

                    if (object.ReferenceEquals(this.Fields[i].Link, this.Fields[iIndex]))
                        this.Fields[i].Link = replaceWith;

                    if (object.ReferenceEquals(this.Fields[i].Next, this.Fields[iIndex]))
                        this.Fields[i].Next = replaceWith;
                }
            }

            if (!this.DeleteField(iIndex))
                return false;

            if (!this.AddField(replaceWith, iIndex))
                return false;

            return true;
        }

        /// <summary>
        /// Removes all fields from the screen.
        /// </summary>
        public void FreeFields()
        {
            // The reset event fires before the fields are detached, so handlers can still see the
            // full list.
            this.OnHostFieldsReset?.Invoke();

            for (int i = 0; i < this.m_Fields.Count; i++)
            {
                this.Fields[i].Screen = null;
            }

            while (this.m_Fields.Count != 0)
            {
                this.DeleteFieldInner(this.m_Fields.Count - 1, true);
            }

            this.m_Fields.Clear();

            this.ResetRows();
        }

        /// <summary>
        /// Finds a field at the passed offset.
        /// </summary>
        /// <remarks>
        /// Note that this field method may return null regardless
        /// if there is something at the position or not.
        /// </remarks>
        public HostField FindField(int iOffset)
        {
            return this.FindField(iOffset / this.PSColumns, iOffset % this.PSColumns);
        }

        /// <summary>
        /// Finds a field at the row and column position.
        /// </summary>
        public HostField FindField(int iRow, int iCol)
        {
            // Only bounds up to MAXROWS and MAXCOLS are checked. A row in range but past the
            // logical screen is looked up in the row slots.
            if (iRow < 0 || iRow > MAXROWS)
                return null;

            if (iCol < 0 || iCol > MAXCOLS)
                return null;

            this.CalculateRows();

            if (this.m_RowStart[iRow] == -1)
                return null;

            // The row index gives the range of list positions for the row. The range is searched
            // backward, so of several fields starting at the same column the last one in the list
            // wins. Fields of length 0, padding fields and FC_END entries are never returned.
            for (int iPos = this.m_RowEnd[iRow]; iPos >= this.m_RowStart[iRow]; iPos--)
            {
                if (iPos >= 0 && iPos < this.Fields.Count)
                {
                    HostField pFld = this.Fields[iPos];

                    if (pFld.Row != iRow ||
                        pFld.Length == 0 ||
                        pFld.Class == FieldClass.FC_MLE_PADDING_BLANKS ||
                        pFld.Class == FieldClass.FC_END)
                        continue;

                    if (pFld.Column == iCol)
                        return pFld;
                }
            }

            return null;
        }

        private HostField FindFieldByRowColLength(int row, int column, int length)
        {
            for (int i = 0; i < this.m_Fields.Count; i++)
            {
                if ((this.m_Fields[i].Row == row) &&
                    (this.m_Fields[i].Column == column) &&
                    (this.m_Fields[i].Length == length))
                {
                    // Zapped fields are skipped unless they are FC_END records, and anything at
                    // the 99, 99 position is never returned.
                    if (this.m_Fields[i].IsZapped == false ||
                        this.m_Fields[i].Class == FieldClass.FC_END)
                    {
                        if (this.m_Fields[i].Row != 99 && this.m_Fields[i].Column != 99)
                            return this.m_Fields[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a field that matches the passed unique identifier.
        /// </summary>
        public HostField FindFieldByID(uint dwID, bool searchZapped = false)
        {
            // ID 0 means "no ID" and never matches.
            if (dwID == 0)
                return null;

            for (int i = 0; i < this.m_Fields.Count; i++)
            {
                if (!searchZapped && this.Fields[i].IsZapped)
                    continue;

                if (this.Fields[i].ID == dwID)
                    return this.Fields[i];
            }

            return null;
        }

        /// <summary>
        /// Returns the field that the passed offset is in.
        /// </summary>
        /// <param name="offset"></param>
        /// <returns></returns>
        public HostField FindFieldByCursor(int offset)
        {
            for (int i = 0; i < this.m_Fields.Count; i++)
            {
                HostField pFld = this.Fields[i];

                if (pFld.Length == 0 ||
                    pFld.Class == FieldClass.FC_MLE_PADDING_BLANKS ||
                    pFld.Class == FieldClass.FC_END ||
                    pFld.IsAdded == true)
                    continue;

                // The field covers a linear range of cells from its start offset, so a long field
                // spans into the following rows. With 80 columns, a field at row 1, column 70 with
                // length 20 covers offsets 150 to 169.
                int iStart = pFld.Row * this.PSColumns + pFld.Column;
                int iEnd = iStart + pFld.Length;

                if (offset >= iStart && offset < iEnd)
                    return pFld;
            }

            return null;
        }

        /// <summary>
        /// Returns the field that matches the passed record format and name.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public HostField FindFieldByRecordFormatAndName(string format, string name)
        {
            for (int i = 0; i < this.m_Fields.Count; i++)
            {
                HostField pFld2 = this.Fields[i];

                if (pFld2.OA.Name != name)
                    continue;

                if (pFld2.OA.RecordFormat != format)
                    continue;

                return pFld2;
            }

            return null;
        }

        /// <summary>
        /// Moves the field at the index to the to index.
        /// </summary>
        /// <param name="iFromIndex"></param>
        /// <param name="iToIndex"></param>
        /// <returns></returns>
        public HostField MoveField(int iFromIndex, int iToIndex)
        {
            if (iToIndex < 0)
            {
                // A negative target means the place before the trailing FC_END records, as in
                // AddField.
                iToIndex = this.m_Fields.Count;

                while (iToIndex > 0)
                {
                    if (this.Fields[iToIndex - 1].Class != FieldClass.FC_END)
                        break;

                    iToIndex--;
                }
            }

            HostField pFld = this.Fields[iFromIndex];

            if (iFromIndex == iToIndex)
                return pFld;

            this.m_Fields.RemoveAt(iFromIndex);

            // After the field is removed, targets after the source shift down by one. Moving index
            // 2 to 5 therefore puts the field at 4, in front of the field that was at 5.
            if (iToIndex > iFromIndex)
                iToIndex--;

            if (iToIndex == this.m_Fields.Count)
            {
                this.m_Fields.Add(pFld);
            }
            else
            {
                this.m_Fields.Insert(iToIndex, pFld);
            }

            // Only the positions between source and target change, so only those are renumbered.
            for (int i = Math.Min(iFromIndex, iToIndex); i <= Math.Max(iFromIndex, iToIndex); i++)
            {
                this.Fields[i].setIndex(i);
            }

            this.ResetRows();

            this.OnHostFieldMoved?.Invoke(pFld, iFromIndex, iToIndex);

            return pFld;
        }

        /// <summary>
        /// Retrieves a field id for the next field.
        ///</summary>
        /// <remarks>
        /// Unique IDs are stored in screen properties; part of screen id.
        /// </remarks>
        public uint GetUniqueFieldID()
        {
            // The counter is kept in a screen property, so IDs stay unique across saves of this
            // screen. With no property the first ID is 1 and 2 is stored.
            uint dwRetID = (uint)this.GetLong(
                ScreenPropertyCodes.PROP_SCR_INTERNAL_UNIQUE_FIELD_ID, 1);

            // Get the next ID to be used, watch for rollover
            if (dwRetID + (uint)1 == uint.MaxValue)
                throw new InvalidOperationException("Unique ID will exceed numeric limit");

            this.SetLong(ScreenPropertyCodes.PROP_SCR_INTERNAL_UNIQUE_FIELD_ID, (int)dwRetID + 1);
            return dwRetID;
        }

        /// <summary>
        /// Returns if the a general option is set to show field choices.
        /// </summary>
        public bool ShowFieldChoices
        {
            get
            {
                ICategoryRules cat = this.Repository.Categories;
                return this.GetBoolean(ScreenPropertyCodes.PROP_SCR_DSPLY_SHOW_FLD_CHOICES,
                    cat.ShowFieldChoices);
            }
        }

        /// <summary>
        /// Returns if the a general option is set to show field markers
        /// </summary>
        public bool ShowFieldMarkers
        {
            get
            {
                ICategoryRules cat = this.Repository.Categories;
                return this.GetBoolean(ScreenPropertyCodes.PROP_SCR_DSPLY_SHOW_FLD_MARKERS,
                    cat.ShowFieldMarkers);
            }
        }

        /// <summary>
        /// Returns if the a general option is set to show subfile entry markers.
        /// </summary>
        public bool ShowSubfileOptions
        {
            get
            {
                ICategoryRules cat = this.Repository.Categories;
                return this.GetBoolean(ScreenPropertyCodes.PROP_SCR_DSPLY_SHOW_SFL_ENTRIES,
                    cat.ShowSubfileOptions);
            }
        }

        /// <summary>
        /// Returns if the a general option is set to show former screen information.
        /// </summary>
        public bool ShowScreenInfo
        {
            get
            {
                ICategoryRules cat = this.Repository.Categories;
                return this.GetBoolean(ScreenPropertyCodes.PROP_SCR_DSPLY_SHOW_FORM_INFO,
                    cat.ShowScreenInfo);
            }
        }

        /// <summary>
        /// Returns if the a general option is set to show output borders.
        /// </summary>
        public bool ShowOutputBorders
        {
            get
            {
                ICategoryRules cat = this.Repository.Categories;
                return this.GetBoolean(ScreenPropertyCodes.PROP_SCR_DSPLY_SHOW_OUT_BORDERS,
                    cat.ShowOutputBorders);
            }
        }

        /// <summary>
        /// Returns if the a general option is set to show document titles.
        /// </summary>
        public bool ShowTitle
        {
            get
            {
                ICategoryRules cat = this.Repository.Categories;
                return this.GetBoolean(ScreenPropertyCodes.PROP_SCR_DSPLY_SHOW_TITLE,
                    cat.ShowTitle);
            }
        }

        /// <summary>
        /// Returns if the a general option is set to show underlines in the advanced pane
        /// of the designer for fields that do not have a class.
        /// </summary>
        public bool ShowExIgnoreUnderline
        {
            get
            {
                ICategoryRules cat = this.Repository.Categories;
                return this.GetBoolean(ScreenPropertyCodes.PROP_SCR_EXPERT_SHOW_IGNORES,
                    cat.ShowAdvancedIgnoreUnderline);
            }
        }

        /// <summary>
        /// Returns if the a general option is set to show combo list values in the advanced pane
        /// of the designer.
        /// </summary>
        public bool ShowExComboListValues
        {
            get
            {
                return this.GetBoolean(ScreenPropertyCodes.PROP_SCR_EXPERT_SHOW_LIST_VALUES, true);
            }
        }

        /// <summary>
        /// Returns if the a general option is set to recognize subfiles.
        /// </summary>
        public bool RecogniseSubfiles
        {
            get
            {
                ICategoryRules cat = this.Repository.Categories;
                return this.GetBoolean(ScreenPropertyCodes.PROP_SCR_RECOG_SUBFILES,
                    cat.RecogniseSubfiles);
            }
        }

        /// <summary>
        /// Returns if the a general option is set to recognize menus.
        /// </summary>
        public bool RecogniseMenus
        {
            get
            {
                ICategoryRules cat = this.Repository.Categories;
                return this.GetBoolean(ScreenPropertyCodes.PROP_SCR_RECOG_POPUPS,
                    cat.RecogniseMenus);
            }
        }

        /// <summary>
        /// Returns if the a general option is set to recognize mle's (boxes formed by cells
        /// update the the same value.
        /// </summary>
        public bool RecogniseMles
        {
            get
            {
                ICategoryRules cat = this.Repository.Categories;
                return this.GetBoolean(ScreenPropertyCodes.PROP_SCR_RECOG_MLE_BOXES,
                    cat.RecogniseMLEs);
            }
        }

        /// <summary>
        /// Returns if the a general option is set to recognize combo boxes.
        /// </summary>
        public bool RecogniseComboBoxes
        {
            get
            {
                ICategoryRules cat = this.Repository.Categories;
                return this.GetBoolean(ScreenPropertyCodes.PROP_SCR_RECOG_CHOICES,
                    cat.RecogniseComboBoxes);
            }
        }

        /// <summary>
        /// Returns if the a general option is set to recognize date fields.
        /// </summary>
        public bool RecogniseDateFields
        {
            get
            {
                ICategoryRules cat = this.Repository.Categories;
                return this.GetBoolean(ScreenPropertyCodes.PROP_SCR_RECOG_DATE_FIELDS,
                    cat.RecogniseDateFields);
            }
        }

        public bool RecogniseCommandEntry
        {
            get
            {
                ICategoryRules cat = this.Repository.Categories;
                return this.GetBoolean(ScreenPropertyCodes.PROP_SCR_RECOG_COMMAND_ENTRY_FIELD,
                    cat.RecogniseCommandEntryFields);
            }
        }

        /// <summary>
        /// Returns if the a general option is set to recognize check boxes.
        /// </summary>
        public bool RecogniseCheckBoxes
        {
            get
            {
                ICategoryRules cat = this.Repository.Categories;
                return this.GetBoolean(ScreenPropertyCodes.PROP_SCR_RECOG_CHECK_BOXES,
                    cat.RecogniseCheckBoxes);
            }
        }

        /// <summary>
        /// Returns if the a general option is set to recognize radio buttons.
        /// </summary>
        public bool RecogniseRadioButtons
        {
            get
            {
                ICategoryRules cat = this.Repository.Categories;
                return this.GetBoolean(ScreenPropertyCodes.PROP_SCR_RECOG_RADIO_BUTTONS,
                    cat.RecogniseRadioButtons);
            }
        }

        public bool RecogniseSpinButtons
        {
            get
            {
                ICategoryRules cat = this.Repository.Categories;
                return this.GetBoolean(ScreenPropertyCodes.PROP_SCR_RECOG_SPIN_FIELDS,
                    cat.RecogniseSpinButtons);
            }
        }

        /// <summary>
        /// Returns if the a general option is set to recognize buttons.
        /// </summary>
        public bool RecognisePromptButtons
        {
            get
            {
                ICategoryRules cat = this.Repository.Categories;
                return this.GetBoolean(ScreenPropertyCodes.PROP_SCR_RECOG_PROMPT_BUTTONS,
                    cat.RecognisePromptButtons);
            }
        }

        /// <summary>
        /// Returns if the a general option is set to recognize hyper links.
        /// </summary>
        public bool RecogniseHyperLinks
        {
            get
            {
                ICategoryRules cat = this.Repository.Categories;
                return this.GetBoolean(ScreenPropertyCodes.PROP_SCR_RECOG_HYPERLINKS,
                    cat.RecogniseHyperlinks);
            }
        }

        /// <summary>
        /// Returns if the a general option is set to recognize urls (www's).
        /// </summary>
        public bool RecogniseUrls
        {
            get
            {
                ICategoryRules cat = this.Repository.Categories;
                return this.GetBoolean(ScreenPropertyCodes.PROP_SCR_RECOG_URLS,
                    cat.RecogniseURLs);
            }
        }

        /// <summary>
        /// Returns if lines should be recognized (bundles of separator cells).
        /// </summary>
        public bool RecogniseLines
        {
            get
            {
                ICategoryRules cat = this.Repository.Categories;
                return this.GetBoolean(ScreenPropertyCodes.PROP_SCR_LINES,
                    cat.RecogniseLines);
            }
        }

        /// <summary>
        /// Returns if the a general option is set to ignore unwritten fields in recognition.
        /// </summary>
        public bool RecogniseExIgnoreUnwritten
        {
            get
            {
                ICategoryRules cat = this.Repository.Categories;
                return this.GetBoolean(ScreenPropertyCodes.PROP_SCR_EXPERT_IGNORE_UNWRITTEN,
                    cat.RecogniseAdvancedIgnoreUnwritten);
            }
        }

        /// <summary>
        /// Returns if the a general option is set to recognize read only controls.
        /// </summary>
        public bool RecogniseExReadOnlyControls
        {
            get
            {
                ICategoryRules cat = this.Repository.Categories;
                return this.GetBoolean(ScreenPropertyCodes.PROP_SCR_EXPERT_READONLY_CONTROLS,
                    cat.RecogniseAdvancedReadOnlyControls);
            }
        }

        public bool RecogniseExFieldPrompts
        {
            get
            {
                return this.GetBoolean(ScreenPropertyCodes.PROP_SCR_EXPERT_RECOGNIZE_PROMPTS, true);
            }
        }

        public bool RecogniseExFieldChoices
        {
            get
            {
                return this.GetBoolean(ScreenPropertyCodes.PROP_SCR_EXPERT_EX_FLD_RECOGNITION, true);
            }
        }

        /// <summary>
        /// Returns if the a general option is set to use smarting filtering for combo field values.
        /// </summary>
        public bool FilterSmart
        {
            get
            {
                IComboFieldRules cmb = this.Repository.ComboFields;
                return this.GetBoolean(ScreenPropertyCodes.PROP_SCR_FILTER_SMART,
                    cmb.UseSmartChoiceFiltering);
            }
        }

        /// <summary>
        /// Returns if the a general option is set to use date filtering for combo field values.
        /// </summary>
        public bool FilterDateFmt
        {
            get
            {
                IComboFieldRules cmb = this.Repository.ComboFields;
                return this.GetBoolean(ScreenPropertyCodes.PROP_SCR_FILTER_DATEFMT,
                    cmb.UseDateFiltering);
            }
        }

        /// <summary>
        /// Returns if the a general option is set to use numeric range filtering for combo field values.
        /// </summary>
        public bool FilterNumRange
        {
            get
            {
                IComboFieldRules cmb = this.Repository.ComboFields;
                return this.GetBoolean(ScreenPropertyCodes.PROP_SCR_FILTER_NUMRANGE,
                    cmb.UseNumericRangeFiltering);
            }
        }

        /// <summary>
        /// Determines if there are fields with temp properties to apply.
        /// </summary>
        public void ApplyTempProps()
        {
            for (int i = this.m_Fields.Count - 1; i >= 0; i--)
            {
                // Only the trailing FC_END records are processed. The walk goes from the end and
                // stops at the first field that is not FC_END.
                if (this.Fields[i].Class != FieldClass.FC_END)
                    return;

                bool isAdded = false;
                int oldIdx = 0;

                // An FC_END record is applied to the first earlier field at the same row and
                // column whose current or original length matches. Zapped, added and untyped null
                // or entry fields are skipped. Its ID and parent are then taken from the copied
                // properties.
                for (int j = 0; j < i; j++)
                {
                    if (this.Fields[j].Row != this.Fields[i].Row)
                        continue;

                    if (this.Fields[j].Column != this.Fields[i].Column)
                        continue;

                    if (this.Fields[j].Length != this.Fields[i].Length &&
                        this.Fields[j].OriginalLength != this.Fields[i].Length)
                        continue;

                    if (this.Fields[j].IsZapped || this.Fields[j].IsAdded)
                        continue;

                    if ((uint)this.Fields[j].Class == (uint)FieldClass.FC_NULL &&
                        this.Fields[j].Type == 0)
                        continue;

                    if (this.Fields[j].Class == FieldClass.FC_ENTRY &&
                        this.Fields[j].Type == 0)
                        continue;

                    isAdded = true;
                    oldIdx = j;

                    // The last argument is true only when the screen did not come from the host.
                    this.Fields[j].CopyPropertiesFrom(this.Fields[i], !this.IsFromHost);

                    if (this.Fields[j].IsSet(FieldPropertyCodes.PROP_FLD_INTERNAL_ID))
                        this.Fields[j].ID = (uint)this.Fields[j].GetLong(FieldPropertyCodes.PROP_FLD_INTERNAL_ID, 0);

                    if (this.Fields[j].IsSet(FieldPropertyCodes.PROP_FLD_INTERNAL_PARENT))
                        this.Fields[j].Parent = this.FindFieldByID((uint)this.Fields[j].GetLong(
                            FieldPropertyCodes.PROP_FLD_INTERNAL_PARENT, 0));

                    break;
                }

                // Once applied, the record is deleted, together with any other FC_END records for
                // the same field that lie between the two. i is lowered for each of those so that
                // it still points at the right place.
                if (isAdded)
                {
                    this.DeleteField(i);

                    for (int j = oldIdx + 1; j < i; j++)
                    {
                        if (this.Fields[j].Class == FieldClass.FC_END &&
                            this.Fields[j].Row == this.Fields[oldIdx].Row &&
                            this.Fields[j].Column == this.Fields[oldIdx].Column &&
                            this.Fields[j].Length == this.Fields[oldIdx].Length)
                        {
                            this.DeleteField(j);
                            j--;
                            i--;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the number of rows for the row index.
        /// </summary>
        public int RowCount(int r)
        {
            this.CalculateRows();

            // Rows outside the logical screen share the overflow slot MAXROWS.
            if (r >= this.LogicalRows)
                r = MAXROWS;

            if (this.m_RowStart[r] == -1)
                return 0;

            // Start and end are list positions, so a row with fields at 3 and 5 has a count of 3
            // even if the field at 4 belongs elsewhere. The list is kept sorted, so positions in
            // that range are normally on the same row.
            return this.m_RowEnd[r] - this.m_RowStart[r] + 1;
        }

        /// <summary>
        /// Returns the first field that starts on the specified row.
        /// </summary>
        public int RowFirst(int r)
        {
            this.CalculateRows();

            if (r >= this.LogicalRows)
                r = MAXROWS;

            return this.m_RowStart[r];
        }

        /// <summary>
        /// Returns the last field that ends on the specified row.
        /// </summary>
        public int RowLast(int r)
        {
            this.CalculateRows();

            if (r >= this.LogicalRows)
                r = MAXROWS;

            return this.m_RowEnd[r];
        }

        /// <summary>
        /// Ensures that the row counts are set appropriately.
        /// </summary>
        public bool CalculateRows()
        {
            // The row index is rebuilt only after ResetRows. Every change to the field list must
            // call ResetRows, or these lookups return stale positions.
            if (!this.m_RowsInvalid)
                return true;

            for (int i = 0; i <= MAXROWS; i++)
            {
                this.m_RowStart[i] = -1;
                this.m_RowEnd[i] = -1;
            }

            for (int i = 0; i < this.m_Fields.Count; i++)
            {
                // Indexes are renumbered as part of the rebuild, so a lookup also repairs stale
                // Index values.
                this.Fields[i].setIndex(i);

                if (this.Fields[i].Class != FieldClass.FC_END)
                {
                    int iRow = this.Fields[i].Row;

                    // The arrays hold MAXROWS + 1 slots. The last slot collects fields with a
                    // negative row or a row past the logical screen.
                    if (iRow < 0 || iRow >= this.LogicalRows)
                        iRow = MAXROWS;

                    if (this.m_RowStart[iRow] == -1)
                        this.m_RowStart[iRow] = i;

                    this.m_RowEnd[iRow] = i;
                }
            }

            this.m_RowsInvalid = false;
            return true;
        }

        /// <summary>
        /// Marks the row counts as needing to be recalculated.
        /// </summary>
        internal void ResetRows()
        {
            this.m_RowsInvalid = true;
        }

        /// <summary>
        /// Bundles two fields together.
        /// </summary>
        /// <remarks>
        /// Bundling fields is abstract relationship between to fields whereby they are linked using
        /// the next pointer.
        /// </remarks>
        internal void Bundle(HostField pFld1, HostField pFld2)
        {
            int Bundle1;
            int Bundle2;
            HostField pCurrent = null;

            Bundle1 = pFld1.GetShort(FieldPropertyCodes.PROP_FLD_INTERNAL_BUNDLE_ID, 0);
            Bundle2 = pFld2.GetShort(FieldPropertyCodes.PROP_FLD_INTERNAL_BUNDLE_ID, 0);

            // If the first field is not bundled and the second is then switch Bundle var's
            if (Bundle1 == 0 && Bundle2 != 0)
            {
                Bundle1 = Bundle2;
                Bundle2 = 0;
                HostField pTmp = pFld1;
                pFld1 = pFld2;
                pFld2 = pTmp;
            }

            // if the fields are not bundled then bundle them
            if (Bundle1 == 0 && Bundle2 == 0)
            {
                // Two unbundled fields start a new bundle with the next free number.
                Bundle1 = this.NextBundleNumber;
                this.NextBundleNumber++;
            }

            // if the second field is bundled then move it to the 
            // new bundle of the first field
            if (Bundle2 > 0)
            {
                for (int i = 0; i < this.m_Fields.Count; i++)
                {
                    if (this.Fields[i].Class != FieldClass.FC_END &&
                        (this.Fields[i].GetShort(FieldPropertyCodes.PROP_FLD_INTERNAL_BUNDLE_ID, 0) == Bundle2 ||
                        this.Fields[i].GetShort(FieldPropertyCodes.PROP_FLD_INTERNAL_BUNDLE_ID, 0) == Bundle1))
                    {
                        this.Fields[i].SetShort(FieldPropertyCodes.PROP_FLD_INTERNAL_BUNDLE_ID, (short)Bundle1);

                        this.Fields[i].Next = null;
                        if (pCurrent != null)
                            pCurrent.Next = this.Fields[i];

                        pCurrent = this.Fields[i];
                    }
                }

                return;
            }

            // Change the bundle id of both fields
            pFld1.SetShort(FieldPropertyCodes.PROP_FLD_INTERNAL_BUNDLE_ID, (short)Bundle1);
            pFld2.SetShort(FieldPropertyCodes.PROP_FLD_INTERNAL_BUNDLE_ID, (short)Bundle1);

            // Make a linked list of all the two fields
            for (int i = 0; i < this.m_Fields.Count; i++)
            {
                if (this.Fields[i].GetShort(FieldPropertyCodes.PROP_FLD_INTERNAL_BUNDLE_ID, 0) == Bundle1)
                {
                    this.Fields[i].Next = null;
                    if (pCurrent != null)
                        pCurrent.Next = this.Fields[i];

                    pCurrent = this.Fields[i];
                }
            }
        }

        /// <summary>
        /// Returns the index of the first field.
        /// </summary>
        internal int FirstInRange(int iStart, int iEnd, int iLink)
        {
            // For a bundled link field, the walk starts at the next field in its bundle instead of
            // the range start. An empty range gives -1.
            if (iLink != -1 && this.Fields[iLink].IsBundled && this.Fields[iLink].Next != null)
                return this.Fields[iLink].Next.Index;

            if (iStart > iEnd)
                return -1;

            return iStart;
        }

        /// <summary>
        /// Returns the index of the next field.
        /// </summary>
        internal int NextInRange(int iEnd, int iLoop)
        {
            // Bundled fields are walked only through their Next chain; -1 ends the walk at the end
            // of the chain. Unbundled fields step by index up to iEnd.
            if (iLoop != -1 && this.Fields[iLoop].IsBundled)
            {
                if (this.Fields[iLoop].Next != null)
                    return this.Fields[iLoop].Next.Index;

                return -1;
            }

            if (iLoop < iEnd)
                return iLoop + 1;

            return -1;
        }

        /// <summary>
        /// Loads the screen and fields records for the passed IScreenID. 
        /// Updates this HostObject.
        /// </summary>
        /// <remarks>
        /// The optional callback captures type errors
        /// while reading the screen buffer.
        /// </remarks>
        public void Load(IScreenID pID, bool loadScreenProperties, PropertyTypeErrorCallbackDelegate callback = null)
        {
            this.ScreenID = pID;

            byte[] screenBuffer = ReadScrRec(this.Repository, pID);

            // ReadScrRec returns an empty array for an empty record and throws when no record
            // exists. A buffer of zero or one byte loads nothing, but ScreenID has already been
            // set.
            if (screenBuffer == null || screenBuffer.Length <= 1)
                return;

            using (MemoryStream ms = new MemoryStream(screenBuffer))
            {
                ScreenReader screenReader = new ScreenReader(new BufferReader(ms), callback);
                this.LoadScrRec(screenReader, loadScreenProperties);

                // apply new max window info before loading fields
                // the new outside area must be marked first
                this.MarkOutsideArea(pID);

                // Field records are loaded only when graphical recognition applies. An emulator
                // screen keeps its screen properties but gets no stored fields.
                if (IsGraphicalRecogition(this))
                {
                    foreach (ScreenReader.Field f in screenReader.Fields)
                        this.LoadFldRec(f, pID);
                }

                // The popup flag is taken from the loaded screen properties and overrides what
                // InitFromScreenData or MarkOutsideArea set.
                this.IsPopup = this.GetBoolean(ScreenPropertyCodes.PROP_SCR_MATCHING_IS_POPUP, false);
            }
        }

        /// <summary>
        /// Returns a tuple representing a serializes screen.
        /// </summary>
        /// <returns></returns>
        public Tuple<HostScreenData, byte[]> Serialize()
        {
            // The map is applied first, so the fields flagged as coming from the map match what
            // SaveIdentifiedFields writes.
            this.ApplyMap();

            return Tuple.Create(
                this.SerializePresentationSpace(),
                this.SerializeScreen());
        }

        /// <summary>
        /// Implementation of ToXElement.
        /// </summary>
        /// <param name="element"></param>
        public XElement ToXElement(XElement element)
        {
            XmlScreenWriter screenWriter = new XmlScreenWriter(element);

            this.SaveAlteredScreenText(screenWriter);
            this.SaveIdentifiedFields(screenWriter);

            XmlPropertyWriter xPropWriter = new XmlPropertyWriter();

            foreach (var key in this.PropertyBag.Properties)
            {
                Property t = this.PropertyBag[key.Key];
                object v = t.Value;

                if (t.PropertyTypeCode == PropertyTypeCode.TYPE_NONE)
                {
                    DebugSingleton.Trace("Property has no public type specified and cannot be saved.");
                    continue;
                }

                xPropWriter.WriteOldFormatValue((short)t.PropertyCode, (byte)t.PropertyTypeCode,
                    Value.Converter.ToValue(v));
            }

            element.Add(xPropWriter.XElement);

            // Zapped fields are written only as FC_END property records.
            for (int i = 0; i < this.m_Fields.Count; i++)
            {
                if (!this.m_Fields[i].IsZapped || this.m_Fields[i].Class == FieldClass.FC_END)
                    this.m_Fields[i].writeField(screenWriter);
            }

            return element;
        }

        /// <summary>
        /// Marks all cells in a screen that are not within the window or
        /// dialog boundaries.
        /// </summary>
        private void MarkOutsideArea(IScreenID pID)
        {
            // A screen ID without PS data leaves the window, logical size and map unchanged.
            if (!pID.HasPs)
                return;

            int iPosition;
            // The stored window origin is shifted by WindowOffset, the offset where the ID
            // matched. Then it is split back into row and column. With 80 columns, WindowRow 2,
            // WindowColumn 5 and offset 80 give position 245, so the result is row 3, column 5.
            iPosition = pID.WindowRow * this.PSColumns + pID.WindowColumn + this.WindowOffset;
            this.WindowRow = iPosition / this.PSColumns;
            this.WindowColumn = iPosition % this.PSColumns;
            this.WindowWidth = pID.WindowWidth;
            this.WindowHeight = pID.WindowHeight;

            this.LogicalRows = this.PSRows;
            this.LogicalColumns = this.PSColumns;

            // A logical screen ID fixes the logical size at 24 by 80 whatever the PS size is, and
            // the window is clipped to fit. For example, a window at column 70 with width 20
            // becomes width 10.
            if (((int)pID.Flags & ScreenIDFlagLogical) == ScreenIDFlagLogical)
            {
                this.LogicalRows = MINROWS;
                this.LogicalColumns = MINCOLS;

                this.WindowWidth = Math.Min(this.WindowWidth, this.LogicalColumns - this.WindowColumn);
                this.WindowHeight = Math.Min(this.WindowHeight, this.LogicalRows - this.WindowRow);
            }

            if (((int)pID.Flags & ScreenIDFlagMoving) == ScreenIDFlagMoving)
            {
                this.BorderWidth = 2;

                if (pID.WindowRow == 0 && pID.WindowColumn == 0 &&
                    pID.WindowWidth == this.LogicalColumns &&
                    pID.WindowHeight == this.LogicalRows)
                    this.m_Flags &= ~ScreenFlagIsPopup;
            }

            // Every cell outside the window becomes FC_OUTSIDE. Cells inside that were outside
            // before are reset to FC_NULL, so a window that moved or grew does not keep stale
            // outside cells. Cells inside that already have a class keep it.
            iPosition = 0;

            for (int r = 0; r < this.PSRows; r++)
            {
                for (int c = 0; c < this.PSColumns; c++)
                {
                    if (r < this.WindowRow || r >= this.WindowRow + this.WindowHeight ||
                            c < this.WindowColumn || c >= this.WindowColumn + this.WindowWidth)
                    {
                        this.Map[iPosition].Class = FieldClass.FC_OUTSIDE;
                    }
                    else
                    {
                        if (this.Map[iPosition].Class == FieldClass.FC_OUTSIDE)
                            this.Map[iPosition].Class = FieldClass.FC_NULL;
                    }

                    iPosition++;
                }
            }
        }

        /// <summary>
        /// Updates the recognition level of this screen; merges.
        /// </summary>
        private void UpdateRecognitionLevel()
        {
            // The stored level is merged with the current one by a fixed precedence: EmulatorOnly,
            // then GraphicalOnly, then Emulator (0), then Graphical, then anything else. A side
            // that already holds a higher level wins, so a screen-level Emulator never downgrades
            // a configuration-level GraphicalOnly. A missing property reads as -1 and falls to the
            // last step.
            RecognitionLevel dwScreenLevel = (RecognitionLevel)this.GetShort(
                ScreenPropertyCodes.PROP_SCR_RECOG_LEVEL, (short)-1);

            // backwards compatibility
            if ((int)dwScreenLevel == 1)
                dwScreenLevel = RecognitionLevel.Graphical;

            if (dwScreenLevel == RecognitionLevel.EmulatorOnly)
            {
                this.RecogLevel = dwScreenLevel;
                return;
            }

            if (this.RecogLevel == RecognitionLevel.EmulatorOnly)
                return;

            if (dwScreenLevel == RecognitionLevel.GraphicalOnly)
            {
                this.RecogLevel = dwScreenLevel;
                return;
            }

            if (this.RecogLevel == RecognitionLevel.GraphicalOnly)
                return;

            if (dwScreenLevel == 0)
            {
                this.RecogLevel = dwScreenLevel;
                return;
            }

            if (this.RecogLevel == 0)
                return;

            if (dwScreenLevel == RecognitionLevel.Graphical)
            {
                this.RecogLevel = dwScreenLevel;
                return;
            }

            if (this.RecogLevel == RecognitionLevel.Graphical)
                return;

            this.RecogLevel = dwScreenLevel;
        }

        /// <summary>
        /// Saves the host screen data to the file name; no properties applied.
        /// </summary>
        /// <param name="fileName">The name of the file contained the output.</param>
        public void SaveScreenData(string fileName)
        {
            // Field format words of fields that were not added by hand are written back into a
            // copy of the host data at their output positions. The screen's own data is not
            // changed.
            var fixedData = new HostScreenData.Builder(this.ScreenData);

            for (int i = 0; i < this.FieldCount; i++)
            {
                var curField = this.m_Fields[i];
                if (curField.IsAdded)
                    continue;

                if (curField.IsSet(FieldPropertyCodes.PROP_FLD_INTERNAL_FFW))
                {
                    fixedData.AddFieldFormatWord(curField.OutRow, curField.OutColumn,
                        curField.FieldFormatWord);
                }
            }

            var data = fixedData.Build();

            data.Save(fileName);
        }

        /// <summary>
        /// Load screen data.
        /// This class property from the 'old style' screen record. 
        /// </summary>
        /// <remarks>
        /// These properties are categories, modi.
        /// There are some supporting object that are attached to these properties
        /// such as a font that must be 'read' from another record.
        /// </remarks>
        private void LoadScrRec(ScreenReader screenReader, bool bLoadProps)
        {
            foreach (var prop in screenReader.Properties.Values)
            {
                var val = prop.Value;
                var code = prop.prop;
                var type = prop.type;

                // When bLoadProps is false no property is added, but the recognition level is
                // still merged at the end.
                if (bLoadProps)
                {
                    // This is a workaround and should be removed when doing major
                    // serialization cleanup.
                    if ((uint)ScreenPropertyCodes.PROP_SCR_CANT_APPLY_TABLE == code ||
                        (uint)ScreenPropertyCodes.PROP_SCR_INCLUDE_TABLE == code)
                    {
                        // The two table properties are merged rather than replaced. The last
                        // element of the stored list is dropped first, and then the entries
                        // already on the screen are added without duplicates. The property is
                        // written only if the merged list is not empty.
                        ByteList<int> sa = new ByteList<int>((byte[])val);
                        if (sa.Count > 0)
                        {
                            sa.RemoveAt(sa.Count - 1);
                        }

                        var curVal = this.GetValue(code, null) as byte[];
                        if (curVal != null)
                        {
                            sa.AddUnique(new ByteList<int>(curVal));
                        }

                        if (sa.Count > 0)
                        {
                            this.SetValue(code, PropertyTypeCode.TYPE_BINARY, sa.Serialize());
                        }
                    }
                    else
                    {
                        switch ((ScreenPropertyCodes)code)
                        {
                            // The stored unique field ID is added only when it is not below the
                            // current counter, so loading an older record never moves the counter
                            // back. A lower stored value is ignored.
                            case ScreenPropertyCodes.PROP_SCR_INTERNAL_UNIQUE_FIELD_ID:
                                {
                                    uint dw = (uint)this.GetLong(
                                        ScreenPropertyCodes.PROP_SCR_INTERNAL_UNIQUE_FIELD_ID, 1);

                                    if ((uint)val >= dw && !AddProperty(code, (PropertyTypeCode)type, Value.Converter.ToObject(val)))
                                    {
                                        throw new NewlookRuntimeException("Unable to add screen property!");
                                    }

                                    break;
                                }
                            // The packed short is expanded into one boolean property per bit. Bit
                            // 0x800 maps to command entry and 0x1000 to lines; the other bits run
                            // in order from 0x01 up to 0x400. Each property must be added
                            // successfully or loading throws.
                            case ScreenPropertyCodes.PROP_SCR_RECOG_SCREENIDFLAGS:
                                {
                                    short value = (short)val;

                                    bool flagVal = (value & 0x01) != 0;
                                    if (!this.AddProperty(ScreenPropertyCodes.PROP_SCR_RECOG_SUBFILES, PropertyTypeCode.TYPE_BOOLEAN, flagVal))
                                        throw new NewlookRuntimeException("Unable to add screen property!");

                                    flagVal = (value & 0x02) != 0;
                                    if (!this.AddProperty(ScreenPropertyCodes.PROP_SCR_RECOG_POPUPS, PropertyTypeCode.TYPE_BOOLEAN, flagVal))
                                        throw new NewlookRuntimeException("Unable to add screen property!");

                                    flagVal = (value & 0x04) != 0;
                                    if (!this.AddProperty(ScreenPropertyCodes.PROP_SCR_RECOG_MLE_BOXES, PropertyTypeCode.TYPE_BOOLEAN, flagVal))
                                        throw new NewlookRuntimeException("Unable to add screen property!");

                                    flagVal = (value & 0x08) != 0;
                                    if (!this.AddProperty(ScreenPropertyCodes.PROP_SCR_RECOG_CHOICES, PropertyTypeCode.TYPE_BOOLEAN, flagVal))
                                        throw new NewlookRuntimeException("Unable to add screen property!");

                                    flagVal = (value & 0x10) != 0;
                                    if (!this.AddProperty(ScreenPropertyCodes.PROP_SCR_RECOG_DATE_FIELDS, PropertyTypeCode.TYPE_BOOLEAN, flagVal))
                                        throw new NewlookRuntimeException("Unable to add screen property!");

                                    flagVal = (value & 0x20) != 0;
                                    if (!this.AddProperty(ScreenPropertyCodes.PROP_SCR_RECOG_RADIO_BUTTONS, PropertyTypeCode.TYPE_BOOLEAN, flagVal))
                                        throw new NewlookRuntimeException("Unable to add screen property!");

                                    flagVal = (value & 0x40) != 0;
                                    if (!this.AddProperty(ScreenPropertyCodes.PROP_SCR_RECOG_CHECK_BOXES, PropertyTypeCode.TYPE_BOOLEAN, flagVal))
                                        throw new NewlookRuntimeException("Unable to add screen property!");

                                    flagVal = (value & 0x80) != 0;
                                    if (!this.AddProperty(ScreenPropertyCodes.PROP_SCR_RECOG_URLS, PropertyTypeCode.TYPE_BOOLEAN, flagVal))
                                        throw new NewlookRuntimeException("Unable to add screen property!");

                                    flagVal = (value & 0x800) != 0;
                                    if (!this.AddProperty(ScreenPropertyCodes.PROP_SCR_RECOG_COMMAND_ENTRY_FIELD, PropertyTypeCode.TYPE_BOOLEAN, flagVal))
                                        throw new NewlookRuntimeException("Unable to add screen property!");

                                    flagVal = (value & 0x100) != 0;
                                    if (!this.AddProperty(ScreenPropertyCodes.PROP_SCR_RECOG_SPIN_FIELDS, PropertyTypeCode.TYPE_BOOLEAN, flagVal))
                                        throw new NewlookRuntimeException("Unable to add screen property!");

                                    flagVal = (value & 0x200) != 0;
                                    if (!this.AddProperty(ScreenPropertyCodes.PROP_SCR_RECOG_PROMPT_BUTTONS, PropertyTypeCode.TYPE_BOOLEAN, flagVal))
                                        throw new NewlookRuntimeException("Unable to add screen property!");

                                    flagVal = (value & 0x400) != 0;
                                    if (!this.AddProperty(ScreenPropertyCodes.PROP_SCR_RECOG_HYPERLINKS, PropertyTypeCode.TYPE_BOOLEAN, flagVal))
                                        throw new NewlookRuntimeException("Unable to add screen property!");

                                    flagVal = (value & 0x1000) != 0;
                                    if (!this.AddProperty(ScreenPropertyCodes.PROP_SCR_LINES, PropertyTypeCode.TYPE_BOOLEAN, flagVal))
                                        throw new NewlookRuntimeException("Unable to add screen property!");
                                    break;
                                }
                            case ScreenPropertyCodes.PROP_SCR_EXPERT_FLAGS:
                                {
                                    short value = (short)val;

                                    bool flagVal = (value & 0x01) != 0;
                                    if (!this.AddProperty(ScreenPropertyCodes.PROP_SCR_EXPERT_IGNORE_UNWRITTEN, PropertyTypeCode.TYPE_BOOLEAN, flagVal))
                                        throw new NewlookRuntimeException("Unable to add screen property!");

                                    flagVal = (value & 0x02) != 0;
                                    if (!this.AddProperty(ScreenPropertyCodes.PROP_SCR_EXPERT_READONLY_CONTROLS, PropertyTypeCode.TYPE_BOOLEAN, flagVal))
                                        throw new NewlookRuntimeException("Unable to add screen property!");
                                    break;
                                }
                            case ScreenPropertyCodes.PROP_SCR_DISPLAY_SHOW_FLGS:
                                {
                                    short value = (short)val;

                                    bool flagVal = (value & 0x01) != 0;
                                    if (!this.AddProperty(ScreenPropertyCodes.PROP_SCR_DSPLY_SHOW_FLD_CHOICES, PropertyTypeCode.TYPE_BOOLEAN, flagVal))
                                        throw new NewlookRuntimeException("Unable to add screen property!");

                                    flagVal = (value & 0x02) != 0;
                                    if (!this.AddProperty(ScreenPropertyCodes.PROP_SCR_DSPLY_SHOW_FLD_MARKERS, PropertyTypeCode.TYPE_BOOLEAN, flagVal))
                                        throw new NewlookRuntimeException("Unable to add screen property!");

                                    flagVal = (value & 0x04) != 0;
                                    if (!this.AddProperty(ScreenPropertyCodes.PROP_SCR_DSPLY_SHOW_SFL_ENTRIES, PropertyTypeCode.TYPE_BOOLEAN, flagVal))
                                        throw new NewlookRuntimeException("Unable to add screen property!");

                                    flagVal = (value & 0x08) != 0;
                                    if (!this.AddProperty(ScreenPropertyCodes.PROP_SCR_DSPLY_SHOW_FORM_INFO, PropertyTypeCode.TYPE_BOOLEAN, flagVal))
                                        throw new NewlookRuntimeException("Unable to add screen property!");

                                    flagVal = (value & 0x10) != 0;
                                    if (!this.AddProperty(ScreenPropertyCodes.PROP_SCR_DSPLY_SHOW_OUT_BORDERS, PropertyTypeCode.TYPE_BOOLEAN, flagVal))
                                        throw new NewlookRuntimeException("Unable to add screen property!");

                                    flagVal = (value & 0x20) != 0;
                                    if (!this.AddProperty(ScreenPropertyCodes.PROP_SCR_DSPLY_SHOW_TITLE, PropertyTypeCode.TYPE_BOOLEAN, flagVal))
                                        throw new NewlookRuntimeException("Unable to add screen property!");
                                    break;
                                }
                            case ScreenPropertyCodes.PROP_SCR_EXPERT_FLAGS2:
                                {
                                    short value = (short)val;

                                    // Bit 0x01 of this short is not read. Bit 0x04 is stored
                                    // inverted, so a cleared bit means combo list values are
                                    // shown, which matches the true default of
                                    // ShowExComboListValues.
                                    bool flagVal = (value & 0x02) != 0;
                                    if (!this.AddProperty(ScreenPropertyCodes.PROP_SCR_EXPERT_SHOW_IGNORES, PropertyTypeCode.TYPE_BOOLEAN, flagVal))
                                        throw new NewlookRuntimeException("Unable to add screen property!");

                                    flagVal = (value & 0x04) != 0;
                                    if (!this.AddProperty(ScreenPropertyCodes.PROP_SCR_EXPERT_SHOW_LIST_VALUES, PropertyTypeCode.TYPE_BOOLEAN, !flagVal))
                                        throw new NewlookRuntimeException("Unable to add screen property!");
                                    break;
                                }
                            case ScreenPropertyCodes.PROP_SCR_FILTER_FLAGS:
                                {
                                    short value = (short)val;

                                    bool flagVal = (value & 0x01) != 0;
                                    if (!this.AddProperty(ScreenPropertyCodes.PROP_SCR_FILTER_SMART, PropertyTypeCode.TYPE_BOOLEAN, flagVal))
                                        throw new NewlookRuntimeException("Unable to add screen property!");

                                    flagVal = (value & 0x02) != 0;
                                    if (!this.AddProperty(ScreenPropertyCodes.PROP_SCR_FILTER_DATEFMT, PropertyTypeCode.TYPE_BOOLEAN, flagVal))
                                        throw new NewlookRuntimeException("Unable to add screen property!");

                                    flagVal = (value & 0x04) != 0;
                                    if (!this.AddProperty(ScreenPropertyCodes.PROP_SCR_FILTER_NUMRANGE, PropertyTypeCode.TYPE_BOOLEAN, flagVal))
                                        throw new NewlookRuntimeException("Unable to add screen property!");
                                    break;
                                }
                            // Every other code is stored under its own code and type. A failed add
                            // stops the whole load with an exception.
                            default:
                                {
                                    if (!AddProperty(code, (PropertyTypeCode)type, Value.Converter.ToObject(val)))
                                    {
                                        throw new NewlookRuntimeException("Unable to add screen property!");
                                    }
                                    break;
                                }
                        }
                    }
                }
            }

            // This runs after all properties are read, so a recognition level property anywhere in
            // the record is taken into account.
            this.UpdateRecognitionLevel();
        }

        /// <summary>
        /// Loads the passed old-format field record.
        /// </summary>
        public void LoadFldRec(ScreenReader.Field field, IScreenID pID)
        {
            this.LoadFldRec(field, pID, FieldLoadOptions.LoadFieldProps);
        }

        /// <summary>
        /// Reads the passed screen id for a screen in the passed repository.
        /// </summary>
        private static byte[] ReadScrRec(IRepository repository, IScreenID pID)
        {
            // A missing record throws, while an empty buffer is logged and returned as an empty
            // array.
            IScreenRecord record = repository.FindByScreenID(pID);

            if (record == null)
            {
                string text = "Unable to load screen record given screen ID " + pID?.Name;
                DebugSingleton.Trace(text);
                throw new NullReferenceException(text);
            }

            byte[] buffer = record.ScreenBuffer;

            if (buffer == null || buffer.Length == 0)
            {
                DebugSingleton.Trace("Screen properties record is zero length!");
                return new byte[0];
            }

            return buffer;
        }

        /// <summary>
        /// Returns a struct representing the presentation space of the screen;
        /// does not return the serialized data
        /// </summary>
        private HostScreenData SerializePresentationSpace()
        {
            // The copy takes no region info and -1 for the third argument; the cursor position is
            // used both as cursor and as home position.
            return new HostScreenData(new PresentationSpace(this.PS), default(RegionInfo),
                -1, this.CursorPosition, this.CursorPosition);
        }

        /// <summary>
        /// Returns a array of bytes representing the serialized screen.
        /// </summary>
        private byte[] SerializeScreen()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                PropertyWriter pw = new PropertyWriter(new BufferWriter(ms));

                foreach (var key in this.PropertyBag.Properties)
                {
                    Property t = this.PropertyBag[key.Key];
                    object v = t.Value;

                    if (t.PropertyTypeCode == PropertyTypeCode.TYPE_NONE)
                    {
                        DebugSingleton.Trace("Property has no public type specified and cannot be saved.");
                        continue;
                    }

                    pw.WriteOldFormatValue((short)t.PropertyCode, (byte)t.PropertyTypeCode,
                        Value.Converter.ToValue(v));
                }

                using (MemoryStream ms2 = new MemoryStream())
                {
                    // The PS size is written as shorts; both sizes are at most 132.
                    ScreenWriter screenWriter = new ScreenWriter(new BufferWriter(ms2),
                        (short)this.PSRows, (short)this.PSColumns, 0u, pw);

                    this.SaveAlteredScreenText(screenWriter);
                    this.SaveIdentifiedFields(screenWriter);

                    for (int i = 0; i < this.m_Fields.Count; i++)
                    {
                        // Fields already written from the map are skipped here, so no field is
                        // saved twice.
                        if ((this.m_Fields[i].Flags & FieldFlagFromMap) != FieldFlagFromMap)
                        {
                            if (!this.m_Fields[i].IsZapped || this.m_Fields[i].Class == FieldClass.FC_END)
                                this.m_Fields[i].writeField(screenWriter);
                        }
                    }

                    return ms2.ToArray();
                }
            }
        }

        /// <summary>
        /// Writes fields to the stream that identify subfields and call recognition attached fields.
        /// This information is stored in an internal map buffer.  It was originally designed to handle
        /// writing (saving to disk) the results of recognition.
        /// </summary>
        private void SaveIdentifiedFields(IScreenWriter screenWriter)
        {
            // A single scratch field is reused for every identified run that has no real field.
            // Its properties are cleared before each write.
            HostField pBundle = new HostField(this);
            int c;
            FieldClass _class;

            pBundle.Class = FieldClass.FC_NULL;

            for (int i = 0; i < this.m_Fields.Count; i++)
            {
                this.m_Fields[i].Flags &= ~FieldFlagFromMap;
            }

            for (int r = 0; r < this.PSRows; r++)
            {
                int iRowStart = this.PSColumns * r;

                for (int i = 0; i < this.PSColumns; i++)
                {
                    _class = this.Map[iRowStart + i].Class;
                    if (_class == FieldClass.FC_OUTSIDE)
                        continue;

                    // A run stops at a change of class, at a change of identified state, or at an
                    // attribute cell. An identified run that starts on an attribute is written
                    // with length 1.
                    for (c = i; c < this.PSColumns; c++)
                    {
                        if (_class != this.Map[iRowStart + c].Class ||
                                this.Map[iRowStart + i].IsIdentified != this.Map[iRowStart + c].IsIdentified ||
                                (this.PS[iRowStart + c] & CellAttributeFlag) == CellAttributeFlag)
                        {
                            break;
                        }
                    }

                    HostField pFld = this.FindField(r, i);

                    if (pFld == null &&
                        this.Map[iRowStart + i].IsIdentified)
                    {
                        pBundle.Row = r;
                        pBundle.Column = i;
                        pBundle.Length = c - i;
                        pBundle.Class = _class;

                        pBundle.Flags = FieldFlagIdentified;
                        pBundle.ClearAllProperties();
                        pFld = pBundle;

                        if ((this.PS[iRowStart + i] & CellAttributeFlag) == CellAttributeFlag)
                        {
                            pFld.Length = 1;
                        }
                    }

                    // A cell that is neither a field start nor identified is skipped to the end of
                    // its run, always moving by at least one cell.
                    if (pFld == null)
                    {
                        if (i == c)
                            c++;

                        i = c - 1;
                        continue;
                    }

                    pFld.writeField(screenWriter);
                    pFld.Flags |= FieldFlagFromMap;

                    // The scan resumes after the written field, so cells inside it are not looked
                    // at again. A field shorter than one cell still moves forward through the loop
                    // increment.
                    i = Math.Max(pFld.Column + pFld.Length - 1, i);
                }
            }
        }

        /// <summary>
        /// Writes all altered text and attributes to the stream; no type information is saved.
        /// </summary>
        private void SaveAlteredScreenText(IScreenWriter screenWriter)
        {
            int c, r;
            int iPosition = 0;
            for (r = 0; r < this.PSRows; r++)
            {
                c = 0;
                while (c < this.PSColumns)
                {
                    int j;
                    for (j = c; j < this.PSColumns; j++)
                    {
                        // Each row is split into single new attribute cells and runs of new text.
                        // Runs never cross a row end. Cells that are neither are not written.
                        iPosition = r * this.PSColumns + j;

                        if (this.Map[iPosition].IsNewText ||
                            this.Map[iPosition].IsNewAttribute)
                            break;
                    }

                    if (j >= this.PSColumns)
                        break;

                    if (this.Map[iPosition].IsNewAttribute)
                    {
                        screenWriter.WriteNewAttribute((short)r, (short)j);
                        c = j + 1;
                    }
                    else
                    {
                        int iStart = j;
                        System.Text.StringBuilder sa = new System.Text.StringBuilder(MAXCOLS + 1);
                        for (j = iStart; j < this.PSColumns; j++)
                        {
                            iPosition = r * this.PSColumns + j;
                            if (!this.Map[iPosition].IsNewText)
                                break;

                            sa.Append(this.Map[iPosition].Character);
                        }

                        screenWriter.WriteNewText((short)r, (short)iStart, sa.ToString());
                        c = j;
                    }
                }
            }
        }

        /// <summary>
        /// Determines if the passed screen id will match this 
        /// screen at the passed host screen offset.
        /// </summary>
        /// <param name="screenID"></param>
        /// <param name="windowOffset"></param>
        internal bool MatchScreen(IScreenID screenID, int windowOffset)
        {
            int r;
            int c;
            // The offset is split by the column count of the host data, not PSColumns, because the
            // match runs against that PS.
            r = windowOffset / this.m_HostScreenData.PS.Columns;
            c = windowOffset % this.m_HostScreenData.PS.Columns;

            if (screenID.Match(this.m_HostScreenData.PS, r, c))
            {
                this.WindowOffset = windowOffset;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines if the passed screen id matches this screen
        /// while allowing the screen to move around;. The windows offset is set if 
        /// the screen ID matches this screen.
        /// </summary>
        internal bool MatchMovingScreen(IScreenID screenID)
        {
            var result = this.MatchMoving(screenID);
            if (result.Matched)
            {
                this.WindowOffset = result.Offset;
                return true;
            }
            return false;
        }

        internal MatchResult MatchMoving(IScreenID screenID)
        {
            PresentationSpace ps = this.m_HostScreenData.PS;
            MatchResult result;

            // A fixed screen ID must match where the current window sits in relation to the stored
            // window origin. For example, a window now one row lower gives an offset of plus one
            // row. A moving ID searches the PS itself.
            if (((int)screenID.Flags & ScreenIDFlagMoving) != ScreenIDFlagMoving)
            {
                int iOffset = (this.WindowRow - screenID.WindowRow) * ps.Columns + (this.WindowColumn - screenID.WindowColumn);
                int r, c;
                r = iOffset / ps.Columns;
                c = iOffset % ps.Columns;

                if (screenID.Match(ps, r, c))
                {
                    result = new MatchResult(true, iOffset);
                    return result;
                }
            }
            else
            {
                result = screenID.MatchMoving(ps);
                return result;
            }

            return new MatchResult(false, -1);
        }

        /// <summary>
        /// Determines if the passed screen ID matches the format;
        /// only applicable to OS400.
        /// </summary>
        /// <param name="screenID"></param>
        /// <returns></returns>
        internal bool MatchRecordFormat(IScreenID screenID)
        {
            // Only generated forms match by format, and library, file and record format must all
            // be equal.
            if (!screenID.IsGeneratedForm)
                return false;

            if (screenID.HostLibrary == this.OA.ObjectLibrary
                && screenID.DisplayFile == this.OA.ObjectFile
                && screenID.RecordFormat == this.OA.RecordFormat)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds title from datafields
        /// </summary>
        internal void BuildTitle()
        {
            string text = string.Empty;
            // The title is built from the first title field and the fields chained through
            // Link. Pieces are trimmed and joined with single spaces, and empty pieces are
            // skipped.
            HostField field = (from hostField in this.Fields
                               where hostField.IsZapped == false && hostField.Class == FieldClass.Title
                               select hostField).FirstOrDefault();

            // check if the rows has a label field
            if (field != null)
            {
                HostField f = field;
                text += StringHelper.SkipSpaces(f.VisibleText);
                text = StringHelper.TrimTrailing(text, ' ');

                while ((f = f.Link) != null)
                {
                    string s2 = StringHelper.SkipSpaces(f.VisibleText);
                    s2 = StringHelper.TrimTrailing(s2, ' ');

                    if (!string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(s2))
                        text += " ";

                    if (!string.IsNullOrEmpty(s2))
                        text += s2;
                }

                text = StringHelper.Capitalize(text, -1);
            }

            this.Title = text;
        }

        /// <summary>
        /// Build a screen id from the current host screen.
        /// </summary>
        public bool ExtractScreenID(IScreenID pID)
        {
            // A generated form keeps its ID strings; only the window is copied. Otherwise the ID
            // strings are rebuilt from the cells marked as screen ID.
            if (!this.OA.IsGenerated)
            {
                pID.IdStrings.Clear();

                if (this.HasPS == true)
                {
                    int iLocation;
                    uint dwFormat = CellProtected;

                    for (int r = 0; r < this.PSRows; r++)
                    {
                        for (int c = 0; c < this.PSColumns; c++)
                        {
                            iLocation = r * this.PSColumns + c;
                            uint dwCell = this.PS[iLocation];

                            if ((dwCell & CellAttributeFlag) == CellAttributeFlag)
                                dwFormat = dwCell;

                            if (this.Map[iLocation].IsScreenID)
                            {
                                IdString idStr;
                                idStr = new IdString();
                                idStr.Row = (short)r;

                                idStr.Column = (short)c;
                                uint dwNonCharBits = this.Map[iLocation].NonCharacterBits;

                                // A string continues while the map bits other than the character
                                // stay the same. On a change the position steps back one cell, so
                                // the outer loop picks up that cell as a new string.
                                while (c < this.PSColumns)
                                {
                                    if (dwNonCharBits != this.Map[iLocation].NonCharacterBits)
                                    {
                                        c--;
                                        iLocation--;
                                        break;
                                    }

                                    dwCell = this.PS[iLocation];

                                    if ((dwCell & CellAttributeFlag) == CellAttributeFlag)
                                        dwFormat = dwCell;

                                    char ch = HostHelper.PS_CHAR(dwCell);
                                    // Attributes are stored as marker characters for protected or
                                    // entry attributes. Entry area characters are stored as a
                                    // single marker character, so typed data does not affect
                                    // matching.
                                    if ((dwCell & CellAttributeFlag) == CellAttributeFlag)
                                    {
                                        if ((dwCell & CellProtected) == CellProtected)
                                            ch = (char)ScreenIDCharacters.IDC_PROTATTR;
                                        else
                                            ch = (char)ScreenIDCharacters.IDC_ENTRYATTR;
                                    }
                                    else if ((dwFormat & CellProtected) != CellProtected)
                                    {
                                        ch = (char)ScreenIDCharacters.IDC_ENTRYCHAR;
                                    }

                                    idStr.Match += ch;

                                    c++;
                                    iLocation++;
                                }

                                pID.IdStrings.Add(idStr);
                            }
                        }
                    }
                }

                // A screen with PS data but no marked cells gives no ID and returns false. Without
                // PS data, an empty ID list is accepted.
                if (pID.IdStrings.Count == 0 && this.HasPS == true)
                    return false;
            }

            pID.WindowRow = (short)this.WindowRow;
            pID.WindowColumn = (short)this.WindowColumn;
            pID.WindowHeight = (short)this.WindowHeight;
            pID.WindowWidth = (short)this.WindowWidth;

            return true;
        }

        /// <summary>
        /// Gets the recognition configuration of this screen.
        /// </summary>
        public RecognitionConfiguration Configuration { get; }

        private IRepository Repository { get; }

        public void SetScreenData(HostScreenData screenData)
        {
            this.m_HostScreenData = screenData;
            InitFromScreenData(false);
        }

        public void Reset(RecognitionFlags flags)
        {
            NextBundleNumber = 1;
            RecogLevel = Configuration.RecogLevel;
            // The cursor is kept only when the flags equal exactly PreserveProperties.
            InitFromScreenData(true, flags == RecognitionFlags.PreserveProperties);
        }

        internal void InitFromScreenData(bool bClearMap, bool preserveCursor = false)
        {
            PSColumns = m_HostScreenData.PS.Columns;
            PSRows = m_HostScreenData.PS.Rows;
            LogicalColumns = PSColumns;
            LogicalRows = PSRows;
            WindowRow = m_HostScreenData.WinRow;
            WindowColumn = m_HostScreenData.WinCol;
            WindowHeight = m_HostScreenData.WinHeight;
            WindowWidth = m_HostScreenData.WinWidth;
            WindowOffset = 0;
            BorderWidth = 0;
            PS = m_HostScreenData.PS;

            // On a right to left field the cursor is moved to the last cell of the field. For
            // example, a field starting at 100 with length 10 puts the cursor at 109.
            if (!preserveCursor)
            {
                var cursorOffset = m_HostScreenData.Cursor;
                var fieldInfo = m_HostScreenData.GetFieldInfo((uint)cursorOffset);
                if (fieldInfo != null && fieldInfo.IsRightToLeft == true)
                {
                    cursorOffset = fieldInfo.Start + fieldInfo.Length - 1;
                }
                CursorPosition = cursorOffset;
            }

            HomeCursorPosition = m_HostScreenData.HomeCursor;
            ErrorMessageRow = m_HostScreenData.ErrorLine;

            NextBundleNumber = 1;
            RecogLevel = Configuration.RecogLevel;

            // The map is recreated only when asked to. SetScreenData keeps the existing map and
            // its identified cells.
            if (bClearMap)
                Map = new IdentifyMap(PSRows, PSColumns);

            // The popup and from-host flags are only ever set here, never cleared, so a screen
            // that was a popup stays one after new data arrives.
            if (m_HostScreenData.IsPopup)
                m_Flags |= ScreenFlagIsPopup;

            if (m_HostScreenData.IsFromHost)
                m_Flags |= ScreenFlagFromHost;

            m_Status = m_HostScreenData.Status;

            // All row slots are cleared and marked invalid, so the first lookup rebuilds them from
            // the field list.
            for (int i = 0; i <= MAXROWS; i++)
            {
                m_RowStart[i] = -1;
                m_RowEnd[i] = -1;
            }

            m_RowsInvalid = true;
        }

        public enum FieldLoadOptions
        {
            DontLoadFieldProps = 0,
            LoadFieldProps = 1,
        }
    }
}
