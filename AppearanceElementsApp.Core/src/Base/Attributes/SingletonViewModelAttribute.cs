/*
 * Declares a marker attribute with no members, usable only on classes.
 */
using System;

namespace AppearanceElementsApp.Core.Base.Attributes;

[AttributeUsage(AttributeTargets.Class)]
public class SingletonViewModelAttribute : Attribute
{
}
