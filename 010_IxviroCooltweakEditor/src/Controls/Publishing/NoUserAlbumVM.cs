/*
 * Represents the choice of no album. Id and Name always read as empty and ignore writes, and
 * IsEmpty lets ChooseAlbumVM find and remove it. It is always enabled so it can be selected, and
 * Validate returns null so picking it enables Next.
 */
using System.Collections.Generic;

namespace Ixviro.Cooltweak.Editor.Controls.Publishing
{
    using System.ComponentModel;
    using System.Windows;
    using Ixviro.Core;
    using Ixviro.Cooltweak.Editor;
    using Ixviro.Cooltweak.Editor.Controls.Dialogs;
    using Ixviro.Cooltweak.Editor.Services;
    using Ixviro.Cooltweak.Editor.ViewModels;
    using Ixviro.Web;
    using Ixviro.Web.Social;
    using Ixviro.Wpf.ViewModels;

    public class NoUserAlbumVM : UserAlbumVM
    {
        public override string Id
        {
            get { return ""; }
            set { }
        }

        public override string Name
        {
            get { return ""; }
            set { }
        }

        public override bool IsEmpty
        {
            get
            {
                return true;
            }
        }

        public override bool IsEnabled
        {
            get
            {
                return true;
            }
            set
            {
            }
        }

        public override IList<int> Validate(IList<UserAlbumVM> albums)
        {
            return null;
        }
    }
}
