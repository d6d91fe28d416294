using System;
using System.Collections.Generic;
using System.Reflection;

namespace Ixviro.Cooltweak.Web.Requests.V3 {
    /// <summary>
    /// Informations envoyées au serveur pour récupérer les mises à jour
    /// </summary>
    [Serializable]
    public class UpdateCheckRequestDataV3 {

        /// <summary>
        /// Liste des données de l'assembly en cours d'exécution et des assemblies "caller"
        /// </summary>
        public IList<UpdateCheckAssemblyData> Assemblies {
            // There is no setter, so the list can be filled but never replaced, and it is never
            // null because the field is set where it is declared.
            get {
                return assemblies;
            }
        }

        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        public UpdateCheckRequestDataV3() {
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="assemblies">Liste des assemblies</param>
        public UpdateCheckRequestDataV3(IEnumerable<Assembly> assemblies) {
            // With no assemblies given, the request is sent with an empty list, the same as with
            // the default constructor.
            if (assemblies == null) { return; }

            // Null entries in the sequence are skipped, so a partly null set of assemblies still
            // gives a usable request.
            foreach (Assembly assembly in assemblies) {
                if (assembly != null) {
                    // This works in the constructor because the field initializer has already
                    // created the list before the constructor body runs.
                    this.Assemblies.Add(new UpdateCheckAssemblyData(assembly));
                }
            }
        }

        /// <summary>
        /// Données transmises au serveurs sur les assemblies en exécution
        /// </summary>
        private readonly IList<UpdateCheckAssemblyData> assemblies = new List<UpdateCheckAssemblyData>();

    }
}
