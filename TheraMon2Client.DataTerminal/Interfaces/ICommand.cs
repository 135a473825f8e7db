/*
 * Exposes the current and previous states, and a method to switch to a new state.
 */
namespace TheraMon2Client.DataTerminal.Interfaces
{
    public interface ICommand
    {
        IState CurrentState { get; set; }
        IState PreviousState { get; set; }
        void ChangeState(IState newState);
    }
}
