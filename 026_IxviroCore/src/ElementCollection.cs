/*
 * Generic base for a typed System.Configuration element collection. T is the element type, and U
 * is the type of the key each element reports through the nested IElementKey interface. While
 * reading configuration, the framework creates elements through CreateNewElement, using the tag
 * name a subclass supplies in CollectionItemsTag. It files each element under the key
 * GetElementKey returns. The typed indexers and Add, Remove, RemoveAt and Clear wrap the protected
 * Base methods.
 */
namespace Ixviro.Core {
    using System;
    using System.Configuration;
    
    public abstract class ElementCollection<T, U> : ConfigurationElementCollection where 
            T : ConfigurationElement, ElementCollection<T, U>.IElementKey, new() {
        
        public abstract string CollectionItemsTag {
            get;
        }
        
        protected ElementCollection() {
        }
        
        public override ConfigurationElementCollectionType CollectionType {
            get {
                // BasicMap collections read child elements by the name ElementName returns, here
                // CollectionItemsTag.
                return ConfigurationElementCollectionType.BasicMap;
            }
        }
        
        protected override string ElementName {
            get {
                return CollectionItemsTag;
            }
        }
        
        protected override ConfigurationPropertyCollection Properties {
            get {
                // Returns a new empty collection on each read because the collection declares no
                // attributes of its own.
                return new ConfigurationPropertyCollection();
            }
        }
        
        public T this[int index] {
            get {
                return ((T)(BaseGet(index)));
            }
            set {
                // Replaces the element at the index: an existing one is removed first, then the
                // new one is inserted at the same position.
                if ((BaseGet(index) != null)) {
                    BaseRemoveAt(index);
                }
                BaseAdd(index, value);
            }
        }
        
        public T this[string nom] {
            get {
                // Looks up by key; BaseGet returns null when the key is absent, and that null
                // passes through the cast.
                return ((T)(BaseGet(nom)));
            }
        }
        
        public void Add(T item) {
            BaseAdd(item);
        }
        
        public void Remove(T item) {
            BaseRemove(item);
        }
        
        public void RemoveAt(int index) {
            BaseRemoveAt(index);
        }
        
        public void Clear() {
            BaseClear();
        }
        
        protected override ConfigurationElement CreateNewElement() {
            // The new() constraint on T lets the framework build an empty element to fill from the
            // configuration.
            return Activator.CreateInstance<T>();
        }
        
        protected override object GetElementKey(ConfigurationElement element) {
            if ((element != null)) {
                // Every element carries a key because T is constrained to implement IElementKey.
                return ((IElementKey)(element)).GetKey();
            }
            else {
                return null;
            }
        }
        
        public bool ContainsKey(U key) {
            if ((this.Count > 0)) {
                // Linear scan over all keys using U's Equals, so the cost grows with the
                // collection size. An empty collection returns false without scanning.
                foreach (U tmpKey in this.BaseGetAllKeys()) {
                    if ((tmpKey.Equals(key) == true)) {
                        return true;
                    }
                }
            }
            return false;
        }
        
        public interface IElementKey {
            
            U GetKey();
        }
    }
}
