/*
 * Design-time collection editor for lists of ScriptGlobalItem that adds one blank item at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;

namespace Veldevik.Scripter.Design
{
    public class ScriptItemsEditor : CollectionEditor
    {
        /// <summary>
        /// The type argument is unused; the base editor always sees IList&lt;ScriptGlobalItem&gt;.
        /// </summary>
        public ScriptItemsEditor(Type type)
            : base(typeof(IList<ScriptGlobalItem>))
        {
        }

        protected override object CreateInstance(Type itemType)
        {
            // Every new item starts empty with two nulls, whatever itemType is passed.
            return new ScriptGlobalItem(string.Empty, null, null);
        }

        protected override bool CanSelectMultipleInstances()
        {
            return false;
        }

        protected override Type CreateCollectionItemType()
        {
            return typeof(ScriptGlobalItem);
        }
    }
}
