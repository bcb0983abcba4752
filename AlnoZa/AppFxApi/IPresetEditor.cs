using System.Drawing;
using System.Windows.Forms;
using AlnoZa.Utils;
using AlnoZa.VideoUtils;

namespace AlnoZa.AppFxApi
{
    /// <summary>
    /// A dialog that edits the presets of a collection.
    /// </summary>
    public interface IPresetEditor
    {
        // Names of the values that the caller hands in through the props.
        string FormatList_PN { get; }
        string CodecList_PN { get; }
        string AppExtender_PN { get; }
        string VideoExtensioList_PN { get; }

        void Init(PresetCollection presets);
        bool ShowModal(Form owner, PropsProvider props, Preset selected, out Preset newPreset);
        PresetCollection GetPresetCollection();
        void SetIcon(Icon icon);
    }
}
