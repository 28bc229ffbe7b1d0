/*
 * Maps a command name to a handler object: only the check-references command gets an
 * Inventor-specific handler, and default handlers come from the shared default handler.
 */
using PurgeDataHealing;

namespace ExtensionHandlerInventor
{
    public class InventorExtHandler : IExtHandler
    {
        #region IExtHandler Members

        public object GetCommandHandler(string command, string filename, string fileClass)
        {
            switch (command)
            {
                case DefaultExtHandler.CHECK_REFERENCES_EXT_HANDLER:
                    return new CheckReferenceExtHandler();
                // Any other command yields null rather than a fallback.
                default:
                    return null;
            }
        }

        public object GetDefaultCommandHandler(string command)
        {
            // A new default handler is built on each call.
            IExtHandler extHandler = new DefaultExtHandler();
            return extHandler.GetDefaultCommandHandler(command);
        }
        #endregion
    }
}
