/*
 * Declares a contract with one method to activate a view and one to deactivate it.
 */
namespace TheraMon2Client.Views
{
    interface IView
    {
        void Activate();
        void Deactivate();
    }
}
