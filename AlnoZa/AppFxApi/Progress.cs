/*
 * Defines the types through which a long task reports to a progress window: the colour kinds and
 * display modes the window understands, the interface it implements, and ProcessingString, one
 * line to show. A line's text, colour, kind, picture and indent are set only by its constructors.
 */
using System.Drawing;

namespace AlnoZa.AppFxApi
{
    public enum ProgressColorKind
    {
        Current,
        Success,
        Error
    }

    public enum ProgressDisplayMode
    {
        ProgressSimple,
        ProgressDetailed,
        Completed
    }

    /// <summary>
    /// A window that shows the lines and the progress of a long task.
    /// </summary>
    public interface IProgressDlg
    {
        void SetProgress(int percent);
        void SetTotalProgress(int percent);
        void AddProcessString(ProcessingString line);
        void RemoveLastProcessString();
        Color GetColor(ProgressColorKind kind);
        void HideAndClear();
        ProgressDisplayMode DisplayMode { set; }
    }

    /// <summary>
    /// One line of a progress window: text, colour and an optional picture.
    /// </summary>
    public class ProcessingString
    {
        /// <summary>
        /// FormProgress shows its own localized text for every Success line and for an InProgress
        /// line with empty text.
        /// </summary>
        public enum StringKind
        {
            Text,
            InProgress,
            Success
        }

        /// <summary>
        /// Lines built from text alone get the system window-text colour and kind Text.
        /// </summary>
        public ProcessingString(string text) : this(text, SystemColors.WindowText) { }

        public ProcessingString(string text, Color color) : this(text, color, false) { }

        public ProcessingString(string text, Color color, bool inProgress)
        {
            Text = text;
            Color = color;
            Kind = inProgress ? StringKind.InProgress : StringKind.Text;
        }

        public ProcessingString(string text, Image image, string iconKey, Color color) : this(text, image, iconKey, color, 0) { }

        /// <summary>
        /// This chains to the two-argument constructor, so a line with a picture always has kind
        /// Text.
        /// </summary>
        public ProcessingString(string text, Image image, string iconKey, Color color, int indent) : this(text, color)
        {
            Image = image;
            IconKey = iconKey;
            // Indent counts levels, and FormProgress turns each level into four leading spaces.
            Indent = indent;
        }

        /// <summary>
        /// A new bitmap is made from the icon on every call, and a null icon throws here.
        /// </summary>
        public ProcessingString(string text, Icon icon, string iconKey, Color color) : this(text, icon.ToBitmap(), iconKey, color, 0) { }

        /// <summary>
        /// A line built from its kind alone has empty text, so the window supplies the text to
        /// show.
        /// </summary>
        public ProcessingString(StringKind kind) : this("", SystemColors.WindowText)
        {
            Kind = kind;
        }

        public string Text { get; private set; }
        public Color Color { get; private set; }
        public StringKind Kind { get; private set; }
        public Image Image { get; private set; }
        public string IconKey { get; private set; }
        public int Indent { get; private set; }
    }
}
