/*
 * An object whose changes can be batched: Update runs when the last EndUpdate unlocks it.
 */
namespace Veldevik.Common
{
    public interface IUpdate
    {
        int UpdateCount { get; }

        int BeginUpdate();

        int EndUpdate();

        int DisableUpdate();

        int EnableUpdate();

        void Update();
    }
}
