/*
 * Describes the signature help shown for a call: the candidate signatures, the span the help
 * applies to, which signature is selected, and the current argument's index within the argument
 * count. The items are copied into an array and every value is read-only.
 */
using System.Collections.Generic;
using System.Linq;

namespace Veldevik.Common.TypeScript.Types
{
    public class SignatureHelpItems
    {
        public SignatureHelpItems(
            IEnumerable<SignatureHelpItem> items,
            TextSpan applicableSpan,
            int selectedItemIndex,
            int argumentIndex,
            int argumentCount)
        {
            // Copying with ToArray fixes the item list; a null sequence makes it throw.
            Items = items.ToArray();
            ApplicableSpan = applicableSpan;
            SelectedItemIndex = selectedItemIndex;
            ArgumentIndex = argumentIndex;
            ArgumentCount = argumentCount;
        }

        public IReadOnlyCollection<SignatureHelpItem> Items { get; }

        public TextSpan ApplicableSpan { get; }

        public int SelectedItemIndex { get; }

        public int ArgumentIndex { get; }

        public int ArgumentCount { get; }
    }
}
