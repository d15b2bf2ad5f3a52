/*
 * One installer step: output flags plus the command it runs, compared by value.
 */
namespace AlsaNex.Shared.Models
{
    public class ActionStep
    {
        public bool Silent { get; set; }
        public bool Log { get; set; }
        public bool IsMoveFolder { get; set; }
        
        public ActionCommand ActionCommand { get; set; }

        
        public override bool Equals(object obj)
        {
            ActionStep actionStep = obj as ActionStep;
            if (actionStep == null)
                return false;

            // IsMoveFolder is not compared, and the commands go through ActionCommand.Equals,
            // where two null commands count as equal.
            if (Silent == actionStep.Silent && Log == actionStep.Log && Equals(ActionCommand, actionStep.ActionCommand))
                return true;
            else
                return false;

           
        }
    }
}
