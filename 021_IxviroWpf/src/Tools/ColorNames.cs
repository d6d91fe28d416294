/*
 * Gives WPF colors readable names: the static constructor reflects over the Colors properties once
 * into a shared dictionary, and GetColorName looks a color up there, falling back to the color's
 * own string form.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Ixviro.Wpf.Tools {
  public static class ColorNames {
    #region Constructor(s)

    static ColorNames() {
      FillColorNames();
    }

    #endregion Constructor(s)

    #region Method(s)

    public static string GetColorName(Color colorToSeek) {
      if (m_colorNames.ContainsKey(colorToSeek)) {
        return m_colorNames[colorToSeek];
      }
      // Colors with no named match come back in the color's ToString form, such as an ARGB hex
      // string.
      return colorToSeek.ToString();
    }

    public static void FillColorNames() {
      foreach (var info in typeof(Colors).GetProperties()) {
        var colorName = info.Name;
        var color = (Color)info.GetValue(null, null);

        // Shift colors that share a value with another named color
        if (colorName == "DuplicateColorNameA") {
          color.R++;
        }
        if (colorName == "DuplicateColorNameB") {
          color.G++;
        }

        // Add throws on a color value already present, which is why the two listed names are
        // shifted one channel step first.
        m_colorNames.Add(color, colorName);
      }
    }

    #endregion Method(s)

    #region Private Field(s)

    private static Dictionary<Color, String> m_colorNames = new Dictionary<Color, string>();

    #endregion Private Field(s)
  }
}
