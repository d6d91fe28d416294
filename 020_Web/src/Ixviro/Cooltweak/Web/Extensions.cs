using System;
using System.Linq;

namespace Ixviro.Cooltweak.Web
{
    /// <summary>
    /// Classe regroupant les méthodes d'extension liées au web
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Détermine si le chemin est une destination relative à un seul niveau dans la hiérarchie
        /// </summary>
        /// <param name="path">Chemin à analyser</param>
        /// <returns>Retourne true s'il s'agit d'un chemin de destination relatif, sinon False</returns>
        public static bool IsSingleDotPath(this string path)
        {
            // Matches any path containing the two characters dot and backslash, so a "..\" path
            // also returns true here; test IsDoubleDotPath first when the two cases must be told
            // apart.
            return !String.IsNullOrEmpty(path) && path.Contains(@".\");
        }

        /// <summary>
        /// Détermine si le chemin est une destination relative à deux niveaux dans la hiérarchie
        /// </summary>
        /// <param name="path">Chemin à analyser</param>
        /// <returns>Retourne true s'il s'agit d'un chemin de destination relatif, sinon False</returns>
        public static bool IsDoubleDotPath(this string path)
        {
            // Only the backslash form is recognised; a path written with forward slashes, such as
            // "../x", returns false.
            return !String.IsNullOrEmpty(path) && path.Contains(@"..\");
        }
    }
}
