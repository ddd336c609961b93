/*
 * A multi-valued string map: each name keeps a list of its values in insertion order, the indexer
 * reads the first value, and enumeration yields names only.
 */
using System.Collections.Generic;
using System.Collections;
using System;
using System.Linq;

namespace Pelmerel.Mobile.DeltaMaster.Core.Common.Collections
{
    public class NameValueCollectionCore : IEnumerable
    {
        private readonly Dictionary<string, List<string>> _storage;

        public NameValueCollectionCore()
        {
            _storage = new Dictionary<string, List<string>>();
        }

        public void Add(string name, string value)
        {
            // The list for a name is created on its first Add, so later Adds append rather than
            // replace.
            if (!_storage.ContainsKey(name))
                _storage.Add(name, new List<string>());
            _storage[name].Add(value);
        }

        /// <summary>
        /// Counts distinct names, not values: Add("a","1") followed by Add("a","2") gives 1.
        /// </summary>
        public int Count => _storage.Count;

        public IEnumerable<string> AllKeys => _storage.Keys.ToArray();
        public bool ContainsKey(string name)
        {
            return _storage.ContainsKey(name);
        }
        public string this[string name]
        {
            get {
                if (!_storage.ContainsKey(name))
                    throw new InvalidOperationException("The given name " + name + " was not found in the collection.");
                return _storage[name].FirstOrDefault();
            }
            // Setting appends like Add: with "1" stored, this["a"] = "2" leaves the getter still
            // returning "1".
            set => Add(name, value);
        }

        public IEnumerator GetEnumerator()
        {
            return _storage.Keys.GetEnumerator();
        }

        public IEnumerable<string> GetValues(string name)
        {
            // Unlike the indexer, an unknown name here raises the dictionary's
            // KeyNotFoundException; the array is a copy of the values.
            return _storage[name].ToArray();
        }
    }
}
