/*
 * Extends the standard grid control with a cancellable SelectionChanging event and with cells that
 * span several columns. The Set*Core overrides ask subscribers before a cell, row or column is
 * selected; they record accepted positions in a two-step history, and on a veto they put the
 * earlier selection back. OnSelectionChanged then reselects the last accepted position if the
 * current cell has moved away from it. The InternalSelection flag is raised around every selection
 * change the control makes itself, so those changes skip the event and the history. For spanning,
 * OnCellPainting reads "colspan:N;" from a cell's Tag, writes "colspanned:true;" or
 * "colspanned:false;" markers into the Tags of that row, and paints the owner cell over the widths
 * of the columns it covers.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Drawing;

namespace System.Windows.Forms

{
    /// <summary>
    /// A grid whose selection can be vetoed by subscribers and whose cells can paint across
    /// neighbouring columns, both driven by the overrides below.
    /// </summary>
    public class DataGridViewExt : DataGridView
    {

        #region Members
        /// <summary>
        /// Backing delegate for SelectionChanging; the custom add/remove accessors update it, and
        /// OnSelectionChanging invokes it.
        /// </summary>
        private DataGridViewExt.SelectionChangingHandler selectionChangingHandler;

        /// <summary>
        /// Most recently accepted column and row; -1 means none yet, or that the last accepted
        /// selection was a whole row or column.
        /// </summary>
        private int lastAssignedColumnIndex = -1;
        private int lastAssignedRowIndex = -1;
        /// <summary>
        /// Position accepted before the latest one; it is what a vetoed cell selection restores and
        /// what the Previous* properties report.
        /// </summary>
        private int lastColumnIndex = -1;
        private int lastRowIndex = -1;
        /// <summary>
        /// True while the control changes selection itself; the overrides then pass straight to the
        /// base class, and OnSelectionChanged returns without raising SelectionChanged.
        /// </summary>
        protected bool InternalSelection = false;

        /// <summary>
        /// When false, cell painting leaves out the focus rectangle.
        /// </summary>
        private bool m_ShowSelectionRectangle = false;
        private bool m_UseColSpan = false;
        #endregion

        #region Event management
        /// <summary>
        /// Handlers set Cancel to veto the selection; a wanted index of -1 means a whole row
        /// (column -1) or a whole column (row -1) is being selected.
        /// </summary>
        public class SelectionCancelEventArg : System.ComponentModel.CancelEventArgs
        {
            public int WantedColumnIndex = -1;
            public int WantedRowIndex = -1;
            public SelectionCancelEventArg(int columnIndex, int rowIndex)
            {
                WantedColumnIndex = columnIndex;
                WantedRowIndex = rowIndex;
            }
        }

        public delegate void SelectionChangingHandler(
          object sender, SelectionCancelEventArg e);

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Selection changing event, with ability of cancel selection")]
        [System.ComponentModel.Category("Action")]
        public event SelectionChangingHandler SelectionChanging
        {
            // Lock-free subscribe: combine the handler with a snapshot of the field, and swap the
            // result in only if the field still holds that snapshot; otherwise retry with the
            // value another thread wrote.
            add
            {
                DataGridViewExt.SelectionChangingHandler localSelectionChangingHandler = this.selectionChangingHandler;
                DataGridViewExt.SelectionChangingHandler comparedSelectionChangingHandler;
                do
                {
                    comparedSelectionChangingHandler = localSelectionChangingHandler;
                    DataGridViewExt.SelectionChangingHandler combinedSelectionChangingHandler =
                        (DataGridViewExt.SelectionChangingHandler)Delegate.Combine(comparedSelectionChangingHandler, value);
                    localSelectionChangingHandler =
                        System.Threading.Interlocked.CompareExchange<DataGridViewExt.SelectionChangingHandler>(ref this.selectionChangingHandler,
                                                                                       combinedSelectionChangingHandler,
                                                                                    comparedSelectionChangingHandler);
                } while (localSelectionChangingHandler !=
                         comparedSelectionChangingHandler);
            }
            // Same compare-and-swap retry loop as add, but removes the handler from the snapshot.
            remove
            {
                DataGridViewExt.SelectionChangingHandler localSelectionChangingHandler = this.selectionChangingHandler;
                DataGridViewExt.SelectionChangingHandler comparedSelectionChangingHandler;
                do
                {
                    comparedSelectionChangingHandler = localSelectionChangingHandler;
                    DataGridViewExt.SelectionChangingHandler combinedSelectionChangingHandler =
                        (DataGridViewExt.SelectionChangingHandler)Delegate.Remove(comparedSelectionChangingHandler, value);
                    localSelectionChangingHandler =
                        System.Threading.Interlocked.CompareExchange<DataGridViewExt.SelectionChangingHandler>(ref this.selectionChangingHandler,
                                                                                       combinedSelectionChangingHandler,
                                                                                    comparedSelectionChangingHandler);
                } while (localSelectionChangingHandler !=
                         comparedSelectionChangingHandler);
            }
        }

        /// <summary>
        /// Runs the handlers synchronously, so e.Cancel holds the final decision once this returns.
        /// </summary>
        protected void OnSelectionChanging(SelectionCancelEventArg e)
        {
            if (this.selectionChangingHandler != null)
                this.selectionChangingHandler(this, e);
        }

        #endregion

        #region Properties
        [System.ComponentModel.Browsable(false)]
        public DataGridViewCell PreviousCell
        {
            get
            {
                DataGridViewCell t = null;
                // Any bad index, including -1 before two selections have been accepted, throws
                // inside the indexers; the empty catch turns that into a null result.
                try
                {
                    t = this.Rows[lastRowIndex].Cells[lastColumnIndex];
                }
                catch
                { }
                return t;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public DataGridViewRow PreviousRow
        {
            get
            {
                // Null when lastRowIndex is -1 or outside the current row count.
                DataGridViewRow t = null;
                try
                {
                    t = this.Rows[lastRowIndex];
                }
                catch
                { }
                return t;
            }
        }
        [System.ComponentModel.Browsable(false)]
        public Point PreviousCellAddress
        {
            get
            {
                // Raw history indices, not checked against the grid; either may be -1.
                return new Point(lastColumnIndex, lastRowIndex);
            }
        }

        [System.ComponentModel.Browsable(true)]
        public bool ShowSelectionRectangle
        {
            get { return m_ShowSelectionRectangle; }
            set { m_ShowSelectionRectangle = value; }
        }
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Use 'colspan:N;' in Tag property of cell")]
        public bool UseColSpan
        {
            get { return m_UseColSpan; }
            set { m_UseColSpan = value; }
        }
        #endregion

        /// <summary>
        /// Only selecting goes through the veto; deselecting and selection done by the control
        /// itself pass straight to the base.
        /// </summary>
        protected override void SetSelectedCellCore(int columnIndex, int rowIndex, bool selected)
        {
            if (!selected)
                base.SetSelectedCellCore(columnIndex, rowIndex, selected);
            else
                if (this.InternalSelection)
                    base.SetSelectedCellCore(columnIndex, rowIndex, selected);
                else
                {
                    SelectionCancelEventArg e = new SelectionCancelEventArg(columnIndex, rowIndex);
                    OnSelectionChanging(e);
                    if (!e.Cancel)
                    {
                        // Shift the history. For example, with (2,5) accepted, accepting (3,7)
                        // makes the previous position (2,5) and the last assigned position (3,7).
                        lastColumnIndex = lastAssignedColumnIndex;
                        lastRowIndex = lastAssignedRowIndex;
                        lastAssignedColumnIndex = columnIndex;
                        lastAssignedRowIndex = rowIndex;
                        base.SetSelectedCellCore(columnIndex, rowIndex, selected);
                    }
                    else
                    {
                        // Veto path: the flag stops the Selected setters below from re-entering
                        // the veto logic. It clears the current cell and row, then reselects the
                        // previous cell if both its indices are still in range.
                        this.InternalSelection = true;
                        if (CurrentCell != null) CurrentCell.Selected = false;
                        if (CurrentRow != null) CurrentRow.Selected = false;
                        if (lastRowIndex >= 0 && lastRowIndex < this.Rows.Count)
                            if (lastColumnIndex >= 0 && lastColumnIndex < this.Columns.Count)
                                this[lastColumnIndex, lastRowIndex].Selected = true;
                        this.InternalSelection = false;
                    } // if
                } // InternalSelection

        } // SetSelectedCellCore

        /// <summary>
        /// Column version of the veto; the event carries row -1, and only the column history moves.
        /// </summary>
        protected override void SetSelectedColumnCore(int columnIndex, bool selected)
        {
            if (!selected)
                base.SetSelectedColumnCore(columnIndex, selected);
            else
                if (this.InternalSelection)
                    base.SetSelectedColumnCore(columnIndex, selected);
                else
                {
                    SelectionCancelEventArg e = new SelectionCancelEventArg(columnIndex, -1);
                    OnSelectionChanging(e);
                    if (!e.Cancel)
                    {
                        lastColumnIndex = lastAssignedColumnIndex;
                        lastAssignedColumnIndex = columnIndex;
                        base.SetSelectedColumnCore(columnIndex, selected);
                    }
                    else
                    {
                        // On veto, deselect the requested column and reselect the previous one if
                        // it still exists; the flag keeps these setters from raising
                        // SelectionChanging.
                        this.InternalSelection = true;
                        if (this.Columns[columnIndex] != null) this.Columns[columnIndex].Selected = false;
                        if (lastColumnIndex >= 0 && lastColumnIndex < this.Columns.Count)
                            Columns[lastColumnIndex].Selected = true;
                        this.InternalSelection = false;
                    } // if
                } // InternalSelection

        } // SetSelectedColumnCore

        /// <summary>
        /// Row version of the veto; the event carries column -1, and only the row history moves.
        /// </summary>
        protected override void SetSelectedRowCore(int rowIndex, bool selected)
        {
            if (!selected)
                base.SetSelectedRowCore(rowIndex, selected);
            else
                if (this.InternalSelection)
                    base.SetSelectedRowCore(rowIndex, selected);
                else
                {
                    SelectionCancelEventArg e = new SelectionCancelEventArg(-1, rowIndex);
                    OnSelectionChanging(e);
                    if (!e.Cancel)
                    {
                        lastRowIndex = lastAssignedRowIndex;
                        lastAssignedRowIndex = rowIndex;
                        base.SetSelectedRowCore(rowIndex, selected);
                    }
                    else
                    {
                        // On veto, deselect the current row and reselect the row at
                        // lastAssignedRowIndex, the most recently accepted row, when it is in
                        // range.
                        this.InternalSelection = true;
                        if (this.CurrentRow != null) this.CurrentRow.Selected = false;
                        if (lastAssignedRowIndex >= 0 && lastAssignedRowIndex < this.Rows.Count)
                            this.Rows[lastAssignedRowIndex].Selected = true;
                        this.InternalSelection = false;
                    } // if
                } // InternalSelection

        } // SetSelectedRowCore

        /// <summary>
        /// Runs after every selection change and pulls selection back to the last accepted position
        /// when the current cell differs from it. The case depends on which history indices are
        /// set: both (a cell), only the row, or only the column.
        /// </summary>
        protected override void OnSelectionChanged(EventArgs e)
        {
            // Changes made by the control itself return here, so base.OnSelectionChanged is not
            // reached and SelectionChanged is not raised for them.
            if (InternalSelection) return;
            if (lastAssignedRowIndex != -1 && lastAssignedColumnIndex != -1)
            {
                // For example, if (3,7) was accepted but the current cell is now (4,7), cell (3,7)
                // is reselected under the internal flag.
                if (CurrentCellAddress.X != lastAssignedColumnIndex || CurrentCellAddress.Y != lastAssignedRowIndex)
                {
                    if (0 <= lastAssignedRowIndex && lastAssignedRowIndex < Rows.Count &&
                        0 <= lastAssignedColumnIndex && lastAssignedColumnIndex < Columns.Count)
                    {
                        InternalSelection = true;
                        this[lastAssignedColumnIndex, lastAssignedRowIndex].Selected = true;
                        InternalSelection = false;
                    }
                }
            }
            else
                if (lastAssignedRowIndex != -1)
                {
                    if (CurrentCellAddress.Y != lastAssignedRowIndex)
                    {
                        if (0 <= lastAssignedRowIndex && lastAssignedRowIndex < Rows.Count)
                        {
                            InternalSelection = true;
                            Point cp = CurrentCellAddress;
                            if (0 <= cp.X && cp.X < Columns.Count)
                                this[cp.X, lastAssignedRowIndex].Selected = true;
                            else
                                Rows[lastAssignedRowIndex].Selected = true;
                            InternalSelection = false;
                        }
                    }
                }
                else
                    if (lastAssignedColumnIndex != -1)
                    {
                        if (this.CurrentCellAddress.X != lastAssignedColumnIndex)
                        {
                            if (0 <= lastAssignedColumnIndex && lastAssignedColumnIndex < Columns.Count)
                            {
                                InternalSelection = true;
                                Point cp = CurrentCellAddress;
                                if (0 <= cp.Y && cp.Y < Rows.Count)
                                    this[lastAssignedColumnIndex, cp.Y].Selected = true;
                                else
                                    Columns[lastAssignedColumnIndex].Selected = true;
                                InternalSelection = false;
                            }
                        }
                    }
            base.OnSelectionChanged(e);
        }

        /// <summary>
        /// Paints one spanning cell across its own column and the columns it covers. It is called
        /// both when the owner paints and when a covered cell paints, so e may describe a cell to
        /// the right of the owner.
        /// </summary>
        protected void OnCellPainting_PaintColSpannedCell(DataGridViewCell cell,
            DataGridViewCellPaintingEventArgs e)
        {
            int columns = this.Columns.Count;
            string cTag = cell.Tag.ToString().ToLower();
            int lj = 0;
            // определим инструкцию colspan и количество столбцов
            int k = cTag.IndexOf("colspan:");
            // Parse N from "colspan:N;" into lj = N - 1 extra columns. With "colspan:3;", the
            // digits between the colon and the semicolon give 3, so lj is 2. With no semicolon
            // after the colon, or digits that don't parse, lj stays 0 and only the owner's own
            // width is used.
            k = cTag.IndexOf(":", k) + 1;
            int l = cTag.IndexOf(";", k);
            if (l > k)
            {
                int.TryParse(cTag.Substring(k, l - k), out lj);
                lj--;
            }

            // Add the widths of the covered columns, skipping any past the last column. For
            // example, owner widths 100, then 80 and 60, give w = 240.
            int w = this.Columns[cell.ColumnIndex].Width;
            int i = 0;
            while (i < lj)
            {
                int j = cell.ColumnIndex + 1 + i;
                if (j < columns)
                {
                    w += Columns[j].Width;
                }
                i++;
            }
            Rectangle r;
            // When a covered cell is being painted, shift the rectangle left by the widths of the
            // columns from the owner up to that cell. For example, painting column 3 with owner
            // column 1 (widths 100 and 80 before it) gives w2 = 180, so the rectangle starts at
            // the owner's left edge.
            if (cell.ColumnIndex == e.ColumnIndex)
            {
                r = new Rectangle(e.CellBounds.Left, e.CellBounds.Top, w, e.CellBounds.Height);
            }
            else
            {
                int w2 = 0;
                i = e.ColumnIndex - 1;
                while (i >= cell.ColumnIndex)
                {
                    w2 += Columns[i].Width;
                    i--;
                }
                r = new Rectangle(e.CellBounds.Left - w2, e.CellBounds.Top, w, e.CellBounds.Height);
            }

            // The fill uses the owner's selection state and colours for the whole merged area.
            using (SolidBrush back = new SolidBrush(cell.Selected ? cell.InheritedStyle.SelectionBackColor : cell.InheritedStyle.BackColor))
                e.Graphics.FillRectangle(back, r);
            
            Pen bp = null;
            // Without grid borders, the edges are drawn in the fill colour so they blend in;
            // otherwise GridColor is used. Only the bottom and right edges are drawn, one pixel
            // inside the rectangle.
            if (this.CellBorderStyle == DataGridViewCellBorderStyle.None)
                if (cell.Selected)
                    bp = new Pen(cell.InheritedStyle.SelectionBackColor, 1);
                else
                    bp = new Pen(cell.InheritedStyle.BackColor, 1);
            else
                bp = new Pen(this.GridColor, 1);
            
            bp.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            e.Graphics.DrawLine(bp, r.X, r.Y + r.Height - 1, r.X + r.Width, r.Y + r.Height - 1);
            e.Graphics.DrawLine(bp, r.X + r.Width - 1, r.Y, r.X + r.Width - 1, r.Y + r.Height - 1);
            bp.Dispose();
            
            // Text is centred vertically and left-aligned, starting at the left edge of the merged
            // rectangle.
            // An empty cell (null value) is drawn with no text.
            SizeF sf = e.Graphics.MeasureString(Convert.ToString(cell.Value), cell.InheritedStyle.Font);
            
            using (SolidBrush fore = new SolidBrush(cell.Selected ? cell.InheritedStyle.SelectionForeColor : cell.InheritedStyle.ForeColor))
                e.Graphics.DrawString(Convert.ToString(cell.Value), cell.InheritedStyle.Font, fore,
                    r.X, r.Y + (r.Height - sf.Height) / 2);
        }

        /// <summary>
        /// Paints a cell using the Tag markers. Cells marked false paint normally, cells marked
        /// true repaint their owner, and owners paint the merged area. An unmarked cell triggers
        /// the marking of its whole row.
        /// </summary>
        protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
        {
            int columns = this.Columns.Count;
            bool DoBaseOnCellPainting = true;
            // определим был ли уже нарисован
            // если есть ?colspan?, то нарисуем как надо
            // следующую ячейку не рисуем
            // увеличим индекс следующей ячейки на число столбцов
            if (e.RowIndex < 0 || e.RowIndex >= Rows.Count)
                return;
            if (e.ColumnIndex < 0 || e.ColumnIndex >= columns)
                return;

            if (m_UseColSpan)
            {
                DataGridViewCell cell = this[e.ColumnIndex, e.RowIndex];
                bool bColspanned = false;
                if (cell.Tag != null)
                {
                    string cTag = cell.Tag.ToString().ToLower();
                    // The markers are checked before "colspan:" because marking prefixes them to
                    // the existing Tag text, so a covered cell's Tag can also contain its own
                    // text.
                    if (cTag.Contains("colspanned:false;"))
                    {
                        bColspanned = true;
                        DoBaseOnCellPainting = true;
                    }
                    else
                    {
                        // A covered cell: walk left to the nearest cell whose Tag contains
                        // "colspan:" and repaint the whole merged area from there. Handled is set
                        // even if no such cell is found, so the covered cell itself is never
                        // painted.
                        if (cTag.Contains("colspanned:true;"))
                        {
                            bColspanned = true;
                            DoBaseOnCellPainting = false;
                            
                            
                            // определим последнюю ячейку, котора? привела ко всем этим
                            for (
                                int i = e.ColumnIndex - 1;
                                i >= 0;
                                i--
                                )
                            {
                                DataGridViewCell cellPrev = this[i, e.RowIndex];
                                if (cellPrev.Tag.ToString().ToLower().Contains("colspan:"))
                                {
                                    OnCellPainting_PaintColSpannedCell(this[i, e.RowIndex], e);
                                    break;
                                }
                            }
                            e.Handled = true;
                        }
                        else
                        {
                            // An owner cell that has no marker, because its span is greater than
                            // one: paint it across its columns.
                            if (cTag.Contains("colspan:"))
                            {
                                bColspanned = true;
                                DoBaseOnCellPainting = false;
                                // [x][ ][ ][ ]
                                OnCellPainting_PaintColSpannedCell(cell, e);
                                e.Handled = true;
                            }
                        }
                    }
                }

                // No marker or colspan on this cell, so mark every cell in the row. The cell that
                // triggered the scan is still painted normally on this pass; later paints follow
                // the markers.
                if (!bColspanned)
                {
                    // проверить эту строку на c?????? и расставить пометки colspanned:false|true;
                    DataGridViewRow row = Rows[e.RowIndex];
                    // lj counts how many of the following cells are still covered by the last
                    // owner found.
                    int lj = 0;
                    for (
                        int i = 0;
                        i < columns;
                        i++
                        )
                    {
                        DataGridViewCell c = row.Cells[i];
                        string cTag = "";
                        if (c.Tag != null) cTag = c.Tag.ToString().ToLower();
                        // A covered cell gets the true marker, and the count drops. For example,
                        // with "colspan:3;" on column 0, columns 1 and 2 are marked true and
                        // column 3 starts fresh.
                        if (lj > 0)
                        {
                            c.Tag = "colspanned:true;" + cTag;
                            lj--;
                        }
                        else
                            if (cTag.Contains("colspan:"))
                            {
                                int k = cTag.IndexOf("colspan:");
                                k = cTag.IndexOf(":", k) + 1;
                                int l = cTag.IndexOf(";", k);
                                if (l > k)
                                {
                                    // Parsed like in OnCellPainting_PaintColSpannedCell; an owner
                                    // with a span greater than one keeps its Tag unmarked, so its
                                    // own paints take the colspan branch.
                                    int.TryParse(cTag.Substring(k, l - k), out lj);
                                    lj--;
                                }
                                // "colspan:1;", a zero or an unparsable count leaves lj at 0 or
                                // below, so the cell is marked as an ordinary cell.
                                if (lj <= 0)
                                    c.Tag = "colspanned:false;" + cTag;
                            }
                            else
                                c.Tag = "colspanned:false;" + cTag;
                    }
                }
            }

            // Ordinary painting. With the selection rectangle off, every part except the focus
            // rectangle is painted and the cell is marked handled, so CellPainting is not raised.
            // With it on, base.OnCellPainting raises CellPainting, and the grid paints the cell
            // fully when no handler sets Handled.
            if (DoBaseOnCellPainting)
            {
                if (!m_ShowSelectionRectangle)
                {
                    e.Paint(e.CellBounds, DataGridViewPaintParts.Background | DataGridViewPaintParts.Border
                        | DataGridViewPaintParts.ContentBackground | DataGridViewPaintParts.ContentForeground
                        | DataGridViewPaintParts.ErrorIcon | DataGridViewPaintParts.SelectionBackground);
                    e.Handled = true;
                }
                else
                {
                    base.OnCellPainting(e);
                }
            }
        }

        /// <summary>
        /// Editing an owner cell repaints the whole row, because its text and fill reach into the
        /// neighbouring cells' area.
        /// </summary>
        protected override void OnCellValueChanged(DataGridViewCellEventArgs e)
        {
            base.OnCellValueChanged(e);
            // определим colspan в cell.Tag
            if (!UseColSpan)
                return;
            if (0 <= e.RowIndex && e.RowIndex < this.Rows.Count)
                if (0 <= e.ColumnIndex && e.ColumnIndex < this.Columns.Count)
                {
                    DataGridViewCell cell = this[e.ColumnIndex, e.RowIndex];
                    if (cell.Tag != null)
                    {
                        if (cell.Tag.ToString().ToLower().Contains("colspan:"))
                            this.InvalidateRow(e.RowIndex);
                    }
                }
        }
    }
}
