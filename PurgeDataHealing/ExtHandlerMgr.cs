using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace PurgeDataHealing
{
    /// <summary>
    /// Picks the extension handlers for a file by its extension and collects their command
    /// handlers. The CAD handler lives in the plug-in ExtensionHandlerInventor.dll in the program's
    /// folder and is loaded by reflection.
    /// </summary>
    public class ExtHandlerMgr
    {
        private const string InventorExtHandler = "ExtensionHandlerInventor.InventorExtHandler, ExtensionHandlerInventor";

        private static readonly Dictionary<string, string[]> s_extensionHandlers = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { ".iam", new[] { InventorExtHandler } },
            { ".ipt", new[] { InventorExtHandler } },
            { ".idw", new[] { InventorExtHandler } },
            { ".dwg", new[] { InventorExtHandler } },
        };

        /// <summary>
        /// Throws when a registered handler cannot be loaded. A file that no handler serves gets
        /// the default handler.
        /// </summary>
        public IList GetCommandHandler(string command, string fileName, string fileClass)
        {
            List<object> commandHandlers = new List<object>();
            string[] handlerTypes;
            if (s_extensionHandlers.TryGetValue(Path.GetExtension(fileName), out handlerTypes))
            {
                foreach (string handlerType in handlerTypes)
                {
                    IExtHandler extHandler = (IExtHandler)Activator.CreateInstance(Type.GetType(handlerType, true));
                    object commandHandler = extHandler.GetCommandHandler(command, fileName, fileClass) ?? extHandler.GetDefaultCommandHandler(command);
                    if (commandHandler != null)
                        commandHandlers.Add(commandHandler);
                }
            }
            if (commandHandlers.Count == 0)
                commandHandlers.Add(new DefaultExtHandler().GetDefaultCommandHandler(command));
            return commandHandlers;
        }
    }
}
