using System.Drawing;
using System.Windows.Forms;

namespace Wave.Preboot
{
    /// <summary>
    /// a read-only grid column that shows its text as a label, with no edit box
    /// </summary>
    public class DataGridLabelColumn : DataGridTextBoxColumn
    {
        public DataGridLabelColumn()
        {
            this.ReadOnly = true;
        }

        protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string instantText, bool cellIsVisible)
        {
        }
    }
}
