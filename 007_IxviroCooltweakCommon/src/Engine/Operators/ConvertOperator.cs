#region USINGS

using System;
using System.IO;

using Ixviro.Media;
using Ixviro.Core.Enums;
using Ixviro.Medias.Tools;
using Ixviro.Cooltweak.Configuration;
using System.Windows.Media.Imaging;

#endregion

namespace Ixviro.Cooltweak.Common.Engine.Operators
{
    /// <summary>
    /// Converts a supported image in place to the configured target format; reports Skipped without
    /// touching the file when nothing would change or WPF cannot encode the target.
    /// </summary>
    public class ConvertOperator : OperatorBase
    {
        #region Properties

        public new ConvertOperationInfo Parameters { get { return base.Parameters as ConvertOperationInfo; } }

        #endregion

        #region Constructors

        public ConvertOperator(ConvertOperationInfo operationInfo)
            : base(operationInfo) { }

        #endregion

        #region ProcessFileInternal

        protected override FileProcessingResults ProcessFileInternal(EngineFileMetaInfo file, EngineContext context)
        {
            FileProcessingResults result = new FileProcessingResults();

            // Only GIF, JPEG and PNG sources are handled; anything else is Skipped. A file already
            // in the target format is also Skipped.
            switch (file.Format.Format)
            {
                case FileFormats.Gif:
                case FileFormats.Jpeg:
                case FileFormats.Png:
                    if (file.Format.Format == Parameters.TargetFormat)
                    {
                        result.ExecutionState = ExecutionStates.Skipped;
                        return result;
                    }
                    break;

                default:
                    result.ExecutionState = ExecutionStates.Skipped;
                    return result;
            }

            FileFormat targetFormat = FileFormat.Get(Parameters.TargetFormat);

            if (targetFormat.IsWPFSupported)
            {
                BitmapEncoder encoder = WpfBitmapTools.GetBitmapEncoder(Parameters.TargetFormat);

                // Quality applies only when the target is Jpeg and a JpegQuality entry exists;
                // the stored string is parsed as an integer and a non-numeric value throws.
                if (Parameters.Parameters.Count > 0 && Parameters.TargetFormat == FileFormats.Jpeg && Parameters.Parameters.ContainsKey(ConvertOperationInfo.ParameterTypes.JpegQuality))
                {
                    (encoder as JpegBitmapEncoder).QualityLevel = Int32.Parse(Parameters.Parameters[ConvertOperationInfo.ParameterTypes.JpegQuality]);
                }

                // The frames are read and cloned while the source stream is open and before the
                // file is reopened with Create, which truncates it; reversing these steps would
                // lose the source data.
                using (FileStream sourceStream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read))
                {
                    foreach (var frame in BitmapDecoder.Create(sourceStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None).Frames)
                    {
                        encoder.Frames.Add(WpfBitmapTools.GetClone(frame));

                        // Single-frame encoders keep only the first frame.
                        if (!(encoder is GifBitmapEncoder || encoder is TiffBitmapEncoder))
                        {
                            break;
                        }
                    }
                }

                using (FileStream targetStream = new FileStream(file.FullName, FileMode.Create, FileAccess.Write))
                {
                    encoder.Save(targetStream);
                }

                // The recorded format is updated only after a successful save, so later steps see
                // the new format.
                file.File.Format = targetFormat;

                result.ExecutionState = ExecutionStates.Success;
            }
            else
            {
                result.ExecutionState = ExecutionStates.Skipped;
            }

            return result;
        }

        #endregion
    }
}
