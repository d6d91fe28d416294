/*
 * Describes editor view model state: modal mode and which modal box is visible, the wait message
 * text and abort action, and flags for unsaved changes and tooltips. It also has culture update
 * and clearing operations.
 */
using System;
using System.Globalization;

namespace Ixviro.Cooltweak.UI
{
    public interface IEditorWindowVM
    {
        bool IsInModalMode { get; set; }

        bool IsModalColorPickerVisible { get; set; }

        bool IsModalFontPickerVisible { get; set; }

        bool IsModalTweakPickerVisible { get; set; }

        bool IsModalUserPreferencesVisible { get; set; }

        bool IsModalWaitMessageVisible { get; set; }

        bool IsModalNetworkCheckerVisible { get; set; }

        string ModalWaitMessageText { get; set; }

        Action ModalWaitMessageAbortAction { get; set; }

        bool IsModalWaitMessageAbortLinkVisible { get; }

        bool HasUnsavedChanges { get; set; }

        bool IsTooltipEnabled { get; set; }

        void Update(CultureInfo culture);

        void Clear();
    }
}
