/*
 * Builds text in one StringBuilder that each method appends to, in call order. A subclass fills
 * the format strings in Initialize, which the base constructor calls, and writes the abstract line
 * methods itself. The start methods put the title into their format as {0}, and the end methods
 * append theirs as is. IFormattable objects write themselves through these calls.
 */
using System.Text;

namespace Ixviro.Core
{
    /// <summary>
    /// Writes an object as sections of lines into Output. A subclass sets the formats in
    /// Initialize and says how one line is written; sections and breaks use those formats.
    /// </summary>
    public abstract class ObjectSerializerBase
    {
        /// <summary>
        /// Shared by the base section methods and the subclass's line methods; nothing here clears
        /// it, so Output only grows.
        /// </summary>
        protected readonly StringBuilder output = new StringBuilder();

        protected string sectionStartFormat;
        protected string sectionStartInnerFormat;
        protected string sectionEndFormat;
        protected string sectionEndInnerFormat;
        protected string lineSingleFormat;
        protected string lineDoubleFormat;
        protected string titleFormat;
        protected string lineBreakFormat;

        protected ObjectSerializerBase()
        {
            // This runs before the subclass's constructor body, so Initialize must not rely on
            // values that body assigns.
            Initialize();
        }

        public string Output
        {
            get { return output.ToString(); }
        }

        public string LineSingleFormat
        {
            get { return lineSingleFormat; }
        }

        public string LineDoubleFormat
        {
            get { return lineDoubleFormat; }
        }

        public string TitleFormat
        {
            get { return titleFormat; }
        }

        public string LineBreakFormat
        {
            get { return lineBreakFormat; }
        }

        public abstract void Initialize();

        public abstract void AddObjectDataLine(string objectName, object objectData);

        public abstract void AddObjectDataLine(object objectData);

        public abstract void AddBreakLine(string title);

        public abstract void AddTitleLine(string title);

        public abstract void AddRawContent(string content);

        public abstract void AddFormattedContent(string content);

        public void AddBreakLine()
        {
            AddBreakLine(string.Empty);
        }

        public virtual void StartSection(string title)
        {
            // The format must be set by Initialize and use no placeholder but {0}, since only the
            // title is passed.
            output.AppendFormat(sectionStartFormat, title);
        }

        public virtual void EndSection()
        {
            // Appended without formatting, so any braces in the end format stay literal.
            output.Append(sectionEndFormat);
        }

        public virtual void StartInnerSection(string title)
        {
            output.AppendFormat(sectionStartInnerFormat, title);
        }

        public virtual void EndInnerSection()
        {
            output.Append(sectionEndInnerFormat);
        }
    }

    /// <summary>
    /// An object that writes its own data into an ObjectSerializerBase.
    /// </summary>
    public interface IFormattable
    {
        void FormatObject(ObjectSerializerBase output);
    }
}
