using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Ixviro.Wpf.Shaders
{
    /// <summary>
    /// Renders its input in grey levels: each pixel's colour becomes its luminance
    /// (0.299 R + 0.587 G + 0.114 B), its alpha is kept. The pixel shader (ps_2_0) is
    /// Shaders/Monochrome.ps, embedded in this assembly.
    /// </summary>
    public class MonochromeEffect : ShaderEffect
    {
        public static readonly DependencyProperty InputProperty = RegisterPixelShaderSamplerProperty("Input", typeof(MonochromeEffect), 0);

        public MonochromeEffect()
        {
            var shader = new PixelShader();
            shader.SetStreamSource(typeof(MonochromeEffect).Assembly.GetManifestResourceStream("Ixviro.Wpf.Shaders.Monochrome.ps"));
            PixelShader = shader;
            UpdateShaderValue(InputProperty);
        }

        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }
    }
}
