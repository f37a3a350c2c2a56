/*
 * Navigation history as a Version-tagged list of action and view-model type strings, with defaults
 * that leave nothing null.
 */
using System;
using System.Collections.Generic;

namespace AppearanceElementsApp.Models
{
    public class NavigationAction
    {
        public string Action { get; set; } = string.Empty;
        public string ViewModelType { get; set; } = string.Empty;
    }

    public class NavigationState
    {
        public int Version { get; set; } = 1;
        public List<NavigationAction> Actions { get; set; } = new();
    }
}
