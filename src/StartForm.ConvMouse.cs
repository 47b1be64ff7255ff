/*
 * Handles the conventional-melody grid on the start form: adding a row under a file-count cap, and
 * setting the mouse cursor by the cell under the pointer. The add handler stops playback, moves
 * the selection to the first cell, then either warns or calls AddConvRow. The move handler picks a
 * cursor from the row and column, with row bounds that depend on MainDB.nLanguage, and the leave
 * handler resets it.
 */
using System;
using System.Data.OleDb;
using System.Data;
using System.Windows.Forms;
using System.IO.Ports;
using System.Resources;
using System.Text;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Security.Cryptography;
using ZedGraph;


namespace CalneTia
{
    public partial class StartForm : System.Windows.Forms.Form
    {//Форма, которая будет показываться первой

        #region Conventional 
        private void addToolStripMenuItem_Click(object sender, EventArgs e)//Добавить новую строку с мелодией
        {
            //Добавление новой строки.
            if (!MainPlayer.isStopAll) { MainPlayer.stopAll(); }
            // Selection moves to the top-left cell before the limit check, so it moves even when
            // no row is added.
            dataGridViewConv.CurrentCell.Selected = false;
            dataGridViewConv[0, 0].Selected = true;
            // The count of ConvConfig.Files is compared with Conv.MAXCONVFILES; at or above the
            // cap a warning shows the limit and nothing is added.
            if (ConvConfig.Files.Length >= Conv.MAXCONVFILES)
            {
                MessageBox.Show(string.Format(m_ResourceManager.GetString("MaxFiles"), Conv.MAXCONVFILES.ToString()), m_ResourceManager.GetString("Attention"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            AddConvRow();
        }

        //Всякие разные вещи связанные с перемещением мышки.
        private void dataGridViewConv_CellMouseMove(object sender, DataGridViewCellMouseEventArgs e)
        { 
            // Row index -1 is the column header, which gets the default cursor.
            if (e.RowIndex == -1) { this.Cursor = Cursors.Default; return; }
            if (MainDB.nLanguage > 1)
            {
                // Only column 0 of rows after row 0 shows the text cursor; e.RowIndex < RowCount
                // holds for every grid row, so in this branch the last row is included.
                if ((e.ColumnIndex < 1) && (e.ColumnIndex >= 0) && (e.RowIndex < dataGridViewConv.RowCount) && (e.RowIndex != 0))
                {
                    this.Cursor = Cursors.IBeam;
                    return;
                }
                // Columns 2, 3 and 9 show a hand; for example, column 3 of row 2 gives Hand.
                if ((e.ColumnIndex == 2) || (e.ColumnIndex == 3) || (e.ColumnIndex == 9))
                {
                    if (e.RowIndex != dataGridViewConv.RowCount)
                    {
                        this.Cursor = Cursors.Hand;
                        return;
                    }
                }
                // Row 0 shows the no-entry cursor in columns 5 to 7, but only after the earlier
                // checks, so its column 2 still gives Hand.
                if (e.RowIndex == 0)
                {
                    if ((e.ColumnIndex == 5) || (e.ColumnIndex == 6) || (e.ColumnIndex == 7))
                    {
                        this.Cursor = Cursors.No;
                        return;
                    }
                }
                this.Cursor = Cursors.Default;
            }
            else
            {
                // Here the bounds are one lower, so the last grid row is left out of the text and
                // hand cursors and falls through to Default.
                if ((e.ColumnIndex < 1) && (e.ColumnIndex >= 0) && (e.RowIndex < dataGridViewConv.RowCount - 1) && (e.RowIndex != 0))
                {
                    this.Cursor = Cursors.IBeam;
                    return;
                }
                if ((e.ColumnIndex == 2) || (e.ColumnIndex == 3) || (e.ColumnIndex == 9))
                {
                    if (e.RowIndex != dataGridViewConv.RowCount - 1)
                    {
                        this.Cursor = Cursors.Hand;
                        return;
                    }
                }
                if (e.RowIndex == 0)
                {
                    if ((e.ColumnIndex == 5) || (e.ColumnIndex == 6) || (e.ColumnIndex == 7))
                    {
                        this.Cursor = Cursors.No;
                        return;
                    }
                }
                this.Cursor = Cursors.Default;
            }
        }

        void dataGridViewConv_MouseLeave(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Default;
        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Designer components are freed only on an explicit dispose; base.Dispose runs in both
            // cases.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
