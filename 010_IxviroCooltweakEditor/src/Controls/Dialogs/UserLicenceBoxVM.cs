/*
 * Exposes a licence to a licence dialog, reporting whether one is present and whether
 * CryptographyManager rates it fully valid.
 */
using System;
using System.ComponentModel;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Configuration.Resources.Localization;
using Ixviro.Cooltweak.Configuration.Tools;
using Ixviro.Wpf.ViewModels;
using Ixviro.Wpf.ViewModels.Controls;

namespace Ixviro.Cooltweak.Editor.Controls.Dialogs
{
    public class UserLicenceBoxVM : BaseLocalizedVM
    {

        #region Private Members

        /// <summary>
        /// A null licence makes both IsLicenceAvailable and IsLicenceValid false.
        /// </summary>
        protected AppLicenceXmlObject licence = null;

        #endregion

        #region Public Properties

        [LocalizableProperty]
        public String Title
        {
            get { return "TRAD: Ma licence"; }
        }

        public bool IsLicenceAvailable
        {
            get { return licence != null; }
        }

        public bool IsLicenceValid
        {
            // Only the exact ALL_OK status counts as valid; the null check runs first, so
            // GetLicenceStatus is never called with null.
            get { return licence != null && CryptographyManager.GetLicenceStatus(licence) == LicenceValidationStatus.ALL_OK; }
        }

        #endregion

        #region Public Methods

        public void Initialize(AppLicenceXmlObject licence)
        {

        }

        #endregion

    }
}
