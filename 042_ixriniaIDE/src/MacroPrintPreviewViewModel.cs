/*
 * Builds the print preview for a macro by laying its actions out as a flow-document table with
 * line number, label, condition and action columns. Setting Macro is what triggers the build, so
 * the preview reflects the macro as it was when assigned. The base RunnablePrintPreviewViewModel
 * supplies the document, cell and paginator helpers and the basic page header, and this class adds
 * column captions on top of that header.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using ixrinia.Runtime;
using Action = ixrinia.Runtime.Action;

namespace ixrinia.IDE
{
    internal class MacroPrintPreviewViewModel : RunnablePrintPreviewViewModel
    {
        private Macro _Macro;

        public override string RunnableType
        {
            get { return "Macro"; }
        }

        public override Runnable Runnable
        {
            get { return _Macro; }
        }

        public Macro Macro
        {
            get { return _Macro; }
            set
            {
                // The setter needs a non-null macro, because building the rows reads its Actions.
                _Macro = value;
                DocumentPaginator = CreateMacroDocumentPaginator(_Macro);
            }
        }

        protected override void DrawHeader(DrawingContext context, Rect bounds, int pageNumber)
        {
            base.DrawHeader(context, bounds, pageNumber);
            // Captions sit 25 units below the header top at x offsets 63, 183 and 303, which are
            // 120 apart and are drawn after the base header; the line-number column gets no
            // caption.
            DrawBoldedText(context, new Point(bounds.Left + 63, bounds.Top + 25), "Label");
            DrawBoldedText(context, new Point(bounds.Left + 183, bounds.Top + 25), "Condition");
            DrawBoldedText(context, new Point(bounds.Left + 303, bounds.Top + 25), "Action");
        }
        
        private DocumentPaginator CreateMacroDocumentPaginator(Macro macro)
        {
            var flowDocument = CreateFlowDocument();

            var table = new Table();
            CreateMacroColumns(table);
            CreateMacroRows(macro, table);
            flowDocument.Blocks.Add(table);

            return CreatePimpedPaginator(flowDocument, 50);
        }

        private static void CreateMacroColumns(Table table)
        {
            table.Columns.Add(new TableColumn() { Name = "Line", Width = new GridLength(10, GridUnitType.Star) });
            table.Columns.Add(new TableColumn() { Name = "Label", Width = new GridLength(20, GridUnitType.Star) });
            table.Columns.Add(new TableColumn() { Name = "Condition", Width = new GridLength(20, GridUnitType.Star) });
            table.Columns.Add(new TableColumn() { Name = "Action", Width = GridLength.Auto });
        }

        private void CreateMacroRows(Macro macro, Table table)
        {
            var group = new TableRowGroup();
            var lineNumber = 0;
            foreach (Action action in macro.Actions)
            {
                var row = new TableRow();
                row.Cells.Add(CreateIndentedTableCell(lineNumber.ToString(), 20));

                // When IsComment accepts the label and the action has no condition or code, the
                // label is printed in one cell spanning the label, condition and action columns
                // instead of being confined to the label column.
                if (IsComment(action.Label) && string.IsNullOrEmpty(action.Condition) && string.IsNullOrEmpty(action.Code))
                {
                    var cell = CreateIndentedTableCell(action.Label, 20);
                    cell.ColumnSpan = 3;
                    row.Cells.Add(cell);
                }
                else
                {
                    row.Cells.Add(CreateIndentedTableCell(action.Label, 20));
                    row.Cells.Add(CreateIndentedTableCell(action.Condition, 20));
                    row.Cells.Add(CreateIndentedTableCell(action.Code, 20));
                }

                group.Rows.Add(row);
                lineNumber++;
            }
            // All rows go into one row group, so a macro with no actions yields a table with
            // columns but no rows.
            table.RowGroups.Add(group);
        }
    }
}
