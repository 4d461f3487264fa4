namespace SAPhelpers
{
    /// <summary>
    /// InvokeBlock puts an error text in Value with IsError true, or returns the action's own
    /// result.
    /// </summary>
    public class InvokeResult
    {
        /// <summary>
        /// Value obtained after invoking an action
        /// </summary>
        public object Value = null;
        /// <summary>
        /// Intended for identifying, when InvokeResult.Value contains Error-message
        /// </summary>
        public bool IsError { get; set; } = false;

        /// <summary>
        /// InvokeResult constructor
        /// </summary>
        /// <param name="obj">Return value</param>
        public InvokeResult(object obj)
        {
            this.Value = obj;
        }
    }
}
