/*
 * Base for dialogs laid out in code. A two-column table fills the window and a button row at the
 * bottom holds OK and Cancel, which set the dialog result and answer Enter and Escape. Derived
 * dialogs add label-and-field pairs through AddRow, and SetCulture gives the buttons their texts.
 */
using System.Drawing;
using System.Windows.Forms;
using AlnoZa.AppFx;
using AlnoZa.Resources;

namespace AlnoZa.DialogForms
{
    /// <summary>
    /// A dialog built in code: rows of a label and a field, then OK and Cancel.
    /// </summary>
    public class DialogBase : LocalizableForm
    {
        protected readonly TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
        protected readonly Button buttonOK = new Button { DialogResult = DialogResult.OK };
        protected readonly Button buttonCancel = new Button { DialogResult = DialogResult.Cancel };

        public DialogBase()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 260);
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(buttonCancel);
            // The row flows right to left, so the first button added, Cancel, sits rightmost.
            buttons.Controls.Add(buttonOK);
            // Docking is laid out from the last-added control back, so the button row takes the
            // bottom strip first and the table fills what remains.
            Controls.Add(table);
            Controls.Add(buttons);
        }

        /// <summary>
        /// The table fills its two columns in turn, so a label and its field share a row only as
        /// long as every row is added as a pair. Each field gets a fixed 240-pixel width.
        /// </summary>
        protected T AddRow<T>(Label label, T field) where T : Control
        {
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Left;
            field.Width = 240;
            table.Controls.Add(label);
            table.Controls.Add(field);
            return field;
        }

        public override void SetCulture(string culture)
        {
            buttonOK.Text = CommonData.OK;
            buttonCancel.Text = CommonData.Cancel;
        }
    }
}
