using System;
using System.Drawing;
using System.Windows.Forms;

namespace Wave.Preboot
{
    /// <summary>
    /// a subclassed datagrid used for showing user's in a domain.
    /// this was subclasses because the OnMouse... methods are all protected
    /// in a regular datagrid.
    /// also we want to restrict selection to one row at a time.
    /// </summary>
    public class UserDataGrid : DataGrid
    {
        //overriden method to make sure the user can't resize the columns
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // to prevent column resizing from happening we check if the
            // hit will be on the border of a cell, and if so then don't
            // perform any action.  resizing seems to only be caused when
            // the datagrid receives these messages, since arbitrary
            // clicking on other parts of the datagrid won't cause resizing
            DataGrid.HitTestInfo hit = HitTest(new Point(e.X, e.Y));
            if(hit.Type == DataGrid.HitTestType.ColumnResize)
                return;
            base.OnMouseMove(e);
        }

        //overriden method to make sure that we can't multiselect users.
        //the users can only select one user at a time
        protected override void OnMouseUp(MouseEventArgs e)
        {
            Point pt = new Point(e.X, e.Y);
            DataGrid.HitTestInfo hit = HitTest(pt);
            
            // This repeats the OnMouseDown selection so that a drag ending on another row still
            // leaves exactly one row selected.
            if(hit.Type == DataGrid.HitTestType.Cell)
            {
                // The clicked cell becomes current, and an already selected row stays selected, so
                // a click never toggles it off.
                CurrentCell = new DataGridCell(hit.Row, hit.Column);
                if(!IsSelected(hit.Row))
                {
                    ResetSelection();
                    Select(hit.Row);
                }
            }
            else
            {
                ResetSelection();
            }
            base.OnMouseUp(e);
        }

        //overriden method to give user a way to unselect a row
        //this lets us check for when the user doesn't have anything selected
        protected override void OnMouseDown(MouseEventArgs e)
        {
            Point pt = new Point(e.X, e.Y);
            DataGrid.HitTestInfo hit = HitTest(pt);
            
            if(hit.Type == DataGrid.HitTestType.Cell)
            {
                CurrentCell = new DataGridCell(hit.Row, hit.Column);
                if(!IsSelected(hit.Row))
                {
                    ResetSelection();
                    Select(hit.Row);
                }
            }
            else
            {
                ResetSelection();
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// This is public because ResetSelection is protected in DataGrid.
        /// </summary>
        public void ResetSelectedRows()
        {
            ResetSelection();
        }
    }
}
