/*
 * Marks a property with the name of the parent property it links to, plus an optional index; only
 * one may be placed on each property.
 */
using System;

namespace AppearanceElementsApp.Business.Attributes
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class DbParentLinkAttribute : Attribute
    {
        public DbParentLinkAttribute(string parentProperty)
        {
            DbParentProperty = parentProperty;
        }

        public DbParentLinkAttribute(string parentProperty, int index)
            : this(parentProperty)
        {
            Index = index;
        }

        public string DbParentProperty { get; }
        public int? Index { get; } // optional
    }
}
