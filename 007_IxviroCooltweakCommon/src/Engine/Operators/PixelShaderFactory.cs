/*
 * Chooses the WPF shader effect for a pixel-shader operation. Only the Monochrome type yields an
 * effect, and every other type, or a null info, returns null, which PixelShaderOperator treats as
 * a skipped file.
 */
using Ixviro.Cooltweak.Configuration;
using Ixviro.Wpf.Shaders;

namespace Ixviro.Cooltweak.Common.Engine.Operators
{
	public static class PixelShaderFactory
	{
		public static System.Windows.Media.Effects.ShaderEffect GetShaderEffect(PixelShaderOperationInfo info)
		{
			if(info != null)
			{
				if(info.PixelShaderType == PixelShaderOperationInfo.PixelShaderTypes.Monochrome)
				{
					return new MonochromeEffect();
				}
				if(info.PixelShaderType == PixelShaderOperationInfo.PixelShaderTypes.ChromaticAbberation)
				{
					return null;
				}
				if(info.PixelShaderType == PixelShaderOperationInfo.PixelShaderTypes.Swirler)
				{
					return null;
				}
			}
			
			return null;
		}
	}
}
