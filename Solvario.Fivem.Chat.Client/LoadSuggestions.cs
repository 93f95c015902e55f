/*
 * Reads commandSuggestions.json from the running resource, parses it into a list of ChatSuggestion
 * with Json.Parse and stores that list in Main.suggestions. Problems are written to the debug log
 * instead of being thrown. Only a null parse result resets Main.suggestions; an empty file or an
 * exception leaves its earlier value in place.
 */
using CitizenFX.Core;
using CitizenFX.Core.Native;
using Solvario.Fivem.Common;
using System;
using System.Collections.Generic;

namespace Solvario.Fivem.Chat.Client
{
    /// <summary>
    /// Contains the Load method to load the file from the resource and turn it into a list.
    /// </summary>
    public static class LoadSuggestions
    {
        /// <summary>
        /// Loads the commandSuggestions.json file from the resource.
        /// </summary>
        internal static void Load()
        {
            try
            {
                string fileContents = API.LoadResourceFile(API.GetCurrentResourceName(), "commandSuggestions.json");
                // Null, empty or whitespace-only contents skip parsing, so Main.suggestions keeps
                // whatever it held before.
                if (!string.IsNullOrWhiteSpace(fileContents))
                {
                    List<ChatSuggestion> data = Json.Parse<List<ChatSuggestion>>(fileContents);
                    if (data != null)
                    {
                        Main.suggestions = (data.Count > 0 ? data : new List<ChatSuggestion> { });
                        Debug.WriteLine($"Suggestion count = {data.Count}");
                    }
                    else
                    {
                        Debug.WriteLine($"ERROR: suggestion list is null!");
                        // A null parse still leaves an empty list, so code reading
                        // Main.suggestions afterwards gets no null from this branch.
                        Main.suggestions = new List<ChatSuggestion> { };
                    }
                }
                else
                {
                    Debug.WriteLine($"ERROR: Suggestion json file is null or whitespace?");
                }
            }
            catch (Exception e)
            {
                // Any exception from loading or parsing ends here, so Load never throws to its
                // caller.
                Debug.WriteLine($"ERROR: {e}");
            }
        }
    }
}
