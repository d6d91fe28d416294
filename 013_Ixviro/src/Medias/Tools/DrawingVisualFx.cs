/*
 * Lets a DrawingVisual carry an Effect as a dependency property, so the effect can be set through
 * the property system instead of only through the protected VisualEffect. Every value change runs
 * the static callback, which copies the new Effect into VisualEffect, the member that actually
 * affects rendering. AffectsRender in the metadata also asks for a re-render when the value
 * changes.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Ixviro.Medias.Tools
{
    /// <summary>
    /// Efekt uygulanabilen <see cref="DrawingVisual"/>.
    /// </summary>
    public class DrawingVisualFx : DrawingVisual
    {
        /// <summary>
        /// Efektin bulunduğu değişken...
        /// </summary>
        public static readonly System.Windows.DependencyProperty EffectProperty = DependencyProperty.Register("Effect", typeof(Effect), typeof(DrawingVisualFx), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(DrawingVisualFx.DrawingVisualEffectsPropertyChanged)));

        /// <summary>
        /// DrawingVisual'a verdiğimiz efekt.
        /// </summary>
        public Effect Effect
        {
            get { return (Effect)GetValue(DrawingVisualFx.EffectProperty); }
            set { SetValue(DrawingVisualFx.EffectProperty, value); }
        }

        private static void DrawingVisualEffectsPropertyChanged(DependencyObject Sender, DependencyPropertyChangedEventArgs E)
        {
            // The as-cast plus null check makes the callback do nothing for any owner that is not
            // a DrawingVisualFx.
            DrawingVisualFx drawingVisualEffects = Sender as DrawingVisualFx;
            if (drawingVisualEffects != null)
                drawingVisualEffects.SetDrawingVisualEffect((Effect)E.NewValue);
        }

        private void SetDrawingVisualEffect(Effect e)
        {
            // A null value clears VisualEffect, so resetting the property removes the effect from
            // the visual.
            this.VisualEffect = e;
        }
    }
}
