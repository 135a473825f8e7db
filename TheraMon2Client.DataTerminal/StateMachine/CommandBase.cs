using TheraMon2Client.DataTerminal.Interfaces;

namespace TheraMon2Client.DataTerminal.StateMachine
{
    /// <summary>
    /// State machine core: a change of state leaves the current state through its Exit and enters
    /// the new one through its Enter.
    /// </summary>
    public abstract class CommandBase : ICommand
    {
        public IState CurrentState { get; set; }

        public IState PreviousState { get; set; }

        public void ChangeState(IState newState)
        {
            PreviousState = CurrentState;
            if (CurrentState != null)
            {
                CurrentState.Exit(this);
            }

            CurrentState = newState;
            CurrentState.Enter(this);
        }
    }

    public class StateMessageEventArgs : System.EventArgs
    {
        public string Message { get; set; }

        public StateMessageEventArgs(string message)
        {
            Message = message;
        }
    }
}
