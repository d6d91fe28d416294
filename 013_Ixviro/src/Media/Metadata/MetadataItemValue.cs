/*
 * Pairs a metadata definition with the raw object read for it, and turns that object into display
 * text or sets it from text. FormatValue is the single formatting step behind both ToString and
 * ToValueString. It is virtual so that MetadataItemDictionaryValue can format its sub-values
 * instead. Conversions key off Definition.ObjectType, so Definition must be set before any of
 * these methods run.
 */
namespace Ixviro.Media.Metadata
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Windows.Media.Imaging;
    using Ixviro.Core;
    using Ixviro.Media.Metadata.Exif;
    using Ixviro.Media.Metadata.Gps;

    /// <summary>
    /// 	The value of a metadata property.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Value: {Value}, Definition: {Definition}")]
    public class MetadataItemValue
    {
        private MetadataItemDefinition definition;
        private object value;

        /// <summary>
        /// 	The definition of the item and its possible values.
        /// </summary>
        public MetadataItemDefinition Definition
        {
            get { return this.definition; }
            set { this.definition = value; }
        }

        /// <summary>
        /// 	The value of the item.
        /// </summary>
        public object Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        public override string ToString()
        {
            // Reads Definition three times, so a value without a definition throws here instead of
            // printing.
            return string.Format("Type: {0}; Property: {1}; Value: {2}; ObjectType: {3}",
                this.Definition.MetadataType, this.Definition.MetaProperty, this.FormatValue(), this.Definition.ObjectType.FullName);
        }

        public string ToValueString()
        {
            return FormatValue();
        }

        /// <summary>
        /// 	Sets the value from its native text form (the form MetadataSerializer.SerializeToNativeValue
        /// 	gives for this definition), converted to the definition's object type.
        /// </summary>
        public void SetValueFromText(string text)
        {
            // Null text clears the value. For string[] definitions, a null parse result becomes an
            // empty array. Every other type goes through the ConvertTo extension with the
            // definition's object type.
            if (text == null)
                this.Value = null;
            else if (this.Definition.ObjectType == typeof(string[]))
                this.Value = (MetadataSerializer.ParseStringArray(text) ?? new string[0]).ToArray();
            else
                this.Value = text.ConvertTo(this.Definition.ObjectType);
        }

        protected virtual string FormatValue()
        {
            if (this.Value == null)
            {
                return "[no value]";
            }

            // The type checks run in order and the first match wins. Any exception, such as a
            // Coordinate value that is not a ulong[], is logged, and formatting falls through to
            // plain ToString.
            try
            {
                if (this.Definition.ObjectType == typeof(URational))
                    return URational.Get(this.Value).ToString();

                if (this.Definition.ObjectType == typeof(SRational))
                    return SRational.Get(this.Value).ToString();

                if (this.Definition.ObjectType == typeof(Coordinate))
                    return new Coordinate((ulong[])this.Value).ToString();

                var blob = Value as BitmapMetadataBlob;
                if (blob != null)
                    return Encoding.ASCII.GetString(blob.GetBlobValue());

                // Value types are round-tripped through their text into the definition's type, and
                // string.Concat turns that result into text.
                if (this.Value is ValueType)
                    return string.Concat((this.Value.ToString()).ConvertTo(Definition.ObjectType));
            }
            catch (Exception ex)
            {
                LogManager.LogError("Error FormatValue", ex, string.Format("Value: {0}, ValueType: {1}", this.Value, this.Value.GetType()));
            }

            return this.Value.ToString();
        }
    }
}
