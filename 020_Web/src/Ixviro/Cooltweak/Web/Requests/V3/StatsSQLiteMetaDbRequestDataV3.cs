using System;
using System.Collections.Generic;

namespace Ixviro.Cooltweak.Web.Requests.V3 {
    /// <summary>
    /// Données de statistiques concernant la base de données de la métamapping
    /// </summary>
    [Serializable]
    public class StatsSQLiteMetaDbRequestDataV3 {

        /// <summary>
        /// Base de données activée
        /// </summary>
        public bool IsDbEnabled { get; set; }

        /// <summary>
        /// Status de création de la base de données
        /// </summary>
        public bool IsDbCreated { get; set; }

        /// <summary>
        /// Liste des actions réalisées sur les tables
        /// </summary>
        public Dictionary<string, StatsActionRequestData> Actions { get; set; }

        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        public StatsSQLiteMetaDbRequestDataV3() {
            // Starts with an empty dictionary so AddAction can be called straight away.
            this.Actions = new Dictionary<string, StatsActionRequestData>();
        }

        /// <summary>
        /// Ajout d'une action
        /// <param name="action">Action à ajouter à la liste</param>
        /// </summary>
        public void AddAction(StatsActionRequestData action) {
            // Null actions and actions without a name are ignored, since the name is the
            // dictionary key and a null key would throw.
            if (action == null) { return; }

            if (string.IsNullOrEmpty(action.Action)) { return; }

            // Recreates the dictionary if the public setter or deserialization left it null.
            if (this.Actions == null) {
                this.Actions = new Dictionary<string, StatsActionRequestData>();
            }

            // One entry per action name: a second action with the same name replaces the first
            // instead of throwing on Add, so only the last one is reported.
            if (this.Actions.ContainsKey(action.Action)) {
                this.Actions[action.Action] = action;
            } else {
                this.Actions.Add(action.Action, action);
            }
        }

    }
}
