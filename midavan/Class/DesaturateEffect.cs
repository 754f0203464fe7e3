using jalrora.Class;
using System.Windows;
using System.Windows.Media.Effects;

namespace midavan.Class
{
    /// <summary>
    /// Simple pixel shader that can desaturate a source image
    /// </summary>
    public class DesaturateEffect : ShaderEffect
    {
        /// <summary>
        /// Make an instance
        /// </summary>
        public DesaturateEffect()
        {
            string path = FileUtil.SourceFileName("Assets\\shaders\\desat.cso");
            // If the compiled shader file is absent, no PixelShader is set and the property values
            // are never pushed.
            if (System.IO.File.Exists(path))
            {
                using (System.IO.Stream s = new System.IO.FileStream(
                    path,
                    System.IO.FileMode.Open,
                    System.IO.FileAccess.Read,
                    System.IO.FileShare.Read))
                {
                    // The shader bytecode is read during SetStreamSource, so the stream can be
                    // closed right after.
                    PixelShader = new PixelShader();
                    PixelShader.SetStreamSource(s);
                }
                // This pushes current values into the new shader: Input to sampler 0, and
                // Desaturation, default 0.5, to constant register 0.
                UpdateShaderValue(InputProperty);
                UpdateShaderValue(DesaturationProperty);
            }
        }
        /// <summary>
        /// The dependency property registration for input
        /// </summary>
        public static readonly DependencyProperty InputProperty = RegisterPixelShaderSamplerProperty("Input", typeof(DesaturateEffect), 0);

        /// <summary>
        /// Desaturable content
        /// </summary>
        public System.Windows.Media.Brush Input { get => (System.Windows.Media.Brush)GetValue(InputProperty); set => SetValue(InputProperty, value); }
        /// <summary>
        /// The dependency property registration for desaturation
        /// </summary>
        public static readonly DependencyProperty DesaturationProperty = DependencyProperty.Register("Desaturation", typeof(double), typeof(DesaturateEffect),
            new UIPropertyMetadata(0.5, PixelShaderConstantCallback(0)));
        /// <summary>
        /// The amount of desaturation
        /// </summary>
        public double Desaturation { get => (double)GetValue(DesaturationProperty); set => SetValue(DesaturationProperty, value); }
    }
}
