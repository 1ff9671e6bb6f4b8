/*
 * Base for settings objects that store values by name and inherit missing ones from a parent.
 * Writes always go into the instance's own dictionary, wrapped in a typed Metadata. Reads check
 * that dictionary first and otherwise ask the parent recursively, so a chain of instances shares
 * values until one overrides them.
 */
using System;
using System.Collections.Generic;

namespace Brimeto.Utils
{
    public abstract class GenericOverridableClass
    {
        internal GenericOverridableClass _parent { get; private set; }
        Dictionary<string, Metadata> _override_data = new Dictionary<string, Metadata>();

        public GenericOverridableClass()
        {
            _parent = null;
        }

        public GenericOverridableClass(GenericOverridableClass parent)
        {
            _parent = parent;
        }


        protected Metadata get_property(string property_name)
        {
            if (_override_data.ContainsKey(property_name)) return _override_data[property_name];
            // With no override and no parent, _parent is null and this call throws, so a root must
            // hold every name it is asked for.
            return _parent.get_property(property_name);
        }
        protected T get_property<T>(string property_name)
        {
            var metadata = get_property(property_name);
            // The cast unboxes the stored object, so T must match the stored type; a bool read as
            // int throws InvalidCastException.
            return (T)metadata.Data;
        }

        protected void set_property<T>(string property_name, T value)
        {
            // Setting only replaces this instance's entry and never changes the parent's value.
            var metavalue = new Metadata<T>(value);
            if (_override_data.ContainsKey(property_name))
                _override_data[property_name] = metavalue;
            else
                _override_data.Add(property_name, metavalue);
        }

        public abstract class Metadata
        {
            public abstract Type DataType { get; }
            public abstract object Data { get; }
        }

        /// <summary>
        /// The typed wrapper keeps the value along with its declared type, so DataType reports
        /// TData even when Data is null.
        /// </summary>
        public class Metadata<TData> : Metadata
        {
            public TData CastedData { get; set; }
            public Metadata(TData value)
            {
                CastedData = value;
            }

            public override object Data => CastedData;

            public override Type DataType => typeof(TData);
        }

    }
}
