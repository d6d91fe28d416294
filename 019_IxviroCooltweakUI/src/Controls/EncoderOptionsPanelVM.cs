/*
 * Keeps a working JPEG-capable compression setting for an options panel and exposes its quality
 * for binding. The constructor builds the working object from the argument's XML form. Assigning
 * EncoderData then feeds a JPEG object's Quality through the JpegQuality setter, which clamps the
 * value, writes it back to the object and raises Change. Change stays silent until construction
 * ends, so that first load notifies nobody. GetFileCompressionInfo hands back the working object
 * with any edits.
 */
using System;
using System.CodeDom;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Media.IO;
using Ixviro.Wpf.ViewModels;
using System.CodeDom.Compiler;
using Ixviro.Cooltweak.Common;

namespace Ixviro.Cooltweak.UI.Controls
{
    /// <summary>
    /// Options control of file encoders.
    /// </summary>
    public class EncoderOptionsPanelVM : BaseLocalizedVM, INotifyPropertyChanged
    {
        #region Variables and Properties
        public event EventHandler Change;
        public void OnChange()
        {
            // Change fires only after the constructor sets IsInitialized, so the JpegQuality
            // assignment made while EncoderData is first set raises nothing.
            if (Change != null && IsInitialized)
                Change(this, null);
        }

        /// <summary>
        /// Bool value that represents initialization of the control is completed or not.
        /// </summary>
        private bool IsInitialized;

        private FileCompressionInfo encoderData;
        protected FileCompressionInfo EncoderData
        {
            get { return encoderData; }
            set 
            { 
                encoderData = value;
                OnPropertyChanged("EncoderData");

                // For JPEG data the stored Quality goes through the JpegQuality setter, which
                // clamps it and writes it back to the same object.
                var jpegEncoderData = encoderData as JpegFileCompressionInfo;
                if (jpegEncoderData != null) JpegQuality = jpegEncoderData.Quality;
            }
        }

        public bool IsJpegEncoderVisible
        {
            get { return encoderData.Format == FileFormats.Jpeg; }
        }

        protected int jpegQuality = 80;
        public int JpegQuality 
		{
		    get { return jpegQuality; }
		    set 
		    {   
                // Clamps into 0..100, so 120 becomes 100 and -5 becomes 0. The label is notified
                // too because its text depends on the quality.
                jpegQuality = Math.Max(Math.Min(100, value), 0);
                OnPropertyChanged("JpegQuality");
                OnPropertyChanged("JpegQualityLabel");
                ((JpegFileCompressionInfo)EncoderData).Quality = jpegQuality;
                OnChange();
            }
		}

        [LocalizableProperty]
        public string JpegQualityLabel
        {
            get
            {
                string translationKey;
                // Each band includes its upper bound: 10 gives posterised, 30 gives very poor, 61
                // gives well, 81 to 99 give very well, and only exactly 100 gives excellent.
                if (JpegQuality <= 10)
                    translationKey = "UserControl_EncoderOptions_Jpeg_Quality_PosterisedLabel";
                else if (JpegQuality <= 30)
                    translationKey = "UserControl_EncoderOptions_Jpeg_Quality_VeryPoorLabel";
                else if (JpegQuality <= 60)
                    translationKey = "UserControl_EncoderOptions_Jpeg_Quality_NotWellLabel";
                else if (JpegQuality <= 80)
                    translationKey = "UserControl_EncoderOptions_Jpeg_Quality_WellLabel";
                else if (JpegQuality != 100)
                    translationKey = "UserControl_EncoderOptions_Jpeg_Quality_VeryWell";
                else
                    translationKey = "UserControl_EncoderOptions_Jpeg_Quality_ExcellentLabel";
                return Translator.GetString(translationKey);
            }
        }
        #endregion

        #region Constructors
        public EncoderOptionsPanelVM(FileCompressionInfo encoderData)
        {
            if (encoderData == null)
                throw new InvalidArgumentException("EncoderData", "encoderData can not be null");
            // Takes the working object from the argument's XML form rather than keeping the
            // argument itself. The same value 1 is passed to both SaveToXmlNode and Get.
            EncoderData = FileCompressionInfo.Get(encoderData.SaveToXmlNode(1), 1);
            IsInitialized = true;
        }
        #endregion

        #region Operational Functions
        /// <summary>
        /// Returns the working object set in the constructor, including any quality edits made
        /// through JpegQuality.
        /// </summary>
        public FileCompressionInfo GetFileCompressionInfo()
        {
            return encoderData;
        }
        #endregion

        #region Proxy Functions
        #endregion
    }
}
