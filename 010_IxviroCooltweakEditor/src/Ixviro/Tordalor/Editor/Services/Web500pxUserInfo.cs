/*
 * Exposes the user data returned by the 500px API as an AuthenticatedUserInfo. Id reads Data.Id
 * and is null while no data is set.
 */
using System;
using Ixviro.Web.Social.Web500px;

namespace Ixviro.Tordalor.Editor.Services {
    /// <summary>
    /// Informations sur l'utilisateur 500px courant
    /// </summary>
    public class Web500pxUserInfo : AuthenticatedUserInfo
    {
        public override String Id
        {
            get
            {
                if (Data == null)
                    return null;

                return Data.Id;
            }
        }

        public Web500pxUserData Data { get; set; }

        public Web500pxUserInfo(Web500pxUserData data)
        {
            this.Data = data;
        }
    }
}
