/*
 * Edits the song tags of a batch of conversion items in one dialog. ShowModal fills the seven
 * boxes from the first item. On OK it copies each filled box to the matching tag of every item and
 * logs how many items were changed. A box's index, its label and its tag must stay in the same
 * order in SetCulture, in ShowModal and in the assignments.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using AlnoZa.Resources;
using AlnoZa.Utils;
using AlnoZa.VideoUtils;

namespace AlnoZa.DialogForms
{
    /// <summary>
    /// Edits the tags of the files: it shows the first file's, and on OK each field that is not
    /// empty is given to every file.
    /// </summary>
    public class TagsForm : DialogBase
    {
        private readonly ILogWriter log;
        private readonly Label[] labels = { new Label(), new Label(), new Label(), new Label(), new Label(), new Label(), new Label() };
        private readonly TextBox[] boxes = { new TextBox(), new TextBox(), new TextBox(), new TextBox(), new TextBox(), new TextBox(), new TextBox() };

        public TagsForm(ILogWriter log)
        {
            this.log = log;
            for (int i = 0; i < labels.Length; i++)
                AddRow(labels[i], boxes[i]);
            SetCulture(null);
        }

        public override void SetCulture(string culture)
        {
            base.SetCulture(culture);
            Text = CommonData.Tags;
            string[] names = { CommonData.TagTitle, CommonData.TagArtist, CommonData.TagAlbum, CommonData.TagYear, CommonData.TagTrack, CommonData.TagGenre, CommonData.TagComment };
            for (int i = 0; i < labels.Length; i++)
                labels[i].Text = names[i];
        }

        public bool ShowModal(Form owner, IList<ConversionItem> items)
        {
            // An empty list returns false without showing the dialog.
            if (items.Count == 0)
                return false;
            ConversionInfo first = items[0].Info;
            string[] values = { first.TagTitle, first.TagArtist, first.TagAlbum, first.TagYear, first.TagTrack, first.TagGenreName, first.TagComment };
            for (int i = 0; i < boxes.Length; i++)
                boxes[i].Text = values[i] ?? "";
            if (ShowDialog(owner) != DialogResult.OK)
                return false;
            foreach (ConversionItem item in items)
            {
                ConversionInfo info = item.Info;
                info.TagTitle = Value(0, info.TagTitle);
                info.TagArtist = Value(1, info.TagArtist);
                info.TagAlbum = Value(2, info.TagAlbum);
                info.TagYear = Value(3, info.TagYear);
                info.TagTrack = Value(4, info.TagTrack);
                info.TagGenreName = Value(5, info.TagGenreName);
                info.TagComment = Value(6, info.TagComment);
            }
            log.Info("TagsForm: tags of " + items.Count + " file(s) set");
            return true;
        }

        private string Value(int index, string old)
        {
            // An empty box keeps the item's own value, so tags cannot be cleared here; any other
            // text, even spaces, replaces it. Example: boxes with Title "Song" and an empty
            // Artist, over an item whose artist is "X", set the title to "Song" and leave the
            // artist "X".
            return boxes[index].Text == "" ? old : boxes[index].Text;
        }
    }
}
