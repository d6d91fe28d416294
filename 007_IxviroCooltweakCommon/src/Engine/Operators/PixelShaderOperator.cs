/*
 * Applies a shader effect to every frame of an image file and overwrites the file in place. The
 * effect comes from PixelShaderFactory, ProcessFrame draws each decoded frame through it into a
 * bitmap, and the frames are saved with OperatorBase.SaveEncoder. TIFF input stays TIFF and
 * anything else is written as PNG, after which the file's recorded format is updated to match.
 */
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Medias.Tools;
using Ixviro.Media;

using Exc = Ixviro.Core.Exceptions;
using Ixviro.Core.Enums;

namespace Ixviro.Cooltweak.Common.Engine.Operators
{
	public class PixelShaderOperator : OperatorBase
	{
		public new PixelShaderOperationInfo Parameters
		{
			get { return base.Parameters as PixelShaderOperationInfo; }
		}

		public PixelShaderOperator(PixelShaderOperationInfo operationInfo)
			: base(operationInfo)
		{
		}
		
		protected override OperatorBase.FileProcessingResults ProcessFileInternal(EngineFileMetaInfo file, EngineContext context)
		{
			ShaderEffect shader = null;
			
			var result = new FileProcessingResults();
			
			shader = PixelShaderFactory.GetShaderEffect(Parameters);
			
			// No effect for this shader type means the file is left untouched and reported as
			// skipped.
			if(shader == null)
			{
				result.ExecutionState = ExecutionStates.Skipped;
				return result;
			}
			
			var outputFormatEncoder = GetOutputFormatEncoder(file.Format.Format);
			
			var encoder = WpfBitmapTools.GetBitmapEncoder(outputFormatEncoder);
			
			using(var fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read))
			{
				var decoder = BitmapDecoder.Create(fs, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
				
				// Frames are rendered while the stream is still open, since with
				// BitmapCacheOption.None the decoder reads pixels from the stream on demand.
				foreach(var frame in decoder.Frames)
				{
					encoder.Frames.Add(ProcessFrame(frame, shader));
				}
			}
			
			// A source with no frames is reported as skipped, and the file is not rewritten.
			if(encoder.Frames.Count == 0)
			{
				result.ExecutionState = ExecutionStates.Skipped;
				return result;
			}
			
			// Saving happens after the read stream is closed, so the same path can be reopened for
			// writing.
			SaveEncoder(encoder, file.FullName);

			// If SaveEncoder throws, this line is not reached and the recorded format stays as it
			// was.
			file.File.Format = FileFormat.Get(outputFormatEncoder);
			
			result.ExecutionState = ExecutionStates.Success;
				
			return result;
		}
		
		protected BitmapFrame ProcessFrame(BitmapFrame frame, ShaderEffect shader)
		{
			Ixviro.Medias.Tools.DrawingVisualFx dvFx;
			
			var dGroup = new DrawingGroup();
			
			dGroup.Children.Add(new ImageDrawing(frame, new System.Windows.Rect(0, 0, frame.PixelWidth, frame.PixelHeight)));

			dvFx = new Ixviro.Medias.Tools.DrawingVisualFx();
			
			using(var dc = dvFx.RenderOpen())
			{
				dc.DrawDrawing(dGroup);
				
				// Setting Effect on the visual makes the shader apply when the visual is rendered
				// into the bitmap below.
				dvFx.Effect = shader;
			}
			
			// The bitmap takes the frame's pixel size, so a 640 by 480 frame yields a 640 by 480
			// output frame.
			var rtb = new RenderTargetBitmap(frame.PixelWidth, frame.PixelHeight, WpfBitmapTools.WpfWorkingDPI, WpfBitmapTools.WpfWorkingDPI, PixelFormats.Default);
			
			rtb.Render(dvFx);
			
			return BitmapFrame.Create(rtb);
		}
		
		protected FileFormats GetOutputFormatEncoder(FileFormats format)
		{
			// TIFF maps to itself, and any other value falls through to PNG.
			switch(format)
			{
				case FileFormats.Tiff:
					return FileFormats.Tiff;
			}
			
			return FileFormats.Png;
		}
	}
}
