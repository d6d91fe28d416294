namespace Ixviro.Cooltweak.Install.Web.Properties {
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Ixviro.Cooltweak.Install.Web.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ActionApiConnecting_en {
            get {
                return ResourceManager.GetString("ActionApiConnecting_en", resourceCulture);
            }
        }
        
        internal static string ActionApiConnecting_fr {
            get {
                return ResourceManager.GetString("ActionApiConnecting_fr", resourceCulture);
            }
        }
        
        internal static string ActionApiRequestDescription_en {
            get {
                return ResourceManager.GetString("ActionApiRequestDescription_en", resourceCulture);
            }
        }
        
        internal static string ActionApiRequestDescription_fr {
            get {
                return ResourceManager.GetString("ActionApiRequestDescription_fr", resourceCulture);
            }
        }
        
        internal static string ActionApiRequestLabel_en {
            get {
                return ResourceManager.GetString("ActionApiRequestLabel_en", resourceCulture);
            }
        }
        
        internal static string ActionApiRequestLabel_fr {
            get {
                return ResourceManager.GetString("ActionApiRequestLabel_fr", resourceCulture);
            }
        }
        
        internal static string ActionApiRequestStatus_en {
            get {
                return ResourceManager.GetString("ActionApiRequestStatus_en", resourceCulture);
            }
        }
        
        internal static string ActionApiRequestStatus_fr {
            get {
                return ResourceManager.GetString("ActionApiRequestStatus_fr", resourceCulture);
            }
        }
        
        internal static string ActionApiRequestTitle_en {
            get {
                return ResourceManager.GetString("ActionApiRequestTitle_en", resourceCulture);
            }
        }
        
        internal static string ActionApiRequestTitle_fr {
            get {
                return ResourceManager.GetString("ActionApiRequestTitle_fr", resourceCulture);
            }
        }
        
        internal static string ActionDownloading_en {
            get {
                return ResourceManager.GetString("ActionDownloading_en", resourceCulture);
            }
        }
        
        internal static string ActionDownloading_fr {
            get {
                return ResourceManager.GetString("ActionDownloading_fr", resourceCulture);
            }
        }
        
        internal static string ActionPackageDownloadingDescription_en {
            get {
                return ResourceManager.GetString("ActionPackageDownloadingDescription_en", resourceCulture);
            }
        }
        
        internal static string ActionPackageDownloadingDescription_fr {
            get {
                return ResourceManager.GetString("ActionPackageDownloadingDescription_fr", resourceCulture);
            }
        }
        
        internal static string ActionPackageDownloadingLabel_en {
            get {
                return ResourceManager.GetString("ActionPackageDownloadingLabel_en", resourceCulture);
            }
        }
        
        internal static string ActionPackageDownloadingLabel_fr {
            get {
                return ResourceManager.GetString("ActionPackageDownloadingLabel_fr", resourceCulture);
            }
        }
        
        internal static string ActionPackageDownloadingTitle_en {
            get {
                return ResourceManager.GetString("ActionPackageDownloadingTitle_en", resourceCulture);
            }
        }
        
        internal static string ActionPackageDownloadingTitle_fr {
            get {
                return ResourceManager.GetString("ActionPackageDownloadingTitle_fr", resourceCulture);
            }
        }
        
        internal static string ActionUserPackageChoiceLabel_en {
            get {
                return ResourceManager.GetString("ActionUserPackageChoiceLabel_en", resourceCulture);
            }
        }
        
        internal static string ActionUserPackageChoiceLabel_fr {
            get {
                return ResourceManager.GetString("ActionUserPackageChoiceLabel_fr", resourceCulture);
            }
        }
        
        internal static string ConfirmCloseMessage_en {
            get {
                return ResourceManager.GetString("ConfirmCloseMessage_en", resourceCulture);
            }
        }
        
        internal static string ConfirmCloseMessage_fr {
            get {
                return ResourceManager.GetString("ConfirmCloseMessage_fr", resourceCulture);
            }
        }
        
        internal static string ConfirmCloseTitle_en {
            get {
                return ResourceManager.GetString("ConfirmCloseTitle_en", resourceCulture);
            }
        }
        
        internal static string ConfirmCloseTitle_fr {
            get {
                return ResourceManager.GetString("ConfirmCloseTitle_fr", resourceCulture);
            }
        }
        
        internal static string ErrorApiUnreachable_en {
            get {
                return ResourceManager.GetString("ErrorApiUnreachable_en", resourceCulture);
            }
        }
        
        internal static string ErrorApiUnreachable_fr {
            get {
                return ResourceManager.GetString("ErrorApiUnreachable_fr", resourceCulture);
            }
        }
        
        internal static string ErrorCorruptedPackage_en {
            get {
                return ResourceManager.GetString("ErrorCorruptedPackage_en", resourceCulture);
            }
        }
        
        internal static string ErrorCorruptedPackage_fr {
            get {
                return ResourceManager.GetString("ErrorCorruptedPackage_fr", resourceCulture);
            }
        }
        
        internal static string ErrorDownloadProblem_en {
            get {
                return ResourceManager.GetString("ErrorDownloadProblem_en", resourceCulture);
            }
        }
        
        internal static string ErrorDownloadProblem_fr {
            get {
                return ResourceManager.GetString("ErrorDownloadProblem_fr", resourceCulture);
            }
        }
        
        internal static string ErrorNoAvailablePackage_en {
            get {
                return ResourceManager.GetString("ErrorNoAvailablePackage_en", resourceCulture);
            }
        }
        
        internal static string ErrorNoAvailablePackage_fr {
            get {
                return ResourceManager.GetString("ErrorNoAvailablePackage_fr", resourceCulture);
            }
        }
        
        internal static string ErrorUnsupportedSystem_en {
            get {
                return ResourceManager.GetString("ErrorUnsupportedSystem_en", resourceCulture);
            }
        }
        
        internal static string ErrorUnsupportedSystem_fr {
            get {
                return ResourceManager.GetString("ErrorUnsupportedSystem_fr", resourceCulture);
            }
        }
        
        internal static string ErrorUnsupportedWebInstaller_en {
            get {
                return ResourceManager.GetString("ErrorUnsupportedWebInstaller_en", resourceCulture);
            }
        }
        
        internal static string ErrorUnsupportedWebInstaller_fr {
            get {
                return ResourceManager.GetString("ErrorUnsupportedWebInstaller_fr", resourceCulture);
            }
        }
        
        internal static string ErrorUserAbortInstall_en {
            get {
                return ResourceManager.GetString("ErrorUserAbortInstall_en", resourceCulture);
            }
        }
        
        internal static string ErrorUserAbortInstall_fr {
            get {
                return ResourceManager.GetString("ErrorUserAbortInstall_fr", resourceCulture);
            }
        }
        
        internal static string WindowHeader_en {
            get {
                return ResourceManager.GetString("WindowHeader_en", resourceCulture);
            }
        }
        
        internal static string WindowHeader_fr {
            get {
                return ResourceManager.GetString("WindowHeader_fr", resourceCulture);
            }
        }
        
        internal static string WindowTitle_en {
            get {
                return ResourceManager.GetString("WindowTitle_en", resourceCulture);
            }
        }
        
        internal static string WindowTitle_fr {
            get {
                return ResourceManager.GetString("WindowTitle_fr", resourceCulture);
            }
        }
    }
}
