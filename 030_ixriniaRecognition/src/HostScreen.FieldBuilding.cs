using System;
using System.Collections.Generic;

namespace ixrinia.Recognition
{
    using ixrinia.Communications;
    using ixrinia.Objects;
    using ixrinia.Repository.Interfaces;
    using ixrinia.Utilities;

    /// <summary>
    /// Building the field list from the presentation space, splitting fields, and applying stored
    /// field records and identified map runs to the fields.
    /// </summary>
    public partial class HostScreen
    {
        /// <summary>
        /// Builds the fields of the screen from the presentation space: one field for each run of
        /// cells between two attribute cells, cut at the end of every row (recognition joins
        /// wrapped entry fields again). Each field takes the attributes of its first cell, the
        /// format word of the host field it lies in, and its text.
        /// </summary>
        /// <param name="bRebuild">True drops the fields built from an earlier presentation space
        /// first; fields added by hand and the trailing property records (FC_END) are kept. False
        /// keeps every field and only adds fields where none of the same place and length is.</param>
        /// <param name="flags">With PreserveProperties the properties of a dropped field go over to
        /// the new field of the same place and length.</param>
        internal void Build(bool bRebuild, RecognitionFlags flags)
        {
            var preserved = new Dictionary<long, HostField>();

            if (bRebuild)
            {
                for (int i = this.m_Fields.Count - 1; i >= 0; i--)
                {
                    HostField old = this.m_Fields[i];

                    if (old.IsAdded || old.Class == FieldClass.FC_END)
                        continue;

                    if ((flags & RecognitionFlags.PreserveProperties) == RecognitionFlags.PreserveProperties &&
                        old.GetSize() > 0)
                        preserved[PlaceKey(old.Row, old.Column, old.Length)] = old;

                    this.DeleteFieldInner(i, true);
                }

                // The kept fields may still point at dropped ones.
                for (int i = 0; i < this.m_Fields.Count; i++)
                {
                    HostField kept = this.m_Fields[i];
                    kept.setIndex(i);

                    if (kept.Link != null && kept.Link.Screen != this)
                        kept.Link = null;

                    if (kept.Next != null && kept.Next.Screen != this)
                        kept.Next = null;

                    if (kept.Parent != null && kept.Parent.Screen != this)
                        kept.Parent = null;
                }
            }

            for (int r = 0; r < this.PSRows; r++)
            {
                int c = 0;

                while (c < this.PSColumns)
                {
                    if ((this.Cell(r, c) & CellAttributeFlag) == CellAttributeFlag)
                    {
                        c++;
                        continue;
                    }

                    int start = c;

                    while (c < this.PSColumns && (this.Cell(r, c) & CellAttributeFlag) != CellAttributeFlag)
                        c++;

                    int length = c - start;

                    if (!bRebuild && this.FindFieldByRowColLength(r, start, length) != null)
                        continue;

                    HostField field = this.NewPSField(r, start, length);

                    if (preserved.TryGetValue(PlaceKey(r, start, length), out HostField old))
                        field.CopyPropertiesFrom(old, true);

                    this.AddFieldAt(field, r, start);
                }
            }

            this.BuildFieldRelationShips();
            this.ResetRows();
        }

        /// <summary>
        /// Makes the field for a run of cells of the presentation space.
        /// </summary>
        private HostField NewPSField(int r, int c, int length)
        {
            int offset = r * this.PSColumns + c;

            HostField field = new HostField(this)
            {
                Class = FieldClass.FC_NULL,
                Row = r,
                Column = c,
                Length = length,
                OriginalLength = length,
                Width = length,
                Height = 1,
                OutRow = r,
                OutColumn = c,
                OutLength = length,
                OutCount = 1,
                AlignRow = r,
                AlignColumn = c,
                AlignLength = length,
                AlignWidth = length,
                AlignHeight = 1,
            };

            // The attribute bits of the first cell (the host copies its field attribute into
            // every cell of the field); the character and the attribute mark are not part of it.
            field.setAttrs(this.Cell(offset) & 0xFFFF0000 & ~CellAttributeFlag);
            field.Flags = FieldFlags.ORIGINAL;

            FieldInfo fieldInfo = this.ScreenData.PS.Length == this.PSRows * this.PSColumns
                ? this.ScreenData.GetFieldInfo((uint)offset)
                : null;

            if (fieldInfo != null)
            {
                if (!field.IsProtected)
                    field.FieldFormatWord = fieldInfo.Ffw;

                field.DBCSType = fieldInfo.DBCSType;

                if (fieldInfo.IsRightToLeft)
                    field.IsRightToLeft = true;
            }

            field.extractText();
            field.InitialText = field.Text;

            return field;
        }

        private static long PlaceKey(int row, int column, int length)
        {
            return ((long)row << 40) | ((long)(column & 0xFFFFF) << 20) | (long)(length & 0xFFFFF);
        }

        /// <summary>
        /// Splits the field in two before the character at index of its text. The field keeps the
        /// text before it; the new field, inserted right after it, takes the rest with the same
        /// attributes and format, an unknown class and the SPLIT flag. Returns the new field, or
        /// null when index does not lie inside the field.
        /// </summary>
        public HostField SplitField(HostField field, int index)
        {
            if (field == null || field.Screen != this || index <= 0)
                return null;

            string text = field.Text ?? string.Empty;
            int cells = 0;
            int ccsid = field.CCSID;

            // Outside Unicode a full-width character takes two cells of the screen.
            for (int i = 0; i < index; i++)
            {
                if (i < text.Length && !CodePage.IsUnicodeCodePage(ccsid) && DBCS.IsFullWidthCharacter(ccsid, text[i]))
                    cells += 2;
                else
                    cells++;
            }

            return this.SplitFieldAt(field, cells, Math.Min(index, text.Length));
        }

        /// <summary>
        /// Splits the field after the given number of cells; chars is the length of the text that
        /// stays with the field.
        /// </summary>
        private HostField SplitFieldAt(HostField field, int cells, int chars)
        {
            if (cells <= 0 || cells >= field.Length)
                return null;

            HostField split = new HostField(this)
            {
                Class = FieldClass.FC_NULL,
                Row = field.Row,
                Column = field.Column + cells,
                Length = field.Length - cells,
                Height = field.Height,
                OutRow = field.OutRow,
                OutColumn = field.OutColumn + cells,
                OutLength = Math.Max(0, field.OutLength - cells),
                OutCount = field.OutCount,
                AlignRow = field.AlignRow,
                AlignColumn = field.AlignColumn + cells,
                AlignLength = Math.Max(0, field.AlignLength - cells),
                AlignHeight = field.AlignHeight,
                DBCSType = field.DBCSType,
            };

            split.OriginalLength = split.Length;
            split.Width = split.Length;
            split.AlignWidth = Math.Max(0, field.AlignWidth - cells);
            split.HostAttribute = field.HostAttribute;
            split.FieldFormatWord = field.FieldFormatWord;
            split.m_IsRightToLeft = field.IsRightToLeft;
            split.Parent = field.Parent;
            split.Flags = (field.Flags & (FieldFlags.ORIGINAL | FieldFlags.ADDED | FieldFlags.ZAPPED)) | FieldFlags.SPLIT;

            string text = field.Text ?? string.Empty;
            split.Text = chars < text.Length ? text.Substring(chars) : string.Empty;
            field.Text = chars < text.Length ? text.Substring(0, chars) : text;

            string initial = field.InitialText ?? string.Empty;
            split.InitialText = chars < initial.Length ? initial.Substring(chars) : string.Empty;
            field.InitialText = chars < initial.Length ? initial.Substring(0, chars) : initial;

            // OriginalLength stays: it tells how far the field reached before it was split.
            field.Length = cells;
            field.Width = cells;
            field.OutLength = Math.Min(field.OutLength, cells);
            field.AlignLength = Math.Min(field.AlignLength, cells);
            field.AlignWidth = Math.Min(field.AlignWidth, cells);

            this.AddField(split, field.Index + 1);

            return split;
        }

        /// <summary>
        /// Applies a run of map cells to the fields of the screen. Only an identified run carries a
        /// class. The field under it is cut to the run (split before and after it) and takes the
        /// class, marked as coming from the map, identified and known; cells without a field get a
        /// new one. A run that covers more than one field is a conflict: it is reported, and with
        /// bRemoveConflicts the fields are joined into one.
        /// </summary>
        internal bool ApplyField(int iRow, int iCol, int iLen, FieldClass _class, bool bIdentified, ref bool pbConflicts, bool bRemoveConflicts)
        {
            if (!bIdentified || iLen <= 0 || iRow >= this.PSRows)
                return true;

            int iStart = iRow * this.PSColumns + iCol;
            int iEnd = iStart + iLen;
            var covered = new List<HostField>();

            for (int i = 0; i < this.m_Fields.Count; i++)
            {
                HostField f = this.m_Fields[i];

                if (f.Class == FieldClass.FC_END || f.IsAdded || f.Length <= 0 || f.Row >= this.PSRows || f.Column >= this.PSColumns)
                    continue;

                int fStart = f.Row * this.PSColumns + f.Column;

                if (fStart < iEnd && fStart + f.Length > iStart)
                    covered.Add(f);
            }

            HostField pFld;

            if (covered.Count == 0)
            {
                pFld = this.NewPSField(iRow, iCol, Math.Min(iLen, this.PSColumns - iCol));
                this.AddFieldAt(pFld, iRow, iCol);
            }
            else
            {
                pFld = covered[0];
                int fStart = pFld.Row * this.PSColumns + pFld.Column;

                if (fStart < iStart)
                    pFld = this.SplitFieldAt(pFld, iStart - fStart, this.CharsOfCells(pFld, iStart - fStart)) ?? pFld;

                if (covered.Count > 1)
                {
                    pbConflicts = true;

                    if (bRemoveConflicts)
                    {
                        HostField last = covered[covered.Count - 1];
                        int length = last.Row * this.PSColumns + last.Column + last.Length - iStart;

                        for (int i = 1; i < covered.Count; i++)
                            this.DeleteField(covered[i]);

                        pFld.Length = pFld.OriginalLength = pFld.Width = length;
                        pFld.OutLength = pFld.AlignLength = pFld.AlignWidth = length;
                        pFld.extractText();
                        pFld.InitialText = pFld.Text;
                    }
                }

                fStart = pFld.Row * this.PSColumns + pFld.Column;

                if (fStart + pFld.Length > iEnd)
                    this.SplitFieldAt(pFld, iEnd - fStart, this.CharsOfCells(pFld, iEnd - fStart));
            }

            pFld.Class = _class;
            pFld.Flags |= FieldFlagFromMap | FieldFlagIdentified | FieldFlagApplied;

            this.ResetRows();

            return covered.Count <= 1;
        }

        /// <summary>
        /// Returns how many characters of the field's text lie in its first cells.
        /// </summary>
        private int CharsOfCells(HostField field, int cells)
        {
            string text = field.Text ?? string.Empty;
            int ccsid = field.CCSID;
            int used = 0;
            int i = 0;

            for (; i < text.Length && used < cells; i++)
            {
                if (!CodePage.IsUnicodeCodePage(ccsid) && DBCS.IsFullWidthCharacter(ccsid, text[i]))
                    used += 2;
                else
                    used++;
            }

            return i;
        }

        /// <summary>
        /// Loads one stored field record of a screen ID. Altered screen text goes into the map as
        /// new text. A record on the screen marks its cells in the map as identified with its
        /// class (the map reaches the fields through ApplyMap); its properties are applied to the
        /// field of the same place and length, or kept as a trailing property record (FC_END) that
        /// ApplyTempProps hands to that field once it exists. A record off the screen (row 99) is a
        /// field added in the editor and is added as such.
        /// </summary>
        public void LoadFldRec(ScreenReader.Field field, IScreenID pID, FieldLoadOptions options)
        {
            FieldClass _class = (FieldClass)(ushort)field.Class;
            bool onScreen = field.Row >= 0 && field.Column >= 0 &&
                field.Row < this.PSRows && field.Column < this.PSColumns;
            int iOffset = onScreen ? field.Row * this.PSColumns + field.Column + this.WindowOffset : 0;

            if (_class == FieldClass.Text)
            {
                if (!onScreen)
                    return;

                string text = field.Text ?? string.Empty;

                for (int i = 0; i < text.Length && iOffset + i < this.Map.Length; i++)
                {
                    this.Map[iOffset + i].IsNewText = true;
                    this.Map[iOffset + i].Character = text[i];
                }

                return;
            }

            int row = onScreen ? iOffset / this.PSColumns : field.Row;
            int column = onScreen ? iOffset % this.PSColumns : field.Column;

            if (onScreen && field.Length > 0 && _class != FieldClass.FC_END && _class != FieldClass.TempProperty)
            {
                for (int i = 0; i < field.Length && iOffset + i < this.Map.Length; i++)
                {
                    this.Map[iOffset + i].Class = _class;
                    this.Map[iOffset + i].IsIdentified = _class != FieldClass.FC_NULL;
                }
            }

            HostField existing = onScreen ? this.FindFieldByRowColLength(row, column, field.Length) : null;

            if (existing != null && existing.Class != FieldClass.FC_END && !existing.IsAdded)
            {
                if (_class != FieldClass.FC_END && _class != FieldClass.TempProperty)
                {
                    existing.Class = _class;
                    existing.Flags |= FieldFlagIdentified | FieldFlagApplied;
                }

                if (options == FieldLoadOptions.LoadFieldProps)
                    existing.readProperties(field);

                return;
            }

            HostField pFld = new HostField(this)
            {
                Class = _class == FieldClass.TempProperty ? FieldClass.FC_END : _class,
                Row = row,
                Column = column,
                Length = field.Length,
                OriginalLength = field.Length,
                Width = field.Length,
                Height = 1,
                OutRow = row,
                OutColumn = column,
                OutLength = field.Length,
                OutCount = 1,
                AlignRow = row,
                AlignColumn = column,
                AlignLength = field.Length,
                AlignWidth = field.Length,
                AlignHeight = 1,
            };

            if (!onScreen)
            {
                // A field added in the editor.
                pFld.Flags = FieldFlagIdentified | FieldFlagApplied;
                pFld.IsAdded = true;

                if (options == FieldLoadOptions.LoadFieldProps)
                    pFld.readProperties(field);

                this.AddField(pFld, -1);
                return;
            }

            if (options != FieldLoadOptions.LoadFieldProps || field.Properties.Count == 0)
                return;

            // The class of a field on the screen comes from the map; the record only carries the
            // properties to the field.
            pFld.Class = FieldClass.FC_END;
            this.AddField(pFld, this.m_Fields.Count);
            pFld.readProperties(field);
        }
    }
}
