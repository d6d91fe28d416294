/*
 * Lets an implementer refresh itself for the culture passed to Update.
 */
using System.Globalization;
using JetBrains.Annotations;

namespace Ixviro.Wpf.ViewModels {
    [PublicAPI]
    public interface ILocalizable {
        void Update(CultureInfo culture);
    }
}
