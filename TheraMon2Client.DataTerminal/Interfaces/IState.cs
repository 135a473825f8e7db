/*
 * Defines the state hooks for entering, executing, exiting and handling a reader command, each
 * passed the command object.
 */
using TheraMon2Client.DataTerminal.Reader;

namespace TheraMon2Client.DataTerminal.Interfaces
{
    public interface IState
    {
        void Enter(ICommand command);
        void Execute(ICommand command);
        void Handle(ICommand command, ReaderCommand readerCommand);
        void Exit(ICommand command);
    }
}
