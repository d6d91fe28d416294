using System;

namespace Ixviro.Cooltweak.Web.Responses
{
    /// <summary>
    /// Message invitant l'utilisateur à l'action
    /// </summary>
    [Serializable]
    public class ApiResponsePromptActionData
    {
        /// <summary>
        /// Obtient le titre l'invite
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Obtient le message de l'invite
        /// </summary>
        public string Message { get; set; }
    }
}
