/*
 * A named command with an ordered parameter list, compared by value.
 */
using System.Collections.Generic;
using System.Linq;

namespace AlsaNex.Shared.Models
{
    public class ActionCommand
    {
        public string Name { get; set; }
        public List<string> Params { get; set; }

        public override bool Equals(object obj)
        {
            ActionCommand actionCommand = obj as ActionCommand;
            if (actionCommand == null)
                return false;

            // Equal when the names match and both lists are null, or both are non-null and hold
            // the same items in the same order.
            if (string.Equals(Name, actionCommand.Name) &&
                ((Params != null && actionCommand.Params != null && Params.SequenceEqual(actionCommand.Params)) || (Params == null && actionCommand.Params == null)))
                return true;
            else
                return false;

        }
    }
}
