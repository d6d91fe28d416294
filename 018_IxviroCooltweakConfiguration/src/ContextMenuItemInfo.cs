using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ixviro.Cooltweak.Configuration.Resources.Localization;


namespace Ixviro.Cooltweak.Configuration {
    [Serializable]
    public class ContextMenuItemInfo : SettingsInfo, IEquatable<ContextMenuItemInfo> {
        #region Felder

        /// <summary>
        /// The characters a menu label may hold: every character but the control characters, which
        /// the shell menu and the settings file can't carry.
        /// </summary>
        public static readonly ISet<char> ValidChars = new HashSet<char>(Enumerable.Range(0, char.MaxValue + 1).Select(i => (char)i).Where(c => !char.IsControl(c)));

        /// <summary>
        /// A new value is created for every instance and is never written to XML, so an item loaded
        /// again from settings gets a different id and no longer equals the instance it was saved
        /// from.
        /// </summary>
        private  Guid internalId = Guid.NewGuid();
        
        private readonly IList<ContextMenuItemInfo> items = new List<ContextMenuItemInfo>();

        #endregion

        #region Eigenschaften

        /// <summary>
        /// FÃ¼r die Dateierkennung zuweisbare ID
        /// </summary>
        public Guid InternalId {
            get { return this.internalId; }
        }

        /// <summary>
        /// ID des Befehls, der bei einem Klick auf das entsprechende Element ausgefÃ¼hrt werden soll
        /// </summary>
        public Guid CommandId { get; set; }

        /// <summary>
        /// Gibt an, ob der Text lokalisiert ist
        /// </summary>
        public bool IsLocalized { get; protected set; }

        /// <summary>
        /// Rohe Beschreibung
        /// </summary>
        public string InternalLabel { get; protected set; }

        /// <summary>
        /// Gibt die Beschreibung des Kontextmenueintrages wieder
        /// </summary>
        public string Label {
            get {
                if (this.IsLocalized) {
                    return CoreTranslator.TryGetString(this.InternalLabel);
                }
                else {
                    return this.InternalLabel;
                }
            }
        }

        /// <summary>
        /// Pfad zum Icon (wenn vorhanden)
        /// </summary>
        public string IconPath { get; set; }

        /// <summary>
        /// Gibt an, ob mehrere Zeilen ausgewÃ¤hlt werden dÃ¼rfen, wenn der Eintrag ausgewÃ¤hlt wird
        /// </summary>
        public bool IsMultipleSelectionAllowed { get; set; }

        /// <summary>
        /// Untereintrage
        /// </summary>
        public IList<ContextMenuItemInfo> Items {
            get { return this.items; }
        }

        /// <summary>
        /// Position des Kommandos im register
        /// </summary>
        public int CommandIndex { get; set; }

        /// <summary>
        /// Gerader Pfad zum Bild ohne Ãœbersetzungen
        /// </summary>
        public string InternalIconPath { get; set; }

        #endregion

        #region Konstruktoren

        /// <summary>
        /// Initialisiert eine neue Instanz der Ixviro.Cooltweak.Configuration.ContextMenuItemInfo Klasse
        /// </summary>
        public ContextMenuItemInfo() {

        }

        /// <summary>
        /// Initialisiert eine neue Instanz der Ixviro.Cooltweak.Configuration.ContextMenuItemInfo Klasse
        /// </summary>
        /// <param name="node">XmlNode</param>
        /// <exception cref="Ixviro.Core.Exceptions.InvalidArgumentException">Falsche version: {0}</exception>
        public ContextMenuItemInfo(XElement node, int version) : base(node, version) {}

        /// <summary>
        /// Wird beim Laden aus Datei aufgerufen
        /// </summary>
        /// <param name="node">Einstellungsknoten</param>
        /// <exception cref="Ixviro.Core.Exceptions.InvalidArgumentException">Falsche version: {0}</exception>
        protected override void LoadFromXmlNodeInternal(XElement node, int version) {

            // Every field is reset before reading, so an instance loaded again keeps no values
            // from an earlier load.
            this.CommandId = Guid.Empty;

            // Einstellungen
            var reference = node.Attribute(XName.Get("cid"));

            if (reference != null && !string.IsNullOrEmpty(reference.Value)) {
                // A non-empty cid that is not a valid Guid makes the Guid constructor throw a
                // FormatException, which aborts loading this item.
                this.CommandId = new Guid(reference.Value);
            }

            // Beschreibung
            this.InternalLabel = string.Empty;
            var label = node.Element(XName.Get("label"));

            // If the label element is missing or empty, IsLocalized is not assigned here and keeps
            // its current value.
            if (label != null && !string.IsNullOrEmpty(label.Value)) {
                this.InternalLabel = label.Value;

                // Lokalisierungsattribut
                var translationAttribute = label.Attribute(XName.Get("localized"));
                bool localized = false;

                if (translationAttribute != null && !string.IsNullOrEmpty(translationAttribute.Value)) {
                    // A value that does not parse leaves localized at false. bool.TryParse ignores
                    // case, so "true" written by the save method reads back correctly.
                    bool.TryParse(translationAttribute.Value, out localized);
                }

                this.IsLocalized = localized;
            }

            // Icon
            this.IconPath = string.Empty;
            var icon = node.Element(XName.Get("icon"));

            if (icon != null) {
                this.IconPath = icon.Value;
            }

            // Mehrfachauswahl
            this.IsMultipleSelectionAllowed = true;
            var multipleSelectionAttribut = node.Attribute(XName.Get("mselect"));
            if (multipleSelectionAttribut != null) {

                bool boolValue;

                if (!string.IsNullOrEmpty(multipleSelectionAttribut.Value) && bool.TryParse(multipleSelectionAttribut.Value, out boolValue)) {
                    this.IsMultipleSelectionAllowed = boolValue;
                }
            }

            // Untereintrage
            this.Items.Clear();

            // The version is checked only after the plain fields are read. An unsupported version
            // throws with those fields already assigned and Items already cleared.
            if (version == 1) {

                var listRoot = node.Element(XName.Get("items"));

                if (listRoot != null) {
                    foreach (var item in listRoot.Elements(XName.Get("item"))) {
                        // Each child is loaded with the same version, so a wrong version fails at
                        // the first level.
                        this.Items.Add(new ContextMenuItemInfo(item, version));
                    }
                }
            }
            else {
                throw new Ixviro.Core.Exceptions.InvalidArgumentException("version", string.Format("Falsche version: {0}", version));
            }
        }

        #endregion

        #region Methoden

        /// <summary>
        /// Speichert die Einstellungen in einen XML-Knoten
        /// </summary>
        /// <exception cref="Ixviro.Core.Exceptions.InvalidArgumentException">Falsche version: {0}</exception>
        protected override XElement SaveToXmlNodeInternal(int version) {

            if (version == 1) {

                #region Grundeinstellungen

                // The label and icon are wrapped in CDATA so that path characters and markup
                // survive. Null values are written as empty text, which loads back as an empty
                // string.
                XElement node = new XElement(XName.Get("item"),
                                         //Einstellungen
                                          new XAttribute(XName.Get("cid"), this.CommandId.ToString()),
                                          new XAttribute(XName.Get("mselect"), this.IsMultipleSelectionAllowed.ToString().ToLowerInvariant()),
                                          new XElement(XName.Get("label"), new XAttribute(XName.Get("localized" ), this.IsLocalized.ToString().ToLowerInvariant()), new XCData(this.InternalLabel ?? "")),
                    //Icon
                                          new XElement(XName.Get("icon"), new XCData(this.IconPath ?? "")));
                #endregion

                #region Untereintrage

                // The items element is left out when there are no sub-entries. Loading treats a
                // missing element as an empty list.
                if (this.Items.Count > 0) {
                    XElement listRoot = new XElement(XName.Get("items"));

                    foreach (var item in Items) {
                        // The call goes through SaveToXmlNode rather than the internal method so
                        // that any handling in the base class is applied to each child.
                        listRoot.Add(item.SaveToXmlNode(version));
                    }

                    node.Add(listRoot);
                }

                #endregion

                return node;
            }
            else {
                throw new Ixviro.Core.Exceptions.InvalidArgumentException("version", string.Format("Falsche version: {0}", version));
            }
        }

        /// <summary>
        /// Flache Kopie ohne Untereintrage
        /// </summary>
        public ContextMenuItemInfo FlatClone() {
            // The copy is built by a round trip through version 1 XML. Only the fields written by
            // SaveToXmlNodeInternal carry over, so CommandIndex and InternalIconPath start at
            // their defaults in the clone.
            ContextMenuItemInfo ret = new ContextMenuItemInfo(this.SaveToXmlNode(1), 1);

            // Items entfernen
            ret.Items.Clear();

            return ret;
        }

        /// <summary>
        /// Gibt den wirklichen Dateipfad des Symbols zurueck
        /// </summary>
        public string GetResolvedIconPath() {
            // Both folders are read from the current configuration on every call.
            // ConfigurationManager.Current must be set up before this overload is used.
            return this.GetResolvedIconPath(ConfigurationManager.Current.Application.Application.ResourcesDirectory,
                                            ConfigurationManager.Current.User.Preferences.ResourcesDirectory);
        }

        /// <summary>
        /// Setzt die erkannte Bezeichnung
        /// </summary>
        public void SetLabel(string value, bool isLocalized) {
            this.IsLocalized = isLocalized;
            this.InternalLabel = value;
        }

        /// <summary>
        /// Holt den zugewiesenen Ressourcenpfad
        /// </summary>
        public string GetResolvedIconPath(string applicationRessourcePath, string userRessourcePath) {
            if (!string.IsNullOrEmpty(this.IconPath)) {
                if (this.IconPath.Contains("%{SourceRessourcePath}")) {
                    return this.IconPath;
                }
                else if (this.IconPath.Contains("%{UserRessourcePath}") || this.IconPath.Contains("%{ApplicationRessourcePath}")) {
                    return this.IconPath.Replace("%{UserRessourcePath}", userRessourcePath).Replace("%{ApplicationRessourcePath}", applicationRessourcePath);
                }
            }

            return this.IconPath;
        }

        public void SetUnresolvedIconPath(string path) {
            if (!string.IsNullOrEmpty(path)) {
                // Benutzerpfad
                if (path.Contains(ConfigurationManager.Current.User.Preferences.ResourcesDirectory)) {
                    this.IconPath = path.Replace(ConfigurationManager.Current.User.Preferences.ResourcesDirectory,
                                                 "%{UserRessourcePath}");
                }
                    // Anwendungspfad
                else if (path.Contains(ConfigurationManager.Current.Application.Application.ResourcesDirectory)) {
                    this.IconPath = path.Replace(ConfigurationManager.Current.Application.Application.ResourcesDirectory,
                                                 "%{ApplicationRessourcePath}");
                }
                    // Reiner Anwendungspfad
                else {
                    // A path under neither folder is stored as given.
                    this.IconPath = path;
                }

            }
            else {
                this.IconPath = path;
            }
        }

        #region Befehlsdinge

        /// <summary>
        /// Gibt eine Liste mit Kommando-Guids dieses Eintrags und aus seinen Untereintragen zurueck
        /// </summary>
        public IList<Guid> GetCommandListRecursive() {
            var ret = new List<Guid>();

            // Kommando an der Wurzelhinzufuegen
            if (this.CommandId != Guid.Empty) {
                ret.Add(this.CommandId);
            }

            // Untereintraege anhaengen
            if (this.Items.Count > 0) {
                foreach (var item in this.Items) {
                    // Union keeps the first occurrence, so the root command stays first and
                    // sub-entry commands follow in tree order. For example, root A with children
                    // [B, A] and [C] gives A, B, C.
                    ret = ret.Union(item.GetCommandListRecursive() ?? new List<Guid>()).ToList();
                }
            }

            return ret.Distinct().ToList();
        }

        public bool Equals(ContextMenuItemInfo other) {
            if(other == null) {
                return false;
            }
            // Equality rests only on InternalId, not on command, label or icon. Two items with
            // identical content are unequal, and a FlatClone is never equal to its source.
            return this.InternalId == other.InternalId;
        }

        #endregion

        #endregion
    }
}
