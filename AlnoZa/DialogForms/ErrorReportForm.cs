/*
 * Error dialog built on DialogBase. The failure message spans both columns of the first row and
 * the program's page spans the second. OK is hidden, and the Cancel button, relabelled Close,
 * dismisses the dialog.
 */
using System.Windows.Forms;
using AlnoZa.Resources;
using AlnoZa.Utils;

namespace AlnoZa.DialogForms
{
    /// <summary>
    /// Tells the user that the program failed, with the message and the program's page.
    /// </summary>
    public class ErrorReportForm : DialogBase
    {
        private readonly Label message = new Label { AutoSize = true, MaximumSize = new System.Drawing.Size(380, 0) };
        private readonly Label page = new Label { AutoSize = true };

        public ErrorReportForm(string programHumanName, string errorMessage)
        {
            Text = programHumanName;
            message.Text = CommonData.ProgramFailed + "\n\n" + errorMessage;
            table.Controls.Add(message, 0, 0);
            table.SetColumnSpan(message, 2);
            table.Controls.Add(page, 0, 1);
            table.SetColumnSpan(page, 2);
            buttonOK.Visible = false;
            // SetCulture writes Cancel's text, so Close has to be assigned after this call or it
            // would be overwritten.
            SetCulture(null);
            buttonCancel.Text = CommonData.Close;
        }

        public string ProgramPageUrlSubstring
        {
            // The page label stays empty until this is set, and the value is appended to the
            // common programs page address.
            set { page.Text = Programs.ProgramsPageUrl + value; }
        }

        public DialogResult ShowModal(IWin32Window owner)
        {
            return ShowDialog(owner);
        }
    }
}
