/*
 * Carries one property descriptor to event handlers, which set IsExcluded to true to drop it;
 * IsExcluded starts false.
 */
using System;

namespace Veldevik.FormDesigner.WinForms.PropertyGrid
{
    public class PreFilterPropertiesEventArgs : EventArgs
    {
        public PreFilterPropertiesEventArgs(global::System.ComponentModel.PropertyDescriptor property)
        {
            Property = property;
        }

        public global::System.ComponentModel.PropertyDescriptor Property { get; }

        public bool IsExcluded { get; set; }
    }
}
