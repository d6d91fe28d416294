/*
 * Contract for an application's UI culture: it raises CultureChanged, lists localized packages
 * keyed by string, and updates the culture with an optional forced refresh.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Common.Data;

namespace Ixviro.Cooltweak.UI
{
    public interface ILocalizedApplication
    {
        event EventHandler<EventArgs<CultureInfo>> CultureChanged;

        IDictionary<string, LocalizedPackageInfo> LocalizedPackages { get; }

        void UpdateUiCulture(CultureInfo culture, bool isForcedRefresh = false);
    }
}
