namespace Veldevik.Scripter.TypeScript
{
    /// <summary>
    /// Base class for all types of runnable script code.
    /// </summary>
    public abstract class RunnableScript
    {
        /// <summary>
        /// Protected, so only derived script kinds can be created.
        /// </summary>
        protected RunnableScript()
        {

        }
    }
}
