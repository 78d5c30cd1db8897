using System.Collections.Generic;

namespace InstantCore
{
    /// <summary>
    /// A named command with its parameters, kept in the Commands option of menus, sections and items.
    /// </summary>
    public class InstantCommand
    {
        public string Command { get; set; }
        public List<object> Params { get; set; } = new List<object>();

        public InstantCommand() { }

        public InstantCommand(string command)
        {
            Command = command;
        }

        public InstantCommand(string command, List<object> @params)
        {
            Command = command;
            Params = @params;
        }
    }
}
