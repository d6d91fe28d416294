using System;
using System.Configuration;

namespace Ixviro.Core
{
	/// <summary>
	/// Helper class, simplifying the creation of collection elements. To obtain the functionality,
	/// simply implement 
	/// 
	/// * `CollectionItemsTag` property (string): returns the name of the returned element (e.g. "Mapping" to get `&lt;Mapping&gt;` elements)
	/// * `GetKey` method: returns the element key (e.g. the url from a &lt;Mapping&gt; element)
	/// </summary>
	/// <typeparam name="T">Elements</typeparam>
	/// <typeparam name="U">Key type</typeparam>
	public abstract class ElementCollection<T, U> : ConfigurationElementCollection where T : ConfigurationElement, ElementCollection<T, U>.IElementKey, new()
	{
		// Interface implementation methods

		public abstract string CollectionItemsTag { get; }

		// Code

		/// <summary>
		/// Gets the <see cref="T:System.Configuration.ConfigurationElementCollectionType" /> of this collection.
		/// </summary>
		public override ConfigurationElementCollectionType CollectionType
		{
			// BasicMap means items appear directly as CollectionItemsTag elements, without add,
			// remove or clear tags, so ElementName decides which child tags are read.
			get { return ConfigurationElementCollectionType.BasicMap; }
		}

		/// <summary>
		/// Gets the name used to identify this collection of elements in the configuration file when overridden in a derived class.
		/// </summary>
		protected override string ElementName
		{
			// Each derived collection picks its child tag here; an empty or wrong name means no
			// items are recognised when the file is parsed.
			get { return CollectionItemsTag; }
		}

		/// <summary>
		/// Gets or sets the <see cref="T:System.Configuration.ConfigurationElement" /> object at the specified index.
		/// </summary>
		/// <param name="index">The index to be used.</param>
		public new T this[int index]
		{
			get { return (T) BaseGet(index); }
			set
			{
				// Removing first keeps the index stable so the new item takes the same position
				// instead of shifting the old one along.
				if (BaseGet(index) != null)
				{
					BaseRemoveAt(index);
				}
				BaseAdd(index, value);
			}
		}

		/// <summary>
		/// Gets the <see cref="T:System.Configuration.ConfigurationElement" /> object with the specified key.
		/// </summary>
		/// <param name="nom">The key of the configuration object to retrieve.</param>
		public new T this[string nom]
		{
			// Lookup goes through GetElementKey, so it only finds items whose GetKey value equals
			// the given key.
			get { return (T) BaseGet(nom); }
		}

		/// <summary>
		/// Adds a value to the item collection.
		/// </summary>
		public void Add(T item)
		{
			// BaseAdd uses GetElementKey, so an item whose key already exists replaces the earlier
			// one in a BasicMap collection.
			BaseAdd(item);
		}

		/// <summary>
		/// Removes an item from the collection.
		/// </summary>
		public void Remove(T item)
		{
			BaseRemove(item);
		}

		/// <summary>
		/// Removes an item at a specific index.
		/// </summary>
		public void RemoveAt(int index)
		{
			BaseRemoveAt(index);
		}

		/// <summary>
		/// Removes all items from the collection.
		/// </summary>
		public void Clear()
		{
			BaseClear();
		}

		/// <summary>
		/// Creates a new <see cref="T:System.Configuration.ConfigurationElement" />.
		/// </summary>
		/// <returns>
		/// A new <see cref="T:System.Configuration.ConfigurationElement" />.
		/// </returns>
		protected override ConfigurationElement CreateNewElement()
		{
// ReSharper disable RedundantTypeArgumentsOfMethod
			return Activator.CreateInstance<T>();
// ReSharper restore RedundantTypeArgumentsOfMethod
		}

		/// <summary>
		/// Gets the element key for a specified configuration element when overridden in a derived class.
		/// </summary>
		/// <returns>
		/// An <see cref="T:System.Object" /> that acts as the key for the specified <see cref="T:System.Configuration.ConfigurationElement" />.
		/// </returns>
		/// <param name="element">The <see cref="T:System.Configuration.ConfigurationElement" /> to return the key for.</param>
		protected override object GetElementKey(ConfigurationElement element)
		{
			// The cast relies on the T constraint; every element created here implements
			// IElementKey, and a null element maps to a null key.
			return element != null ? ((IElementKey) element).GetKey() : null;
		}

		/// <summary>
		/// Gets the properties of the generic type
		/// </summary>
        protected override ConfigurationPropertyCollection Properties
		{
			// A fresh empty property set each time means the collection itself has no attributes
			// of its own, only child items.
			get { return new ConfigurationPropertyCollection(); }
		}

		/// <summary>
		/// Checks if there are any elements with the specified key in the collection
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public bool ContainsKey(U key)
		{
			// An empty collection returns false without fetching keys.
			if (Count > 0)
			{
				object[] keys = BaseGetAllKeys();
				for (int i = 0; i < keys.Length; i++)
				{
					// Keys are cast to U, so a GetKey that returns a null key throws here when
					// Equals is called on it.
					U u = (U)keys[i];
					if (u.Equals(key))
					{
						return true;
					}
				}
			}

			return false;
		}

		// Helpers

		public interface IElementKey
		{
			// Returns the key for the given element.
			// Used for duplicate detection, so each
			// element must return its own key.
			U GetKey();
		}
	}
}
